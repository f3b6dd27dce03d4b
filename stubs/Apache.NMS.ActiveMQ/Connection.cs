using System;
namespace Apache.NMS
{
    public delegate void ExceptionListener(Exception exception);
}
namespace Apache.NMS.ActiveMQ
{
    // SKELETON
    public class Connection
    {
        public event Apache.NMS.ExceptionListener ExceptionListener;
    }
}
