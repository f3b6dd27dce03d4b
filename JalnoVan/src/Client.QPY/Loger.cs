using System;
using System.Security.Cryptography;
using System.Text;
using Client.QPY.Cmd;
using XFrame.Util;

namespace Client.QPY
{
    public static class Loger
    {
        /// <summary>
        /// A code for this machine, the same on every call: an MD5 of its first MAC address and its
        /// name.
        /// </summary>
        public static string UniqueCode
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(new MacHelper().GetFirstMacAddress() + "|" + Environment.MachineName));
                    return BitConverter.ToString(hash).Replace("-", "");
                }
            }
        }

        public static void WriteErrorLog(string message, Exception ex)
        {
            JLogger.Current.Error(message, ex);
        }
    }
}
