using System;

namespace TelriRio
{
    /// <summary>
    /// 스마트(SC500) 및 에이전트(SC600) 프린터 에러 코드
    /// </summary>

    public static class Return
    {
        /// <summary>
        /// 성공(0x00000000)
        /// </summary>
        public const UInt32 SM_SUCCESS = 0x00000000;

        /// <summary>
        /// 실패(0xffffffff). 예상치 못한 규칙 위반, 추가적인 에러 코드가 정의되지 않은 경우 등에 사용
        /// </summary>
        public const UInt32 SM_FAIL = 0xFFFFFFFF;
    }

    /// <summary>
    /// All failure codes have the high bit set, so (code &amp; 0x80000000) != 0 tells a failure
    /// from SM_SUCCESS. SM_FAIL 0xFFFFFFFF also has the bit set. Two pairs share values: SM_F_MOVE
    /// equals SM_F_MOVE2MAG (0x80000013) and SM_F_MOVEEXT equals SM_F_MOVE2ROT (0x80000016). A
    /// switch statement cannot list both members of a pair, and a value-to-name lookup returns only
    /// one of them.
    /// </summary>
    public static class ErrorCode
    {
        /// <summary>
        /// 프린터를 찾을 수 없음(0x80000000)
        /// </summary>
        public const UInt32 SM_F_FOUNDNODEV = 0x80000000;

        /// <summary>
        /// 인덱스가 잘못된 디바이스 번호(0x80000001)(SmartEnumeration에서 프린터가 2대이면 0과 1)
        /// </summary>
        public const UInt32 SM_F_INVALIDDEVIDX = 0x80000001;

        /// <summary>
        /// 잘못된 버퍼 포인터(0x80000002)
        /// </summary>
        public const UInt32 SM_F_INVALIDBUFPOINTER = 0x80000002;

        /// <summary>
        /// 프린터가 존재하지 않음(0x80000003)(SetCard/GetStatus에서 프린터를 찾지 못한 경우도 포함)
        /// </summary>
        public const UInt32 SM_F_NOTEXISTDEV = 0x80000003;

        /// <summary>
        /// 잘못된 매개변수(0x80000004)
        /// </summary>
        public const UInt32 SM_F_INVALIDPARAM = 0x80000004;

        /// <summary>
        /// 프린터 디바이스 열기 실패
        /// </summary>
        public const UInt32 SM_F_DEVOPENFAILED = 0x80000005;

        /// <summary>
        /// 프린터 디바이스 I/O(0x80000006)
        /// </summary>
        public const UInt32 SM_F_DEVIO = 0x80000006;

        /// <summary>
        /// 프린터 드라이버를 찾을 수 없음(0x80000007)
        /// </summary>
        public const UInt32 SM_F_FOUNDNODRV = 0x80000007;

        /// <summary>
        /// 잘못된 핸들(0x80000008)
        /// </summary>
        public const UInt32 SM_F_INVALIDHANDLE = 0x80000008;
        
        /// <summary>
        /// 프린터 투입부에 카드가 있어 토출할 수 없음(0x80000009)
        /// </summary>
        public const UInt32 SM_F_CARDISINSIDE = 0x80000009;

        /// <summary>
        /// 프린터에 카드가 없음(0x8000000A)
        /// </summary>
        public const UInt32 SM_F_NOCARDISINSIDE = 0x8000000A;

        /// <summary>
        /// 프린터에 카드가 없어 카드 구동 실패(0x8000000B), 프린터 상태가 고착된 경우 프린터를 리셋을 통해 해결
        /// </summary>
        public const UInt32 SM_F_HOPPEREMPTY = 0x8000000B;

        /// <summary>
        /// 프린터에 카드가 2장 있음(0x8000000C)
        /// </summary>
        public const UInt32 SM_F_NOCARDONBOTH = 0x8000000C;

        /// <summary>
        /// I/O 타임아웃(0x8000000D)
        /// </summary>
        public const UInt32 SM_F_WAITTIMEOUT = 0x8000000D;

        /// <summary>
        /// 카드투입구 또는 토출 열림
        /// </summary>
        public const UInt32 SM_F_CASEOPEN = 0x8000000E;

        /// <summary>
        /// 에러 발생으로 일시정지(0x8000000F)
        /// </summary>
        public const UInt32 SM_F_ERRORSTATUS = 0x8000000F;

        /// <summary>
        /// 카드 투입으로 일시정지(0x80000010)
        /// </summary>
        public const UInt32 SM_F_CARDIN = 0x80000010;

        /// <summary>
        /// 카드 토출로 일시정지(0x80000011)
        /// </summary>
        public const UInt32 SM_F_CARDOUT = 0x80000011;

        /// <summary>
        /// 카드가 인식되지 않음(0x80000012), 카드 투입이 되는 흡입구 쪽에 있는 센서가 감지하지 못하는 에러
        /// </summary>
        public const UInt32 SM_F_CARDOUTBACK = 0x80000012;

        /// <summary>
        /// 카드 이동 실패(일반)(0x80000013)
        /// </summary>
        public const UInt32 SM_F_MOVE = 0x80000013;

        /// <summary>
        /// 카드 이동 실패(자기 모듈로 이송)(0x80000013)
        /// </summary>
        public const UInt32 SM_F_MOVE2MAG = 0x80000013;

        /// <summary>
        /// 카드 이동 실패(IC 모듈로 이송)(0x80000014)
        /// </summary>
        public const UInt32 SM_F_MOVE2IC = 0x80000014;

        /// <summary>
        /// 카드 이동 실패(RF 모듈로 이송)(0x80000015)
        /// </summary>
        public const UInt32 SM_F_MOVE2RF = 0x80000015;

        /// <summary>
        /// 카드 이동 실패(통합 카드 유닛)(0x80000016)
        /// </summary>
        public const UInt32 SM_F_MOVEEXT = 0x80000016;

        /// <summary>
        /// 카드 이동 실패(회전 유닛으로 이송)(0x80000016)
        /// </summary>
        public const UInt32 SM_F_MOVE2ROT = 0x80000016;

        /// <summary>
        /// 카드 이동 실패(외부 장치로 이송)(0x80000017)
        /// </summary>
        public const UInt32 SM_F_MOVE2DEV = 0x80000017;

        /// <summary>
        /// 자기 모듈 R/W 에러(0x80000018)
        /// </summary>
        public const UInt32 SM_F_MAGRW = 0x80000018;

        /// <summary>
        /// 프린트 데이터 없이 인쇄 시도(0x80000019)
        /// </summary>
        public const UInt32 SM_F_NOPRINTDATA = 0x80000019;

        /// <summary>
        /// 인쇄 실패(0x8000001A)
        /// </summary>
        public const UInt32 SM_F_PRINT = 0x8000001A;

        /// <summary>
        /// 리본 잡아 늘리기 실패(0x8000001B)
        /// </summary>
        public const UInt32 SM_F_SEEKRIBBON = 0x8000001B;

        /// <summary>
        /// 리본 이동 실패(0x8000001C)
        /// </summary>
        public const UInt32 SM_F_MOVERIBBON = 0x8000001C;

        /// <summary>
        /// 리본 없이 인쇄 시도(0x8000001D)
        /// </summary>
        public const UInt32 SM_F_EMPTYRIBBON = 0x8000001D;

        /// <summary>
        /// IC 카드 핀 UP 실패(0x8000001E)
        /// </summary>
        public const UInt32 SM_F_ICHUP = 0x8000001E;

        /// <summary>
        /// IC 카드 핀 DOWN 실패(0x8000001F)
        /// </summary>
        public const UInt32 SM_F_ICHDN = 0x8000001F;

        /// <summary>
        /// 회전 유닛 상단 이동 실패(0x80000020)
        /// </summary>
        public const UInt32 SM_F_ROTTOP = 0x80000020;

        /// <summary>
        /// 회전 유닛 하단 이동 실패(0x80000021)
        /// </summary>
        public const UInt32 SM_F_ROTBOTTOM = 0x80000021;

        /// <summary>
        /// 인쇄할 자기 트랙이 없음(0x80000022)
        /// </summary>
        public const UInt32 SM_F_REQNOMAGTRACK =  0x80000022;

        /// <summary>
        /// 동시에 읽거나 인쇄할 수 없는 자기 트랙이 있음(0x80000023)
        /// </summary>
        public const UInt32 SM_F_REQMULTIMAGTRACK =  0x80000023;

        /// <summary>
        /// 파일을 찾을 수 없음(0x80000024), 이미지 파일을 못 찾거나 양식파일에서 이미지 필드를 가져오는 위치가 잘못된 경우도 포함
        /// </summary>
        public const UInt32 SM_F_FILENOTFOUND = 0x80000024;

        /// <summary>
        /// 양식파일에 데이터 필드가 없음(0x80000025)
        /// </summary>
        public const UInt32 SM_F_FIELDNOTFOUND = 0x80000025;

        /// <summary>
        /// 이미지 처리 실패(0x80000026)
        /// </summary>
        public const UInt32 SM_F_IMAGELOAD = 0x80000026;

        /// <summary>
        /// DC 생성 실패(0x80000027)
        /// </summary>
        public const UInt32 SM_F_CREATEDC = 0x80000027;

        /// <summary>
        /// 프린터 드라이버 검증 실패(0x80000028)
        /// </summary>
        public const UInt32 SM_F_VERIFYDRV = 0x80000028;

        /// <summary>
        /// 스풀링(0x80000029)
        /// </summary>
        public const UInt32 SM_F_SPOOLING = 0x80000029;

        /// <summary>
        /// 프린터를 열지 않았음(0x8000002A)
        /// </summary>
        public const UInt32 SM_F_DEVNOTOPENED = 0x8000002A;

        /// <summary>
        /// 다른 응용프로그램에서 사용 중(0x8000002B)
        /// </summary>
        public const UInt32 SM_F_USEDBYOTHER = 0x8000002B;

        /// <summary>
        /// 네트워크 소켓 생성 실패(0x8000002C)
        /// </summary>
        public const UInt32 SM_F_SOCKETCREATE = 0x8000002C;

        /// <summary>
        /// 네트워크 소켓 연결 실패(0x8000002D)
        /// </summary>
        public const UInt32 SM_F_SOCKETCONNECT = 0x8000002D;

        /// <summary>
        /// SSL 초기화 실패(0x8000002E)
        /// </summary>
        public const UInt32 SM_F_SSLINIT = 0x8000002E;

        /// <summary>
        /// SSL 객체 생성 실패(0x8000002F)
        /// </summary>
        public const UInt32 SM_F_SSLCREATE = 0x8000002F;

        /// <summary>
        /// SSL 연결 실패(0x80000030)
        /// </summary>
        public const UInt32 SM_F_SSLCONNECT = 0x80000030;

        /// <summary>
        /// 패킷 에러(0x80000031)
        /// </summary>
        public const UInt32 SM_F_RESERVED =  0x80000031;

        /// <summary>
        /// 잘못된 소켓 지정(0x80000032)
        /// </summary>
        public const UInt32 SM_F_INVALIDSOCKET = 0x80000032;

        /// <summary>
        /// 송신 실패(0x80000033)
        /// </summary>
        public const UInt32 SM_F_LESSSENDED = 0x80000033;

        /// <summary>
        /// 수신 실패(0x80000034)
        /// </summary>
        public const UInt32 SM_F_LESSRECVED = 0x80000034;

        /// <summary>
        /// 소켓 I/O 에러(0x80000035)
        /// </summary>
        public const UInt32 SM_F_SOCKETERROR = 0x80000035;

        /// <summary>
        /// 잘못된 패킷(0x80000036)
        /// </summary>
        public const UInt32 SM_F_INVALIDPACKET = 0x80000036;

        /// <summary>
        /// 잘못된 패킷 번호(0x80000037)
        /// </summary>
        public const UInt32 SM_F_PACKETSEQDIFFER = 0x80000037;

        /// <summary>
        /// 미확인 패킷 플래그(0x80000038)
        /// </summary>
        public const UInt32 SM_F_PACKETFLAGNOREPLY = 0x80000038;

        /// <summary>
        /// 잘못된 패킷 헤더(0x80000039)
        /// </summary>
        public const UInt32 SM_F_PACKETFLAGHEADER = 0x80000039;

        /// <summary>
        /// 잘못된 패킷 인수(0x8000003A)
        /// </summary>
        public const UInt32 SM_F_PACKETFLAGARGUMENT = 0x8000003A;

        /// <summary>
        /// 프린터 실행 실패(0x8000003B)
        /// </summary>
        public const UInt32 SM_F_PACKETFLAGEXE = 0x8000003B;

        /// <summary>
        /// 프린터에 제어 프로그램이 없음(0x8000003C)
        /// </summary>
        public const UInt32 SM_F_PACKETFLAGBADCMD = 0x8000003C;

        /// <summary>
        /// 프린터 초기화 실패(0x8000003D)
        /// </summary>
        public const UInt32 SM_F_PACKETFLAGINIT = 0x8000003D;

        /// <summary>
        /// 핸들이 설정되지 않음(0x8000003E), 프린터에서 수신한 핸들과 프린터에 발송한 핸들이 일치하지 않을 경우
        /// </summary>
        public const UInt32 SM_F_PACKETFLAGHANDLE = 0x8000003E;

        /// <summary>
        /// 파일 열기 실패(0x8000003F)
        /// </summary>
        public const UInt32 SM_F_FILEOPEN = 0x8000003F;

        /// <summary>
        /// 파일 읽기 실패(0x80000040)
        /// </summary>
        public const UInt32 SM_F_FILEREAD = 0x80000040;

        /// <summary>
        /// 지원하지 않음(0x80000041)
        /// </summary>
        public const UInt32 SM_F_NOTSUPPORTYET = 0x80000041;

        /// <summary>
        /// 버퍼가 부족(0x80000042)
        /// </summary>
        public const UInt32 SM_F_INSUFFICIENTBUF = 0x80000042;
    }

    
    /// <summary>
    /// Codes here start at 0x80000200. The 0x80000300 range covers network management operations,
    /// with SM_F_DPIMISMATCH also placed there. They do not overlap ErrorCode, which ends at
    /// 0x80000042.
    /// </summary>
    public static class AdditionalError{
        /// <summary>
        /// 폴더 경로에 대소문자 또는 공백이 포함되어 있음(0x80000200)
        /// </summary>
        public const UInt32 SM_F_INVALIDNAME = 0x80000200;

        /// <summary>
        /// LMAGECONF.DLL 로드 실패(0x80000201)
        /// </summary>
        public const UInt32 SM_F_ICDLLLOADFAILED = 0x80000201;

        /// <summary>
        /// LRFCONF.DLL 로드 실패(0x80000202)
        /// </summary>
        public const UInt32 SM_F_RFDLLLOADFAILED = 0x80000202;

        /// <summary>
        /// DLL 내부의 메서드를 찾지 못함(0x80000203)
        /// </summary>
        public const UInt32 SM_F_OBJECTNOTFOUND = 0x80000203;

        /// <summary>
        /// LMAGEMED/RF/IC.DLL 로드 실패(0x80000204)
        /// </summary>
        public const UInt32 SM_F_SUBDLLLOADFAILED = 0x80000204;

        /// <summary>
        /// 프린터의 설정 파일을 읽지 못함(0x80000205)
        /// </summary>
        public const UInt32 SM_F_CONFIGFILEFAILED = 0x80000205;

        /// <summary>
        /// 프린터 과열(0x80000206)
        /// </summary>
        public const UInt32 SM_F_OVERHEATED = 0x80000206;

        /// <summary>
        /// 프린터 준비 되지 않음(0x80000207)
        /// </summary>
        public const UInt32 SM_F_NOPRINTHREAD = 0x80000207;

        /// <summary>
        /// 요청한 기능이 프린터에 비해 낮은 버전(0x80000208)
        /// </summary>
        public const UInt32 SM_F_LOWERVERSION = 0x80000208;

        /// <summary>
        /// 요청한 기능이 프린터에 비해 높은 버전(0x80000209)
        /// </summary>
        public const UInt32 SM_F_HIGHERVERSION = 0x80000209;

        /// <summary>
        /// 프린터의 버전이 낮음(0x8000020A)
        /// </summary>
        public const UInt32 SM_F_OLDSERVER = 0x8000020A;

        /// <summary>
        /// 프린터의 버전이 달라 업데이트 필요(0x8000020B)
        /// </summary>
        public const UInt32 SM_F_VERSIONNOTMATCH = 0x8000020B;

        /// <summary>
        /// 패스워드 변경 필요(0x8000020C)
        /// </summary>
        public const UInt32 SM_F_CHANGEPASSWORD = 0x8000020C;

        /// <summary>
        /// 잠금 해제됨(0x8000020D)
        /// </summary>
        public const UInt32 SM_F_UNLOCK = 0x8000020D;

        /// <summary>
        /// 잠금 적용됨(0x8000020E)
        /// </summary>
        public const UInt32 SM_F_LOCK = 0x8000020E;

        /// <summary>
        /// 설정 실패(0x8000020F)
        /// </summary>
        public const UInt32 SM_F_FAILEDTOSET = 0x8000020F;

        /// <summary>
        /// 파일 사이즈가 0인 경우(0x80000220)
        /// </summary>
        public const UInt32 SM_F_FILESIZEZERO = 0x80000220;

        /// <summary>
        /// 이후 버전에서 사용하지 않음(0x80000221)
        /// </summary>
        public const UInt32 SM_F_DEPRECATED = 0x80000221;

        /// <summary>
        /// 일련번호 없음(0x80000222)
        /// </summary>
        public const UInt32 SM_F_SERIALNORESPONSE = 0x80000222;

        /// <summary>
        /// 인증 실패(0x80000300)(네트워크)
        /// </summary>
        public const UInt32 SM_F_NETAUTHFAIL = 0x80000300;

        /// <summary>
        /// 프린터 리부팅 실패(0x80000301)(네트워크)
        /// </summary>
        public const UInt32 SM_F_NETREBOOTERROR = 0x80000301;

        /// <summary>
        /// 프린터 새로고침 실패(0x80000302)(네트워크)
        /// </summary>
        public const UInt32 SM_F_NETRELOADERROR = 0x80000302;

        /// <summary>
        /// 프린터 주요 기능 초기화 실패(0x80000303)(네트워크)
        /// </summary>
        public const UInt32 SM_F_NETRESETERROR = 0x80000303;

        /// <summary>
        /// 펌웨어 업데이트 실패(0x80000304)(네트워크)
        /// </summary>
        public const UInt32 SM_F_NETUPGRADEERROR = 0x80000304;

        /// <summary>
        /// 시스템 설정 가져오기 실패(0x80000305)(네트워크)
        /// </summary>
        public const UInt32 SM_F_NETGETSYSCFGERROR = 0x80000305;

        /// <summary>
        /// 시스템 설정 변경 실패(0x80000306)(네트워크)
        /// </summary>
        public const UInt32 SM_F_NETSETSYSCFGERROR = 0x80000306;

        /// <summary>
        /// 서비스 설정 가져오기 실패(0x80000307)(네트워크)
        /// </summary>
        public const UInt32 SM_F_NETGETSVCCFGERROR = 0x80000307;

        /// <summary>
        /// 서비스 설정 변경 실패(0x80000308)(네트워크)
        /// </summary>
        public const UInt32 SM_F_NETSETSVCCFGERROR = 0x80000308;

        /// <summary>
        /// 사용자 조회 실패(0x80000309)(네트워크)
        /// </summary>
        public const UInt32 SM_F_NETLISTUSERERROR = 0x80000309;

        /// <summary>
        /// 사용자 추가 실패(0x8000030A)(네트워크)
        /// </summary>
        public const UInt32 SM_F_NETADDUSERERROR = 0x8000030A;

        /// <summary>
        /// 사용자 제거 실패(0x8000030B)(네트워크)
        /// </summary>
        public const UInt32 SM_F_NETDELUSERERROR = 0x8000030B;

        /// <summary>
        /// 사용자 패스워드 변경 실패(0x8000030C)(네트워크)
        /// </summary>
        public const UInt32 SM_F_NETPASSWDUSERERROR = 0x8000030C;

        /// <summary>
        /// 프린터 출력 DPI와 인쇄할 이미지의 DPI가 다름(0x8000030D)
        /// </summary>
        public const UInt32 SM_F_DPIMISMATCH = 0x8000030D;
    }

    /// <summary>
    /// The 0x80000400 range. The device-error codes 0x400 to 0x403 and the password codes 0x410 to
    /// 0x411 are separate groups within it.
    /// </summary>
    public static class ExclusiveError{
        /// <summary>
        /// 호퍼 에러(0x80000400)
        /// </summary>
        public const UInt32 SM_F_INHOPPER_ERROR = 0x80000400;

        /// <summary>
        /// 프린터 에러(0x80000401)
        /// </summary>
        public const UInt32 SM_F_PRINTER_ERROR = 0x80000401;

        /// <summary>
        /// 라미네이터 에러(0x80000402)
        /// </summary>
        public const UInt32 SM_F_LAMINATOR_ERROR = 0x80000402;

        /// <summary>
        /// 카드 뒤집기 장치 에러(0x80000403)
        /// </summary>
        public const UInt32 SM_F_FLIPPER_ERROR = 0x80000403;

        /// <summary>
        /// 잘못된 프린터 암호(0x80000410)
        /// </summary>
        public const UInt32 SM_F_INCORRECTPW = 0x80000410;

        /// <summary>
        /// 암호 변경 필요(0x80000411)
        /// </summary>
        public const UInt32 SM_F_CHANGEPW = 0x80000411;
    }

    /// <summary>
    /// 확장 프린터 에러 코드
    /// </summary>
    public static class ExtendedError{
        /// <summary>
        /// 선점 실패(0x80000350)
        /// </summary>
        public const UInt32 SM_F_PREEMPTION = 0x80000350;

        /// <summary>
        /// 카드 이동 실패(0x80000351)
        /// </summary>
        public const UInt32 SM_F_CARDMOVE = 0x80000351;

        /// <summary>
        /// 카드 위치 확인 실패(0x80000352)
        /// </summary>
        public const UInt32 SM_F_MOVEPOSITION = 0x80000352;

        /// <summary>
        /// 인코딩 설정 실패(0x80000353)
        /// </summary>
        public const UInt32 SM_F_SETENCCONFIG = 0x80000353;

        /// <summary>
        /// 인코딩 실패(0x80000354)
        /// </summary>
        public const UInt32 SM_F_ENCODING = 0x80000354;

        /// <summary>
        /// 모듈을 찾을 수 없음(0x80000355)
        /// </summary>
        public const UInt32 SM_F_NOTEXISTMODULE = 0x80000355;

        /// <summary>
        /// 모듈 예약됨(0x80000356)
        /// </summary>
        public const UInt32 SM_F_MODULERESERVED = 0x80000356;

        /// <summary>
        /// 모듈의 모든 자원이 사용됨(0x80000357)
        /// </summary>
        public const UInt32 SM_F_MODULEOCUPIED = 0x80000357;

        /// <summary>
        /// 존재하지 않는 작업(0x80000358)
        /// </summary>
        public const UInt32 SM_F_NOTEXISTJOB = 0x80000358;

        /// <summary>
        /// 모듈 작업 중임(0x80000359)
        /// </summary>
        public const UInt32 SM_F_MODULEBUSY = 0x80000359;

        /// <summary>
        /// 모듈 오류(0x8000035A)
        /// </summary>
        public const UInt32 SM_F_MODULEHASERROR = 0x8000035A;

        /// <summary>
        /// 취소됨(0x8000035B)
        /// </summary>
        public const UInt32 SM_F_CANCELBYUSER = 0x8000035B;

        /// <summary>
        /// 데이터가 없음(0x8000035C)
        /// </summary>
        public const UInt32 SM_F_EMPTYDATA = 0x8000035C;

        /// <summary>
        /// 라미네이팅 실패(0x8000035D)
        /// </summary>
        public const UInt32 SM_F_LAMINATE = 0x8000035D;

        /// <summary>
        /// 인쇄 데이터를 입력받는 중(0x8000035E)
        /// </summary>
        public const UInt32 SM_W_HOLDINGPRINTDATA = 0x8000035E;

        /// <summary>
        /// 잘못된 모듈 ID(0x8000035F)
        /// </summary>
        public const UInt32 SM_F_INVALIDMODULEID = 0x8000035F;

        /// <summary>
        /// 빈 이미지(0x80000380)
        /// </summary>
        public const UInt32 SM_W_BLANKIMAGE = 0x80000380;

        /// <summary>
        /// 올바르지 않은 명령어(0x80000381)
        /// </summary>
        public const UInt32 SM_F_UNKNOWNCMD = 0x80000381;

        /// <summary>
        /// 카드가 얼마 남지 않음(0x80000382)
        /// </summary>
        public const UInt32 SM_W_NEAREMPTYHOPPER = 0x80000382;

        /// <summary>
        /// 잠시 후 다시 시도 필요(0x80000383)
        /// </summary>
        public const UInt32 SM_W_TRYLATER = 0x80000383;
    }

    /// <summary>
    /// 스마트 카드·전자칩 에러 코드
    /// </summary>
    public static class ICError{
        /// <summary>
        /// IC 설정 인식 실패(0x80000043)
        /// </summary>
        public const UInt32 SM_F_ICESTABLISH = 0x80000043;

        /// <summary>
        /// IC 목록 읽기 실패(0x80000044)
        /// </summary>
        public const UInt32 SM_F_ICLISTREADER = 0x80000044;

        /// <summary>
        /// IC 연결 실패(0x80000045)
        /// </summary>
        public const UInt32 SM_F_ICCONNECT = 0x80000045;

        /// <summary>
        /// IC 상태 확인 실패(0x80000046)
        /// </summary>
        public const UInt32 SM_F_ICGETSTATUS = 0x80000046;

        /// <summary>
        /// IC 연결 해제 실패(0x80000047)
        /// </summary>
        public const UInt32 SM_F_ICDISCONNECT = 0x80000047;

        /// <summary>
        /// IC 작업 완료 실패(0x80000048)
        /// </summary>
        public const UInt32 SM_F_ICRELEASE = 0x80000048;
    }

    /// <summary>
    /// 비접촉식 RF 카드 에러 코드
    /// </summary>
    public static class RFError{
        /// <summary>
        /// 잘못된 RF 설정(0x80000049)
        /// </summary>
        public const UInt32 SM_F_RFINVALIDSETTING = 0x80000049;

        /// <summary>
        /// RF 열기 실패(0x8000004A)
        /// </summary>
        public const UInt32 SM_F_RFOPEN = 0x8000004A;

        /// <summary>
        /// RF 연결 실패(0x8000004B)
        /// </summary>
        public const UInt32 SM_F_RFCONNECT = 0x8000004B;

        /// <summary>
        /// RF 리더기가 이미 열려 있음(0x80000051)
        /// </summary>
        public const UInt32 SM_F_RFALREADYOPENED = 0x80000051;

        /// <summary>
        /// RF 리더기 열기 실패(0x80000052)
        /// </summary>
        public const UInt32 SM_F_RFOPENFAIL = 0x80000052;

        /// <summary>
        /// 잘못된 COM 포트(0x80000053)
        /// </summary>
        public const UInt32 SM_F_RFINVALIDCOMMPORT = 0x80000053;

        /// <summary>
        /// RF COM 설정 읽기 실패(0x80000054)
        /// </summary>
        public const UInt32 SM_F_RFFAILGETCOMMSTATE = 0x80000054;

        /// <summary>
        /// RF COM 설정 변경 실패(0x80000055)
        /// </summary>
        public const UInt32 SM_F_RFFAILSETCOMMSTATE = 0x80000055;

        /// <summary>
        /// RF 쓰레드 시작 실패(0x80000056)
        /// </summary>
        public const UInt32 SM_F_RFFAILCOMMIOTHREAD = 0x80000056;

        /// <summary>
        /// RF 설정이 잘못됨(0x80000057)
        /// </summary>
        public const UInt32 SM_F_RFPARAMETER = 0x80000057;

        /// <summary>
        /// RF 리더기 준비 안 됨(0x80000060)
        /// </summary>
        public const UInt32 SM_W_NOTREADY = 0x80000060;

        /// <summary>
        /// RF 리더기 재시작 필요(0x80000061)(연결이 불안정)
        /// </summary>
        public const UInt32 SM_W_UNSTABLEDLOCK = 0x80000061;

        /// <summary>
        /// RF 카드 상태 확인 실패(0x80000150)
        /// </summary>
        public const UInt32 SM_F_RFCOMMSTATE = 0x80000150;

        /// <summary>
        /// RF 통신에 오류가 발생(0x80000151)
        /// </summary>
        public const UInt32 SM_F_RFCOMMSTATEPROCESS = 0x80000151;

        /// <summary>
        /// RF 통신에 오류가 발생(0x8000015F)
        /// </summary>
        public const UInt32 SM_F_RFCOMMSTATEFINISH = 0x8000015F;

        /// <summary>
        /// RF 통신에서 에러코드 생성(0x800001D0)
        /// </summary>
        public const UInt32 SM_F_RFCOMMSTATEERROR =  0x800001D0;

        /// <summary>
        /// RF 통신에서 에러코드 생성, Writing 에러(0x800001D1)
        /// </summary>
        public const UInt32 SM_F_RFCOMMSTATEERRORWRITE = 0x800001D1;

        /// <summary>
        /// RF 통신에서 에러코드 생성, Unexpected Format 에러(0x800001D2)
        /// </summary>
        public const UInt32 SM_F_RFCOMMSTATEERRORFORMAT = 0x800001D2;

        /// <summary>
        /// RF 통신에서 에러코드 생성, Unexpected Length 에러(0x800001D3)
        /// </summary>
        public const UInt32 SM_F_RFCOMMSTATEERRORLENGTH = 0x800001D3;

        /// <summary>
        /// RF 통신에서 에러코드 생성, LRC 에러(0x800001D4)
        /// </summary>
        public const UInt32 SM_F_RFCOMMSTATEERRORLRC = 0x800001D4;

        /// <summary>
        /// RF 통신에서 에러코드 생성, 통신 Timeout 에러(0x800001D5)
        /// </summary>
        public const UInt32 SM_F_RFCOMMSTATEERRORTIMEOUT = 0x800001D5;
    }

    /// <summary>
    /// These values equal the Windows smart card API SCARD_W_ codes of the same names, so results
    /// from that API can be compared directly without remapping.
    /// </summary>
    public static class SmartCardWarning {
        public const UInt32 SM_F_SCARD_W_UNSUPPORTED_CARD    = 0x80100065;
        public const UInt32 SM_F_SCARD_W_UNRESPONSIVE_CARD   = 0x80100066;
        public const UInt32 SM_F_SCARD_W_UNPOWERED_CARD      = 0x80100067;
        public const UInt32 SM_F_SCARD_W_RESET_CARD          = 0x80100068;
        public const UInt32 SM_F_SCARD_W_REMOVED_CARD        = 0x80100069;
        public const UInt32 SM_F_SCARD_W_SECURITY_VIOLATION  = 0x8010006A;
        public const UInt32 SM_F_SCARD_W_WRONG_CHV           = 0x8010006B;
        public const UInt32 SM_F_SCARD_W_CHV_BLOCKED         = 0x8010006C;
        public const UInt32 SM_F_SCARD_W_EOF                 = 0x8010006D;
        public const UInt32 SM_F_SCARD_W_CANCELLED_BY_USER   = 0x8010006E;
        public const UInt32 SM_F_SCARD_W_CARD_NOT_AUTHENTICATED = 0x8010006F;
    }

    /// <summary>
    /// These values equal the Windows smart card API SCARD_E_, SCARD_F_ and SCARD_P_ codes of the
    /// same names, in the 0x801000xx range. They share the high bit with the printer codes, but the
    /// 0x8010 prefix keeps them separate.
    /// </summary>
    public static class SmartCardError {
        public const UInt32 SM_F_SCARD_F_INTERNAL_ERROR = 0x80100001;
        public const UInt32 SM_F_SCARD_E_CANCELLED = 0x80100002;
        public const UInt32 SM_F_SCARD_E_INVALID_HANDLE = 0x80100003;
        public const UInt32 SM_F_SCARD_E_INVALID_PARAMETER = 0x80100004;
        public const UInt32 SM_F_SCARD_E_INVALID_TARGET = 0x80100005;
        public const UInt32 SM_F_SCARD_E_NO_MEMORY = 0x80100006;
        public const UInt32 SM_F_SCARD_F_WAITED_TOO_LONG = 0x80100007;
        public const UInt32 SM_F_SCARD_E_INSUFFICIENT_BUFFER = 0x80100008;
        public const UInt32 SM_F_SCARD_E_UNKNOWN_READER = 0x80100009;
        public const UInt32 SM_F_SCARD_E_TIMEOUT = 0x8010000A;
        public const UInt32 SM_F_SCARD_E_SHARING_VIOLATION = 0x8010000B;
        public const UInt32 SM_F_SCARD_E_NO_SMARTCARD = 0x8010000C;
        public const UInt32 SM_F_SCARD_E_UNKNOWN_CARD = 0x8010000D;
        public const UInt32 SM_F_SCARD_E_CANT_DISPOSE = 0x8010000E;
        public const UInt32 SM_F_SCARD_E_PROTO_MISMATCH = 0x8010000F;
        public const UInt32 SM_F_SCARD_E_NOT_READY = 0x80100010;
        public const UInt32 SM_F_SCARD_E_INVALID_VALUE = 0x80100011;
        public const UInt32 SM_F_SCARD_E_SYSTEM_CANCELLED = 0x80100012;
        public const UInt32 SM_F_SCARD_F_COMM_ERROR = 0x80100013;
        public const UInt32 SM_F_SCARD_F_UNKNOWN_ERROR = 0x80100014;
        public const UInt32 SM_F_SCARD_E_INVALID_ATR = 0x80100015;
        public const UInt32 SM_F_SCARD_E_NOT_TRANSACTED = 0x80100016;
        public const UInt32 SM_F_SCARD_E_READER_UNAVAILABLE = 0x80100017;
        public const UInt32 SM_F_SCARD_P_SHUTDOWN = 0x80100018;
        public const UInt32 SM_F_SCARD_E_PCI_TOO_SMALL = 0x80100019;
        public const UInt32 SM_F_SCARD_E_READER_UNSUPPORTED = 0x8010001A;
        public const UInt32 SM_F_SCARD_E_DUPLICATE_READER = 0x8010001B;
        public const UInt32 SM_F_SCARD_E_CARD_UNSUPPORTED = 0x8010001C;
        public const UInt32 SM_F_SCARD_E_NO_SERVICE = 0x8010001D;
        public const UInt32 SM_F_SCARD_E_SERVICE_STOPPED = 0x8010001E;
        public const UInt32 SM_F_SCARD_E_UNEXPECTED = 0x8010001F;
        public const UInt32 SM_F_SCARD_E_ICC_INSTALLATION = 0x80100020;
        public const UInt32 SM_F_SCARD_E_ICC_CREATEORDER = 0x80100021;
        public const UInt32 SM_F_SCARD_E_UNSUPPORTED_FEATURE = 0x80100022;
        public const UInt32 SM_F_SCARD_E_DIR_NOT_FOUND = 0x80100023;
        public const UInt32 SM_F_SCARD_E_FILE_NOT_FOUND = 0x80100024;
        public const UInt32 SM_F_SCARD_E_NO_DIR = 0x80100025;
        public const UInt32 SM_F_SCARD_E_NO_FILE = 0x80100026;
        public const UInt32 SM_F_SCARD_E_NO_ACCESS = 0x80100027;
        public const UInt32 SM_F_SCARD_E_WRITE_TOO_MANY = 0x80100028;
        public const UInt32 SM_F_SCARD_E_BAD_SEEK = 0x80100029;
        public const UInt32 SM_F_SCARD_E_INVALID_CHV = 0x8010002A;
        public const UInt32 SM_F_SCARD_E_UNKNOWN_RES_MNG = 0x8010002B;
        public const UInt32 SM_F_SCARD_E_NO_SUCH_CERTIFICATE = 0x8010002C;
        public const UInt32 SM_F_SCARD_E_CERTIFICATE_UNAVAILABLE = 0x8010002D;
        public const UInt32 SM_F_SCARD_E_NO_READERS_AVAILABLE = 0x8010002E;
        public const UInt32 SM_F_SCARD_E_COMM_DATA_LOST = 0x8010002F;
        public const UInt32 SM_F_SCARD_E_NO_KEY_CONTAINER = 0x80100030;
        public const UInt32 SM_F_SCARD_E_SERVER_TOO_BUSY = 0x80100031;
    }
}
