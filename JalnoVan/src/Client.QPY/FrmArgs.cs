namespace Client.QPY
{
    /// <summary>
    /// The login context the web page's heartbeat gave.
    /// </summary>
    public class FrmArgs
    {
        public int CurrentChainId { get; set; }
        public int CurrentErpUserId { get; set; }
        public int CurrentRentId { get; set; }
        public string CurrentToken { get; set; }
    }
}
