using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using XFrame.Util;

namespace Client.QPY.BLL
{
    /// <summary>
    /// Call records of the phone box, kept by the web server in the settings.
    /// </summary>
    public static class CCBll
    {
        /// <summary>
        /// Records a call: the phone, its recording (empty for a missed call; its path with this
        /// system's separators), the login's ids and whether it was answered.
        /// A failure is logged, the call is not retried.
        /// </summary>
        public static void AddCall(string phone, string file, int rentId, int chainId, int xpartsId, int userId, bool state)
        {
            NameValueCollection fields = new NameValueCollection();
            fields["phone"] = phone;
            fields["file"] = (file ?? "").Replace('\\', Path.DirectorySeparatorChar);
            fields["rentId"] = rentId.ToString();
            fields["chainId"] = chainId.ToString();
            fields["xpartsId"] = xpartsId.ToString();
            fields["userId"] = userId.ToString();
            fields["state"] = state ? "1" : "0";
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.UploadValues(JalnoVan.Properties.Settings.Default.WebServer.TrimEnd('/') + "/Api/AddCall", fields);
                }
            }
            catch (WebException ex)
            {
                JLogger.Current.Error("[通话记录]" + phone, ex);
            }
        }
    }
}
