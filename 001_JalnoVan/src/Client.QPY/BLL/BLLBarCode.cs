namespace Client.QPY.BLL
{
    // SKELETON: to be written (issue 7)
    public class BLLBarCode
    {
        public int CheckUserByToken(FrmArgs args) { throw new System.NotImplementedException(); }
    }
}
