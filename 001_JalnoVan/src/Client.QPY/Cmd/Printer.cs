namespace Client.QPY.Cmd
{
    // SKELETON: to be written (issue 4)
    public class Printer
    {
        public void ClientInfo(string datas, string source, int type) { throw new System.NotImplementedException(); }
    }
}
