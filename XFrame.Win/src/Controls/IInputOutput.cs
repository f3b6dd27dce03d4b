namespace XFrame.Win.Controls
{
    /// <summary>
    /// Reads, writes, clears and locks the value of one kind of control.
    /// </summary>
    public interface IInputOutput<T>
    {
        object GetValue(T control);
        void SetValue(T control, object value);
        void ClearValue(T control);
        void Lock(T control, bool locked);
    }
}
