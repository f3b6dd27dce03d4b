namespace Client.QPY.BLL
{
    // SKELETON: to be written (issue 7)
    public static class CCBll
    {
        public static void AddCall(string phone, string file, int rentId, int chainId, int xpartsId, int userId, bool state) { throw new System.NotImplementedException(); }
    }
}
