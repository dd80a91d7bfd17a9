/*
 * Defines the status flags of a further device model as a ulong enum. The master and slave bits
 * never share a position and reach up to the top bit 0x8000000000000000. The error and fatal bits
 * form a second group that starts again at 0x1, so names from the two groups collide, e.g.
 * S81PS_M_INIT and S81PS_E_INIT are both 0x1. The mask members collect the motion, state, fatal
 * and error bits for bitwise AND tests.
 */
namespace TelriRio.SMART.DevCode
{
    public class DevCode81
    {
        public enum StatusCode : ulong
        {
            // ----- Master Status -----
            S81PS_M_INIT = 0x1,
            S81PS_M_CARDIN = 0x2,
            S81PS_M_CARDMOVE = 0x4,
            S81PS_M_CARDTRANSFER = 0x8,
            S81PS_M_CARDOUT = 0x10,
            S81PS_M_CARDFLIP = 0x20,
            S81PS_M_FLIPFEED = 0x40,
            S81PS_M_PRINT = 0x100,
            S81PS_M_RIBBONSEARCH = 0x400,
            S81PS_M_RIBBONWIND = 0x800,
            S81PS_M_FILMSEARCH = 0x2000,
            S81PS_M_FILMWIND = 0x4000,
            S81PS_M_PHEADLIFT = 0x10000,
            /// <summary>
            /// S81PS_M_RETHEAT and S81PS_M_RETBENDHEAT are left out of S81PS_M_MASK.
            /// </summary>
            S81PS_M_RETHEAT = 0x40000,
            S81PS_M_RETBENDHEAT = 0x80000,
            S81PS_M_ICHEADLIFT = 0x400000,
            S81PS_M_SOLENOID = 0x1000000,
            S81PS_M_MAGRW = 0x2000000,

            // ----- Slave Status -----
            S81PS_S_SINGLEPRINTONLY = 0x10000000,
            S81PS_S_FLIPERTOP = 0x20000000,
            S81PS_S_CONNEXT = 0x40000000,
            S81PS_S_EXTHOPPER=0x80000000, // current service does not supporte Hopper
            S81PS_S_CONNICRF = 0x100000000,        // old name : S81PS_S_CONNRFICENCODER
            S81PS_S_CONNBEND = 0x200000000, // was ~~~_S_CONNECTIONBENDER
            S81PS_S_CONNMAG = 0x400000000,      // old name: S81PS_S_CONNMAGENCODER

            S81PS_S_CARDBINFULL = 0x1000000000,
            S81PS_S_CARDBINFLIPSET = 0x2000000000,
            S81PS_S_DETFILMSEPARATOR = 0x4000000000,
            S81PS_S_PHEADDOWN = 0x8000000000,
            S81PS_S_RETHEATERDOWN = 0x10000000000,

            // New Diagram : 20200618
            S81PS_S_DETCARDENTRANCE = 0x20000000000,   // sensorPaperOut_in
            S81PS_S_DETCARDIN = 0x40000000000,         // sensorPaperIn
            S81PS_S_DETCARDCENTER = 0x80000000000,     // sensorPaperCenter
            S81PS_S_DETCARDOUT = 0x100000000000,       // sensorPaperOut

            /// <summary>
            /// The leading zero does not change the value: this is 0x200000000000, the bit right
            /// after S81PS_S_DETCARDOUT.
            /// </summary>
            S81PS_S_HOPNEAREMPTY = 0x0200000000000,
            S81PS_S_HOPEMPTY = 0x0400000000000,
            S81PS_S_HOPCARTRIDGE = 0x0800000000000,
            S81PS_S_FLIPCOVER = 0x2000000000000,

            S81PS_S_COVEROPEN = 0x8000000000000,
            S81PS_S_HWLOCKED = 0x10000000000000,
            S81PS_S_SWLOCKED = 0x20000000000000,
            S81PS_S_RECVPRINTDATA = 0x100000000000000,
            S81PS_S_PRINTDATAREADY = 0x200000000000000,
            /// <summary>
            /// This master bit lies among the slave bits and is included in S81PS_M_MASK.
            /// </summary>
            S81PS_M_SBSCMD = 0x800000000000000,
            S81PS_S_SBSMODE = 0x1000000000000000,
            S81PS_S_TESTMODE = 0x2000000000000000,

            /// <summary>
            /// Top bit of the 64-bit value; the ulong underlying type lets it be written as a
            /// positive constant.
            /// </summary>
            S81PS_S_NEEDCLEAN = 0x8000000000000000,

            S81PS_M_MASK =  S81PS_M_INIT|S81PS_M_CARDIN | S81PS_M_CARDMOVE | S81PS_M_CARDTRANSFER | S81PS_M_CARDOUT  | 
                            S81PS_M_CARDFLIP | S81PS_M_FLIPFEED |S81PS_M_PRINT | S81PS_M_RIBBONSEARCH | S81PS_M_RIBBONWIND |
                            S81PS_M_FILMSEARCH | S81PS_M_FILMWIND | S81PS_M_PHEADLIFT |
                               S81PS_M_ICHEADLIFT |  S81PS_M_SOLENOID | S81PS_M_MAGRW | S81PS_M_SBSCMD,
            S81PS_S_MASK = S81PS_S_FLIPERTOP | S81PS_S_CONNEXT | S81PS_S_CONNBEND | S81PS_S_CONNICRF |S81PS_S_CONNMAG |
                        S81PS_S_CARDBINFULL | S81PS_S_CARDBINFLIPSET | S81PS_S_DETFILMSEPARATOR | S81PS_S_PHEADDOWN |
                        S81PS_S_RETHEATERDOWN |  S81PS_S_DETCARDENTRANCE | S81PS_S_DETCARDIN | S81PS_S_DETCARDCENTER | S81PS_S_DETCARDOUT |
                        S81PS_S_HOPNEAREMPTY | S81PS_S_HOPEMPTY | S81PS_S_HOPCARTRIDGE | S81PS_S_FLIPCOVER | S81PS_S_COVEROPEN |
                        S81PS_S_HWLOCKED | S81PS_S_SWLOCKED | S81PS_S_RECVPRINTDATA | S81PS_S_PRINTDATAREADY | S81PS_S_SBSMODE | S81PS_S_TESTMODE |
                        S81PS_S_NEEDCLEAN,

            // ----- Error Status -----
            S81PS_E_INIT = 0x1,
            /// <summary>
            /// Fatal and error bits sit at the same position as the master bit of the same
            /// operation, e.g. S81PS_F_CARDIN and S81PS_M_CARDIN are both 0x2,
            /// S81PS_E_RETHEATEROVERHEAT matches S81PS_M_RETHEAT at 0x40000, and S81PS_F_MAGRW
            /// matches S81PS_M_MAGRW at 0x2000000.
            /// </summary>
            S81PS_F_CARDIN = 0x2,
            S81PS_F_CARDMOVE = 0x4,
            S81PS_F_CARDTRANSFER = 0x8,
            S81PS_F_CARDOUT = 0x10,
            S81PS_F_CARDFLIP = 0x20,
            S81PS_F_FLIPFEED = 0x40,
            S81PS_F_PRINT = 0x100,
            S81PS_F_RIBSEARCH = 0x400,
            S81PS_F_RIBWIND = 0x800,
            S81PS_F_FILMSEARCH = 0x2000,
            S81PS_F_FILMWIND = 0x4000,
            S81PS_E_PHEADLIFT = 0x10000,
            S81PS_E_RETHEATEROVERHEAT = 0x40000,
            S81PS_E_RETBENDOVERHEAT = 0x80000,
            /// <summary>
            /// At 0x100000 this bit has no master counterpart.
            /// </summary>
            S81PS_E_PHEADOVERHEAT = 0x100000,
            S81PS_F_ICHLIFT = 0x400000,
            S81PS_E_SOLENOID = 0x1000000,
            S81PS_F_MAGRW = 0x2000000,
            S81PS_F_MAGT1 = 0x4000000,
            S81PS_F_MAGT2 = 0x8000000,
            S81PS_F_MAGT3 = 0x10000000,
            S81PS_E_CONNEXT = 0x40000000,
            S81PS_E_NORIBBON = 0x100000000,
            S81PS_E_RIBBON0 = 0x200000000,
            S81PS_E_NOFILM = 0x400000000,
            S81PS_E_FILM0 = 0x800000000,
            S81PS_E_NOPHEAD = 0x1000000000,
            S81PS_E_NORETHEATER = 0x2000000000,
            S81PS_E_NORETBEND = 0x4000000000,
            S81PS_E_RETHEATER = 0x10000000000,
            /// <summary>
            /// In neither S81PS_F_MASK nor S81PS_E_MASK.
            /// </summary>
            S81PS_F_RETBEND = 0x20000000000,
            S81PS_E_RECVPRINTDATA = 0x1000000000000,
            S81PS_F_SPOOLFULL = 0x2000000000000,         // 2019.8.22 : spool full
            /// <summary>
            /// Leading zeros aside, this is the bit right after S81PS_F_SPOOLFULL.
            /// </summary>
            S81PS_F_PWSET = 0x0008000000000000,
            S81PS_F_CFGSET = 0x0010000000000000,

            /// <summary>
            /// Though listed after the fatal setting bits, this is an error bit and is counted in
            /// S81PS_E_MASK.
            /// </summary>
            S81PS_E_CONNLCD = 0x0020000000000000,
            S81PS_F_MASK = S81PS_F_CARDIN | S81PS_F_CARDMOVE | S81PS_F_CARDTRANSFER | S81PS_F_CARDOUT | S81PS_F_CARDFLIP
                | S81PS_F_FLIPFEED | S81PS_F_PRINT
                | S81PS_F_RIBSEARCH | S81PS_F_RIBWIND | S81PS_F_FILMSEARCH | S81PS_F_FILMWIND
                | S81PS_F_ICHLIFT | S81PS_F_MAGRW
                | S81PS_F_MAGT1 | S81PS_F_MAGT2 | S81PS_F_MAGT3
                | S81PS_F_SPOOLFULL | S81PS_F_PWSET | S81PS_F_CFGSET,

            /// <summary>
            /// S81PS_E_NORETBEND and S81PS_E_RETHEATER are not included, so an error test with this
            /// mask misses them.
            /// </summary>
            S81PS_E_MASK = S81PS_E_INIT | S81PS_E_PHEADLIFT | S81PS_E_RETHEATEROVERHEAT | S81PS_E_RETBENDOVERHEAT | S81PS_E_PHEADOVERHEAT
                | S81PS_E_SOLENOID | S81PS_E_CONNEXT | S81PS_E_NORIBBON | S81PS_E_RIBBON0 | S81PS_E_NOFILM | S81PS_E_FILM0
                | S81PS_E_NOPHEAD | S81PS_E_NORETHEATER | S81PS_E_RECVPRINTDATA | S81PS_E_CONNLCD
        }
    }
}
