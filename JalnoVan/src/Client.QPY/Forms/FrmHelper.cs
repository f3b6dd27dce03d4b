using System.Collections.Generic;
using XFrame.Util;

namespace Client.QPY.Forms
{
    public static class FrmHelper
    {
        /// <summary>
        /// Starts the barcode tool BarCode.exe from the program's folder, each argument quoted (a null
        /// one as an empty argument).
        /// </summary>
        public static void OpenPrinterProcess(string[] args)
        {
            List<string> quoted = new List<string>();
            foreach (string arg in args)
            {
                quoted.Add("\"" + _c.IfNull(arg).Replace("\"", "\\\"") + "\"");
            }
            AppUtil.Execute("BarCode.exe", string.Join(" ", quoted));
        }
    }
}
