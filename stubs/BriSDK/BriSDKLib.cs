// Stand-in for the CC301 phone recording box's SDK, BriSDKLib; see the class summary.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Client.QPY.CC301
{
    /// <summary>
    /// Stand-in for the phone recording box's SDK (a device and native DLL that can't be had here).
    /// There is no box: opening always succeeds, no event is ever sent by itself (a caller hands the
    /// window a BRI_EVENT_MESSAGE as the box would), and a stopped recording leaves a silent WAV
    /// (8 kHz, 16-bit, mono) as long as the time recorded.
    /// </summary>
    public static class BriSDKLib
    {
        private const int Rate = 8000;
        private static readonly object _lock = new object();
        private static readonly Dictionary<int, KeyValuePair<string, DateTime>> _recordings = new Dictionary<int, KeyValuePair<string, DateTime>>();
        private static int _lastHandle;
        private static bool _open;

        /// <summary>
        /// The window message the box's events come in, and the event types in TBriEvent_Data.lEventType.
        /// </summary>
        public static class TBriComm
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

        /// <summary>
        /// One event of the box, marshalled behind the message's LParam; szData holds ASCII text such as a number.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TBriEvent_Data
        {
            public short uChannelID;
            public int lEventType;
            public int lResult;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] szData;
        }

        /// <summary>
        /// Opens the box; the number of its channels.
        /// </summary>
        public static int OpenDevice()
        {
            _open = true;
            return 1;
        }

        public static void CloseDevice()
        {
            _open = false;
        }

        /// <summary>
        /// The window the box would post its events to; with no box, nothing posts.
        /// </summary>
        public static void SetEventWindow(int handle)
        {
        }

        /// <summary>
        /// Starts recording the channel to the file; the recording's handle, above 0.
        /// </summary>
        public static int StartRecordFile(short channel, string file)
        {
            if (!_open)
            {
                throw new InvalidOperationException("The phone box is not open.");
            }
            lock (_lock)
            {
                _recordings[++_lastHandle] = new KeyValuePair<string, DateTime>(file, DateTime.Now);
                return _lastHandle;
            }
        }

        /// <summary>
        /// Stops the recording and writes its file; false for an unknown handle.
        /// </summary>
        public static bool StopRecordFile(short channel, int handle)
        {
            KeyValuePair<string, DateTime> recording;
            lock (_lock)
            {
                if (!_recordings.TryGetValue(handle, out recording))
                {
                    return false;
                }
                _recordings.Remove(handle);
            }
            int bytes = (int)((DateTime.Now - recording.Value).TotalSeconds * Rate) * 2;
            using (BinaryWriter writer = new BinaryWriter(File.Create(recording.Key)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + bytes);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(Rate);
                writer.Write(Rate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(bytes);
                writer.Write(new byte[bytes]);
            }
            return true;
        }
    }
}
