using System;

namespace TelriRio.SMART.DevCode
{
    /// <summary>
    /// 하드웨어 장치의 모터와 LED를 나타내는 값을 정의합니다.
    /// </summary>
    public enum MotorLed : int {
        /// <summary> 쿨러 팬 </summary>
        MOTOR_COOLER = 1,

        /// <summary> 리본 모터(뒤) </summary>
        MOTOR_BRIBBON = 2,

        /// <summary> 프린트 헤드 </summary>
        MOTOR_HEAD = 3,

        /// <summary> 리본 모터(앞) </summary>
        MOTOR_FRIBBON = 4,

        /// <summary> 카드 디스펜서 </summary>
        MOTOR_DISPENSOR = 5,

        /// <summary> IC 리더핀 동작 (put ic up/down) </summary>
        MOTOR_IC = 6,

        /// <summary> 메인 스텝 모터 </summary>
        MOTOR_MAINSTEP = 7,

        /// <summary> 카드 반전 </summary>
        MOTOR_EXTFLIP = 8,

        /// <summary> 외부 카드 이송 </summary>
        MOTOR_EXTFEED = 9,

        /// <summary>
        /// The LED members continue the same numbering as the motors, so one integer identifies
        /// either a motor or an LED. Values must stay unique across both kinds.
        /// </summary>
        LED_RIGHTSW = 10,
        LED_LEFTSW = 11,
        LED_BACKLIGHT = 12,
        LED_COLOR = 13,

        /// <summary> 라미네이터 헤드 </summary>
        LAMIHEAD = 14,

        /// <summary> 라미네이터 리본 </summary>
        LAMIRIBBON = 15,

        /// <summary> 라미네이터 냉각팬 </summary>
        LAMIFAN = 16,
    }

    /// <summary>
    /// MOTOR_MAINSTEP 등 모터 구동 시 스텝(Step) 모드를 정의합니다.
    /// </summary>
    public enum MotorMode : int {
        /// <summary> Full Step </summary>
        FULL = 0,

        /// <summary> Half Step </summary>
        HALF = 1,

        /// <summary> Quarter Step </summary>
        QUARTER = 2,

        /// <summary> Eighth Step </summary>
        EIGHTH = 3,
    }

}
