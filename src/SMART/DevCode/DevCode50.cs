namespace TelriRio.SMART.DevCode
{
    public class DevCode50
    {
        // 장치 상태 코드
        public enum StatusCode: ulong
        {   // ----- Master -----
            SMSC_M_CARDIN = 0x1,
            SMSC_M_CARDOUT = 0x2,
            SMSC_M_MOVE_PRINT = 0x4,
            SMSC_M_MOVE_PRN2ROT = 0x8,       // 20201030 Rotator Up/Down 고속처리
            SMSC_M_MOVE_ROT2PRN = 0x10,
            SMSC_M_MOVE_IC = 0x20,
            SMSC_M_MOVE_RF = 0x40,
            SMSC_M_MOVE_MAG = 0x80,
            SMSC_M_THUP = 0x100,
            SMSC_M_THDOWN = 0x200,
            SMSC_M_ICHUP = 0x400,
            SMSC_M_ICHDOWN = 0x800,
            SMSC_M_PRINT = 0x1000,
            SMSC_M_MAGRW = 0x2000,
            SMSC_M_SEEKRIBBON = 0x4000,
            SMSC_M_MOVERIBBON = 0x8000,
            SMSC_M_ROTATORTOP = 0x10000,
            SMSC_M_ROTATORBOTTOM = 0x20000,
            SMSC_S_HOPPERHASCARD = 0x40000,
            SMSC_S_THUP = 0x80000,
            /// <summary>
            /// This shares 0x80000 with SMSC_S_THUP, so a set bit cannot tell the two apart.
            /// </summary>
            SMSC_S_CLEANWARNING = 0x80000,
            SMSC_S_CARDIN = 0x100000,
            SMSC_S_CARDOUT = 0x200000,
            SMSC_S_ROTATORTOP = 0x400000,        // 카드가 rotator 안착위치 top 흔들림 20191226 구NLA에서 실제로 사용하는 값
            /// <summary>
            /// This shares 0x400000 with SMSC_S_ROTATORTOP, so the slave mask counts the bit only
            /// once.
            /// </summary>
            SMSC_S_EQUIPLAMINATOR = 0x400000,       // Laminator 연결되어 있음
            SMSC_S_EQUIPROTATOR = 0x800000,         // Rotator 연결되어 있음
            SMSC_M_RECVPRINTDATA = 0x1000000,
            SMSC_S_HASPRINTBUFFER = 0x2000000,      // 출력버퍼 보유
            SMSC_M_SBSRUNNING = 0x4000000,      // SBS 프로그램 실행중
            SMSC_S_SBSMODE = 0x8000000,
            SMSC_S_CASEOPEN = 0x10000000,
            SMSC_M_INIT = 0x20000000,
            SMSC_S_TESTMODE = 0x80000000,

            SMSC_M_MASK = SMSC_M_CARDIN | SMSC_M_CARDOUT | SMSC_M_MOVE_PRINT | SMSC_M_MOVE_PRN2ROT |
            SMSC_M_MOVE_ROT2PRN | SMSC_M_MOVE_IC | SMSC_M_MOVE_RF | SMSC_M_MOVE_MAG |
            SMSC_M_THUP | SMSC_M_THDOWN | SMSC_M_ICHUP | SMSC_M_ICHDOWN | SMSC_M_PRINT | SMSC_M_MAGRW |
            SMSC_M_SEEKRIBBON | SMSC_M_MOVERIBBON | SMSC_M_INIT | SMSC_M_RECVPRINTDATA | SMSC_M_SBSRUNNING | SMSC_M_ROTATORTOP | SMSC_M_ROTATORBOTTOM,
            /// <summary>
            /// Same as SMSC_M_MASK but without SMSC_M_INIT (0x20000000), so it excludes the
            /// initialization motion.
            /// </summary>
            SMSC_M_MASK2 = SMSC_M_CARDIN | SMSC_M_CARDOUT | SMSC_M_MOVE_PRINT | SMSC_M_MOVE_PRN2ROT |
            SMSC_M_MOVE_ROT2PRN | SMSC_M_MOVE_IC | SMSC_M_MOVE_RF | SMSC_M_MOVE_MAG |
            SMSC_M_THUP | SMSC_M_THDOWN | SMSC_M_ICHUP | SMSC_M_ICHDOWN | SMSC_M_PRINT | SMSC_M_MAGRW |
            SMSC_M_SEEKRIBBON | SMSC_M_MOVERIBBON | SMSC_M_RECVPRINTDATA | SMSC_M_SBSRUNNING | SMSC_M_ROTATORTOP | SMSC_M_ROTATORBOTTOM,
            SMSC_S_MASK = SMSC_S_HOPPERHASCARD | SMSC_S_THUP | SMSC_S_CARDIN | SMSC_S_CARDOUT | SMSC_S_EQUIPLAMINATOR | SMSC_S_EQUIPROTATOR |
            SMSC_S_SBSMODE | SMSC_S_CASEOPEN | SMSC_S_TESTMODE | SMSC_S_HASPRINTBUFFER | SMSC_S_CLEANWARNING | SMSC_S_ROTATORTOP,

            // ----- Fatal -------    
            SMSC_F_CARDIN = 0x0000000100000000,           // 카드입력중 오류
            SMSC_F_MOVETOPRINT = 0x0000000200000000,       // 프린터로 이동시 오류
            SMSC_F_CARDOUT = 0x0000000400000000,          // 카드 배출중 오류
            SMSC_F_MOVETOMAG = 0x0000000800000000,         // 자기부 영역으로 이동시 오류
            SMSC_F_MOVETOIC = 0x0000001000000000,          // IC 영역으로 이동시 오류
            SMSC_F_MOVETORF = 0x0000002000000000,          // RF 영역으로 이동시 오류
            SMSC_F_MOVETOROTATOR = 0x0000004000000000,
            SMSC_F_MOVEFROMROTATOR = 0x0000008000000000,
            SMSC_F_THUP = 0x0000010000000000,          // TH 상승시 오류
            SMSC_F_THDOWN = 0x0000020000000000,       // TH 하강시 오류
            SMSC_F_ICHUP = 0x0000040000000000,          // IC 메탈 상승시 오류
            SMSC_F_ICHDOWN = 0x0000080000000000,        // IC 메탈 하강시 오류
            SMSC_F_ROTATORTOP = 0x0000100000000000,
            SMSC_F_ROTATORBOTTOM = 0x0000200000000000,
            SMSC_F_PRINT = 0x0000400000000000,         // 출력중 오류
            SMSC_F_MAGRW = 0x0000800000000000,            // 자기부 Read/Write 오류

            // ----- Error -----
            SMSC_E_SEEKRIBBON = 0x0001000000000000,       // 리본검색 실패, 리본배부족(200.0m)
            SMSC_E_MOVERIBBON = 0x0002000000000000,       // 리본이동 실패
            SMSC_E_NOTH = 0x0004000000000000,             // 추가 : 카드명령 수행시 THead 위치가 맞지 않는 오류(TH Check NG)
            SMSC_E_THOVERHEAT = 0x0008000000000000,       // Thermal Head 과열(60'C 이상)
            SMSC_E_EMPTYRIBBON = 0x0010000000000000,      // 리본 없음

            // ----- Fatal2 -----
            SMSC_F_DATA = 0x0020000000000000,            // 데이터 오류
            SMSC_F_CARDBACKOUT = 0x0040000000000000,       // 조작부에 카드가 걸림
            SMSC_F_CARDERASE = 0x0080000000000000,         // 카드영역이 탈착되지 않았다
            SMSC_F_INCORRECT_PW = 0x0100000000000000,       // Pass Word 설정이 정확하지 않음
            SMSC_F_MAGREADT1 = 0x0200000000000000,
            SMSC_F_MAGREADT2 = 0x0400000000000000,
            SMSC_F_MAGREADT3 = 0x0800000000000000,
            SMSC_F_LOCKED = 0x1000000000000000,
            SMSC_F_SPOOLFULL = 0x2000000000000000,         // spool full

            // -----Fatal3 -----
            SMSC_F_SET = 0x4000000000000000,               // 장치 설정중 오류

            // -----Mask-----
            SMSC_F_MASK = SMSC_F_CARDIN | SMSC_F_MOVETOPRINT | SMSC_F_CARDOUT | SMSC_F_MOVETOMAG |
            SMSC_F_MOVETOIC | SMSC_F_MOVETORF | SMSC_F_MOVETOROTATOR | SMSC_F_MOVEFROMROTATOR | SMSC_F_THUP | SMSC_F_THDOWN | SMSC_F_ICHUP | SMSC_F_ICHDOWN |
            SMSC_F_ROTATORTOP | SMSC_F_ROTATORBOTTOM | SMSC_F_PRINT | SMSC_F_MAGRW |
            SMSC_F_DATA | SMSC_F_CARDBACKOUT | SMSC_F_CARDERASE | SMSC_F_INCORRECT_PW | SMSC_F_MAGREADT1 | SMSC_F_MAGREADT2 | SMSC_F_MAGREADT3,

            /// <summary>
            /// Covers the five recoverable ribbon and thermal-head errors, from 0x0001000000000000
            /// to 0x0010000000000000.
            /// </summary>
            SMSC_E_MASK = SMSC_E_SEEKRIBBON | SMSC_E_MOVERIBBON | SMSC_E_NOTH | SMSC_E_THOVERHEAT | SMSC_E_EMPTYRIBBON,
        };
    }
}
