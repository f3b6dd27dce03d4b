using System;
using System.Net;
using XFrame.Util;

namespace Client.QPY.BLL
{
    /// <summary>
    /// Login checks at the web server in the settings.
    /// </summary>
    public class BLLBarCode
    {
        /// <summary>
        /// Asks the web server whether the heartbeat's login (rent, chain, user, token) is valid;
        /// 0 when it is not or the server can't be asked.
        /// </summary>
        public int CheckUserByToken(FrmArgs args)
        {
            string url = JalnoVan.Properties.Settings.Default.WebServer.TrimEnd('/') + "/Api/CheckUser?rentId=" + args.CurrentRentId
                + "&chainId=" + args.CurrentChainId + "&userId=" + args.CurrentErpUserId + "&token=" + Uri.EscapeDataString(args.CurrentToken ?? "");
            try
            {
                using (WebClient client = new WebClient())
                {
                    return _c.ToInt(client.DownloadString(url).Trim());
                }
            }
            catch (WebException ex)
            {
                JLogger.Current.Error("[登录检查]" + url, ex);
                return 0;
            }
        }
    }
}
