namespace Client.QPY.Forms
{
    // SKELETON: to be written
    public class FrmPing : XFrame.Win.Forms.BaseArrangeForm
    {
    }
}
