/*
 * Defines the status flags of another device model as a ulong enum holding four groups: Master1,
 * Master2, Error1 and Error2. The groups reuse the same bit positions, e.g. 0x1 is SX2PS_M1_INIT,
 * SX2PS_S2_FLAG0FORJOB and SX2PS_E1_INIT, so each constant is meaningful only against a value of
 * its own group. Within each group, paired masks split motion from state bits or error from fatal
 * bits for bitwise AND tests.
 */
namespace TelriRio.SMART.DevCode
{
    public class DevCode52
    {
        // 장치 상태 코드
        public enum StatusCode: ulong
        {   // ----- Master1 -----
            SX2PS_M1_INIT = 0x1,
            SX2PS_M1_INIT0 = 0x2,
            SX2PS_M1_INIT1 = 0x4,
            SX2PS_M1_INIT2 = 0x8,
            SX2PS_M1_INIT3 = 0x10,
            /// <summary>
            /// This state bit sits inside Master1 but is selected by SX2PS_S1_MASK, not
            /// SX2PS_M1_MASK.
            /// </summary>
            SX2PS_S1_COVEROPENED = 0x200,
            SX2PS_M1_CARDIN = 0x10000,
            SX2PS_M1_CARDMOVE = 0x80000,
            SX2PS_M1_CARDTRANSFER = 0x100000,
            SX2PS_M1_CARDOUT = 0x200000,
            SX2PS_M1_HEADLIFT = 0x1000000,
            SX2PS_M1_ICLIFT = 0x2000000,
            SX2PS_M1_RIBBONSEARCH = 0x4000000,
            SX2PS_M1_RIBBONWIND = 0x8000000,
            SX2PS_M1_MAGRW = 0x10000000,
            SX2PS_M1_RECVPRINTDATA = 0x1000000000000,
            SX2PS_M1_ISSUING = 0x2000000000000,
            SX2PS_M1_PRINTING = 0x4000000000000,
            SX2PS_S1_PRINTDATAREADY = 0x8000000000000,
            SX2PS_S1_PRINTDATATOR5 = 0x10000000000000,
            SX2PS_M1_PRINTING1PAGE = 0x20000000000000,

            /// <summary>
            /// SX2PS_S1_MASK and SX2PS_M1_MASK share no bit.
            /// </summary>
            SX2PS_S1_MASK = SX2PS_S1_COVEROPENED | SX2PS_S1_PRINTDATAREADY | SX2PS_S1_PRINTDATATOR5,
            /// <summary>
            /// The hex literal covers the M1 motion bits from CARDIN (0x10000) upward plus the
            /// RECVPRINTDATA, ISSUING, PRINTING and PRINTING1PAGE bits. INIT (0x1) is ORed in separately,
            /// while INIT0 to INIT3 stay outside the mask.
            /// </summary>
            SX2PS_M1_MASK = 0x2700001F390000 | SX2PS_M1_INIT,

            // ----- Master2 -----
            SX2PS_S2_FLAG0FORJOB = 0x1,
            SX2PS_S2_NEEDCLEAN = 0x400,
            SX2PS_S2_SWLOCK = 0x800,
            SX2PS_S2_HWLOCK = 0x1000,
            SX2PS_M2_RUN = 0x2000,
            SX2PS_S2_SBSMODE = 0x4000,
            SX2PS_S2_TESTMODE = 0x8000,
            SX2PS_S2_FLIPPERTOP = 0x10000,
            SX2PS_M2_DISPENSING = 0x80000,
            /// <summary>
            /// In neither SX2PS_M2_MASK nor SX2PS_S2_MASK, so mask tests ignore this bit.
            /// </summary>
            SX2PS_M2_COOLING = 0x100000, // 열차단
            SX2PS_M2_FEEDING = 0x200000, // 리본장착후 자동이송
            SX2PS_M2_RIBBON = 0x400000,
            SX2PS_S2_HEADUP = 0x800000,
            SX2PS_S2_COLORSENSOR = 0x1000000, // 칼라센서 단위 인식, "B"=블랙, "Y"=옐로우, "M"=핑크
          
            /// <summary>
            /// Bits 0x2000000 through 0x80000000 have no Master2 member; the detect bits start at
            /// 0x100000000.
            /// </summary>
            SX2PS_S2_DETECTIN = 0x100000000,
            SX2PS_S2_DETECTOUT = 0x200000000,
            SX2PS_S2_EMPTYCARD = 0x400000000,
            SX2PS_S2_DETECTREAR = 0x800000000,
            SX2PS_S2_CONNCMH = 0x1000000000000,
            SX2PS_S2_CONN7MH = 0x2000000000000,
            SX2PS_S2_CONN7SH = 0x4000000000000,
            SX2PS_S2_CONNLAMINATOR = 0x8000000000000,
            SX2PS_S2_CONNFLIPPER = 0x10000000000000,
            SX2PS_S2_CONNIC = 0x2000000000000000,
            SX2PS_S2_CONNMS = 0x4000000000000000,

            SX2PS_S2_MASK = SX2PS_S2_FLAG0FORJOB | SX2PS_S2_NEEDCLEAN | SX2PS_S2_SWLOCK | SX2PS_S2_HWLOCK | SX2PS_S2_SBSMODE |
            SX2PS_S2_TESTMODE | SX2PS_S2_FLIPPERTOP | SX2PS_S2_HEADUP | SX2PS_S2_COLORSENSOR | SX2PS_S2_DETECTIN | SX2PS_S2_DETECTOUT | SX2PS_S2_EMPTYCARD | SX2PS_S2_DETECTREAR |
            SX2PS_S2_CONNFLIPPER|SX2PS_S2_CONNLAMINATOR|SX2PS_S2_CONN7SH | SX2PS_S2_CONN7MH | SX2PS_S2_CONNIC | SX2PS_S2_CONNMS | SX2PS_S2_CONNCMH,

            SX2PS_M2_MASK = SX2PS_M2_RUN | SX2PS_M2_DISPENSING | SX2PS_M2_FEEDING | SX2PS_M2_RIBBON,

            // ----- Error1 ------
            SX2PS_E1_INIT = 0x1,
            SX2PS_E1_ABORT = 0x100,
            /// <summary>
            /// For the motion steps each Error1 bit sits at the same position as the matching
            /// Master1 bit, e.g. SX2PS_F1_CARDIN and SX2PS_M1_CARDIN are both 0x10000, and
            /// SX2PS_E1_PRINT matches SX2PS_M1_PRINTING at 0x4000000000000.
            /// </summary>
            SX2PS_F1_CARDIN = 0x10000,
            SX2PS_F1_CARDMOVE = 0x80000,
            SX2PS_F1_CARDTRANSFER = 0x100000,
            SX2PS_F1_CARDOUT = 0x200000,
            SX2PS_E1_HEADLIFT = 0x1000000,
            SX2PS_F1_ICLIFT = 0x2000000,
            SX2PS_E1_RIBBONSEARCH = 0x4000000,
            SX2PS_E1_RIBBONWIND = 0x8000000,
            SX2PS_F1_MAGRW = 0x10000000,
            SX2PS_F1_MAGT1READ = 0x20000000,
            SX2PS_F1_MAGT2READ = 0x40000000,
            SX2PS_F1_MAGT3READ = 0x80000000,
            SX2PS_F1_SPOOLFULL = 0x1000000000000,
            SX2PS_E1_ISSUE = 0x2000000000000,
            SX2PS_E1_PRINT = 0x4000000000000,
             SX2PS_E1_PRINTDATA = 0x8000000000000,
            SX2PS_E1_RIBBON0 = 0x1000000000000000,
            SX2PS_E1_NORIBBON = 0x2000000000000000,
            SX2PS_E1_NOHEAD = 0x4000000000000000,
            /// <summary>
            /// Top bit of the 64-bit value, which the ulong underlying type allows as a positive
            /// constant.
            /// </summary>
            SX2PS_E1_OVERHEAT = 0x8000000000000000,

            SX2PS_E1_MASK = SX2PS_E1_RIBBONWIND | SX2PS_E1_RIBBONSEARCH | SX2PS_E1_HEADLIFT |
            SX2PS_E1_RIBBON0 | SX2PS_E1_NORIBBON | SX2PS_E1_NOHEAD | SX2PS_E1_OVERHEAT |
            SX2PS_E1_ABORT | SX2PS_E1_INIT | SX2PS_E1_ISSUE | SX2PS_E1_PRINT | SX2PS_E1_PRINTDATA,

            /// <summary>
            /// SX2PS_E1_ISSUE is listed here as well as in SX2PS_E1_MASK, so an issue error matches
            /// both the fatal and the error test.
            /// </summary>
            SX2PS_F1_MASK = SX2PS_F1_CARDIN | SX2PS_F1_CARDMOVE | SX2PS_F1_CARDTRANSFER | SX2PS_F1_CARDOUT |
            SX2PS_F1_ICLIFT | SX2PS_F1_MAGRW | SX2PS_F1_MAGT1READ | SX2PS_F1_MAGT2READ | SX2PS_F1_MAGT3READ |
            SX2PS_F1_SPOOLFULL | SX2PS_E1_ISSUE,

            // ------ Error2 -------
            SX2PS_F2_SET = 0x200,
            SX2PS_F2_INVALIDPW = 0x800,

            /// <summary>
            /// Connection errors reuse the bit of the matching Master2 connection flag: this value
            /// equals SX2PS_S2_CONNCMH, and the laminator and flipper errors equal their
            /// SX2PS_S2_CONN bits.
            /// </summary>
            SX2PS_E2_CONNHOPPER = 0x1000000000000,
            SX2PS_E2_CONNLAMINATOR = 0x8000000000000,
            SX2PS_E2_CONNFLIPPER = 0x10000000000000,
            SX2PS_E2_CONNUNKNOWN = 0x8000000000000000,
            SX2PS_E2_MASK = SX2PS_E2_CONNLAMINATOR | SX2PS_E2_CONNHOPPER | SX2PS_E2_CONNFLIPPER | SX2PS_E2_CONNUNKNOWN,
            /// <summary>
            /// Only SX2PS_F2_SET and SX2PS_F2_INVALIDPW are fatal in Error2; the connection bits
            /// fall under SX2PS_E2_MASK.
            /// </summary>
            SX2PS_F2_MASK = SX2PS_F2_SET | SX2PS_F2_INVALIDPW
        };
    }
}
