namespace Client.QPY.CC301
{
    // SKELETON: to be written (issue 7)
    public static class CCHelper
    {
        public static string DirectorySound { get { throw new System.NotImplementedException(); } }
        public static void monitorPhoneOpt(bool on, int handle) { }
        public static void startrecfile_Click(int channel, string file, ref int handle) { throw new System.NotImplementedException(); }
        public static void stoprecfile_Click(int channel, int handle) { throw new System.NotImplementedException(); }
        public static string FromASCIIByteArray(byte[] data) { throw new System.NotImplementedException(); }
    }
}
