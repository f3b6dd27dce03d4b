using System.Runtime.InteropServices;
namespace Client.QPY.CC301
{
    // SKELETON
    public class BriSDKLib
    {
        public class TBriComm
        {
            public const int BRI_EVENT_MESSAGE = 0x0400 + 2000;
            public const int BRI_EVENT_RING_HOOKOFF = 1;
            public const int BRI_EVENT_HOOKDOWN = 2;
            public const int BRI_EVENT_RINGING = 3;
            public const int BRI_EVENT_CALLERID = 4;
            public const int BRI_EVENT_STOPINGCALL = 5;
            public const int BRI_EVENT_DTMF = 6;
            public const int BRI_EVENT_REMOTEON_HOOK = 7;
            public const int BRI_EVENT_BUSYTION = 8;
            public const int BRI_EVENT_DIAL_TONE_ON = 9;
            public const int BRI_EVENT_DIAL_AFTCALL = 10;
            public const int BRI_EVENT_RING_BACK = 11;
            public const int BRI_EVENT_DEVICECONT_INFO = 12;
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct TBriEvent_Data
        {
            public short uChannelID;
            public int lEventType;
            public int lResult;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] szData;
        }
    }
}
