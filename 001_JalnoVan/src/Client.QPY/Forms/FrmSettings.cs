namespace Client.QPY.Forms
{
    // SKELETON: to be written
    public class FrmSettings : XFrame.Win.Forms.BaseItemForm
    {
    }
}
