namespace Client.QPY.Forms
{
    // SKELETON: to be written (issue 8)
    public static class FrmHelper
    {
        public static void OpenPrinterProcess(string[] args) { throw new System.NotImplementedException(); }
    }
}
