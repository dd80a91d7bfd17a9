/*
 * Defines the status bit flags of one device model as a ulong enum. Master and slave bits use the
 * low 32 bits, and fatal and error bits the high 32, starting at 0x100000000. The mask members
 * combine the bits of each group, so a value can be tested against one group with a bitwise AND.
 */
namespace TelriRio.SMART.DevCode
{
    public class DevCode51
    {
        public enum StatusCode: ulong
        {   // ----- Master -----
            S51PS_M_CARDIN = 0x1,
            S51PS_M_CARDMOVE = 0x2,
            S51PS_M_CARDMOVEEXT = 0x4,
            S51PS_M_CARDEJECT = 0x8,
            S51PS_M_THEADLIFT = 0x10,
            S51PS_M_ICLIFT = 0x20,
            S51PS_M_RIBBONSEARCH = 0x40,
            S51PS_M_RIBBONWIND = 0x80,
            S51PS_M_MAGNETIC = 0x100,
            S51PS_M_PRINT = 0x200,
            S51PS_M_INIT = 0x400,

            // ----- Slave -----
            S51PS_S_CONNHOPPER = 0x800,
            /// <summary>
            /// Has the same value as S51PS_S_CONNHOPPER, so one set bit matches both names and
            /// Enum.ToString may report either.
            /// </summary>
            S51PS_S_CONNFRONTDEVICE = 0x800,
            S51PS_S_CONNICENCODEER = 0x1000,
            S51PS_S_CONNMAGNETIC = 0x2000,
            S51PS_S_CONNLAMINATOR = 0x4000,
            S51PS_S_CONNFLIPPER = 0x8000,
            S51PS_S_FLIPPERTOP = 0x10000,
            S51PS_S_COVEROPENED = 0x20000,
            S51PS_S_DETECTIN = 0x40000,
            S51PS_S_DETECTOUT = 0x80000,
            S51PS_S_CARDEMPTY = 0x100000,
            S51PS_S_RECVPRINTDATA = 0x200000,
            S51PS_S_HAVEPRINTDATA = 0x400000,
            /// <summary>
            /// Bits 0x800000 to 0x2000000 have no member, so this value jumps to 0x4000000.
            /// </summary>
            S51PS_S_NEEDCLEANING = 0x4000000,
            S51PS_S_SWLOCKED = 0x8000000,
            S51PS_S_HWLOCKED = 0x10000000,
            /// <summary>
            /// Though placed among the slave bits, this master bit belongs to S51PS_M_MASK and
            /// S51PS_M_MASK2, not S51PS_S_MASK.
            /// </summary>
            S51PS_M_SBSCOMMAND = 0x20000000,
            S51PS_S_SBSMODE = 0x40000000,
            S51PS_S_TESTMODE = 0x80000000,

            S51PS_M_MASK = S51PS_M_CARDIN | S51PS_M_CARDMOVE | S51PS_M_CARDMOVEEXT | S51PS_M_CARDEJECT |
            S51PS_M_THEADLIFT | S51PS_M_ICLIFT | S51PS_M_RIBBONSEARCH | S51PS_M_RIBBONWIND |
            S51PS_M_MAGNETIC | S51PS_M_PRINT | S51PS_M_INIT | S51PS_M_SBSCOMMAND,

            /// <summary>
            /// Equals S51PS_M_MASK without S51PS_M_CARDMOVEEXT.
            /// </summary>
            S51PS_M_MASK2 = S51PS_M_CARDIN | S51PS_M_CARDMOVE | S51PS_M_CARDEJECT |
            S51PS_M_THEADLIFT | S51PS_M_ICLIFT | S51PS_M_RIBBONSEARCH | S51PS_M_RIBBONWIND |
            S51PS_M_MAGNETIC | S51PS_M_PRINT | S51PS_M_INIT | S51PS_M_SBSCOMMAND,

            /// <summary>
            /// S51PS_S_CONNHOPPER also covers S51PS_S_CONNFRONTDEVICE because the two share a bit.
            /// </summary>
            S51PS_S_MASK = S51PS_S_CONNHOPPER | S51PS_S_CONNICENCODEER | S51PS_S_CONNMAGNETIC |
            S51PS_S_CONNLAMINATOR | S51PS_S_CONNFLIPPER | S51PS_S_FLIPPERTOP |
            S51PS_S_COVEROPENED | S51PS_S_DETECTIN | S51PS_S_DETECTOUT | S51PS_S_CARDEMPTY |
            S51PS_S_NEEDCLEANING | S51PS_S_HAVEPRINTDATA | S51PS_S_SWLOCKED | S51PS_S_HWLOCKED |
            S51PS_S_SBSMODE | S51PS_S_RECVPRINTDATA | S51PS_S_TESTMODE,

            // ----- Fatal -----
            S51PS_F_CARDIN = 0x0000000100000000,           // 카드입력중 오류 
            S51PS_F_CARDMOVE = 0x0000000200000000,         // 카드 입력 준비중 오류
            S51PS_F_CARDMOVEEXT = 0x0000000400000000,      // 카드 입력 개시중 오류
            S51PS_F_CARDEJECT = 0x0000000800000000,        // 카드 배출중 오류
            S51PS_F_THEADLIFT = 0x0000001000000000,        // Thermal Head 상승중 오류
            S51PS_F_ICLIFT = 0x0000002000000000,           // IC 접촉침 상승중 오류
            S51PS_F_RIBBONSEARCH = 0x0000004000000000,     // 리본 데이터 영역 검색 오류
            S51PS_F_RIBBONWIND = 0x0000008000000000,       // 리본 이동/감기중 오류
            S51PS_F_MAGNETIC = 0x0000010000000000,         // 자기부 Read/Write 오류
            S51PS_F_READMAGT1 = 0x0000020000000000,
            S51PS_F_READMAGT2 = 0x0000040000000000,
            S51PS_F_READMAGT3 = 0x0000080000000000,
            S51PS_F_PRINT = 0x0000100000000000,            // 출력중 오류               

            // ----- Error-------
            S51PS_E_INIT = 0x0000200000000000,             // Printer Module Init. Error at startup
            S51PS_E_CONNEXT = 0x0000400000000000,          // ext. module unavailable
            S51PS_E_CONNLAMINATOR = 0x0000800000000000,    // connLaminator error 
            S51PS_E_CONNFLIPPER = 0x0001000000000000,      // connFlipper error 
            S51PS_E_CONNFRONTDEV = 0x0002000000000000,     // Front device error
            /// <summary>
            /// Error bits jump from 0x0002000000000000 to this value; the three bits between have
            /// no member.
            /// </summary>
            S51PS_E_RIBBON0 = 0x0020000000000000,          // 리본 잔량 0 @ ≒ 189.9m  
            S51PS_E_NORIBBON = 0x0040000000000000,         // 리본없음
            S51PS_E_NOTHEAD = 0x0080000000000000,          // Thermal Head Error
            S51PS_E_OVERHEAT = 0x0100000000000000,         // Thermal Head 과열

            // ------ Fatal2 ------
            S51PS_F_INVALIDPRINTDATA = 0x0200000000000000,  // Printing Data 설정 에러
            S51PS_F_INVALIDPASSWORD = 0x0400000000000000,   // Password 확인 틀림

            // ------ Fatal3 ------
            S51PS_F_SET = 0x4000000000000000,              // Printer Module Init. Error at startup
            /// <summary>
            /// This is the top bit of the 64-bit value; the ulong underlying type lets it be
            /// written as a positive constant, which a long-based enum would reject.
            /// </summary>
            S51PS_F_SPOOLFULL = 0x8000000000000000,        // spool full 2019.8.22

            /// <summary>
            /// S51PS_F_INVALIDPASSWORD, S51PS_F_SET and S51PS_F_SPOOLFULL are outside this mask, so
            /// a test against it alone does not see them.
            /// </summary>
            S51PS_F_MASK = S51PS_F_CARDIN | S51PS_F_CARDMOVE | S51PS_F_CARDMOVEEXT | S51PS_F_CARDEJECT | S51PS_F_THEADLIFT | S51PS_F_ICLIFT |
            S51PS_F_RIBBONSEARCH | S51PS_F_RIBBONWIND | S51PS_F_MAGNETIC | S51PS_F_READMAGT1 | S51PS_F_READMAGT2 | S51PS_F_READMAGT3 | S51PS_F_PRINT |
            S51PS_F_INVALIDPRINTDATA,

            /// <summary>
            /// S51PS_E_CONNFRONTDEV is not part of this mask, so a test against it does not see
            /// that bit.
            /// </summary>
            S51PS_E_MASK = S51PS_E_INIT | S51PS_E_CONNEXT | S51PS_E_CONNLAMINATOR | S51PS_E_CONNFLIPPER | S51PS_E_RIBBON0 | S51PS_E_NORIBBON | S51PS_E_NOTHEAD | S51PS_E_OVERHEAT
        };
    }
}
