namespace Client.QPY.Forms
{
    // SKELETON: to be written
    public class SoundList : XFrame.Win.Forms.BaseListForm
    {
    }
}
