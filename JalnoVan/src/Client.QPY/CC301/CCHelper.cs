using System.IO;
using System.Text;
using XFrame.Util;

namespace Client.QPY.CC301
{
    /// <summary>
    /// The phone recording box: watching it and recording its calls through BriSDKLib.
    /// </summary>
    public static class CCHelper
    {
        /// <summary>
        /// The folder of the recordings, `sound` in the program's folder, ending with a separator;
        /// each phone number has a folder in it.
        /// </summary>
        public static string DirectorySound
        {
            get { return Path.Combine(EnvironmentUtil.FolderPath4App, "sound") + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// Opens the box and sends its events to the window, or closes it.
        /// </summary>
        public static void monitorPhoneOpt(bool on, int handle)
        {
            if (on)
            {
                int channels = BriSDKLib.OpenDevice();
                BriSDKLib.SetEventWindow(handle);
                JLogger.Current.Info("【录音盒子】已打开，通道数：" + channels);
            }
            else
            {
                BriSDKLib.CloseDevice();
                JLogger.Current.Info("【录音盒子】已关闭");
            }
        }

        /// <summary>
        /// Starts recording the channel to the file, creating its folder; handle receives the recording's handle.
        /// </summary>
        public static void startrecfile_Click(int channel, string file, ref int handle)
        {
            file = file.Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            handle = BriSDKLib.StartRecordFile((short)channel, file);
        }

        /// <summary>
        /// Stops the recording, which leaves its file.
        /// </summary>
        public static void stoprecfile_Click(int channel, int handle)
        {
            if (!BriSDKLib.StopRecordFile((short)channel, handle))
            {
                JLogger.Current.Info("【录音盒子】没有录音：" + handle);
            }
        }

        /// <summary>
        /// The text of the bytes the box sends (a number, keys), as ASCII; "" for none.
        /// </summary>
        public static string FromASCIIByteArray(byte[] data)
        {
            return data == null ? "" : Encoding.ASCII.GetString(data);
        }
    }
}
