using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One UI thread with a message loop for every test; forms are made and driven on it.
    /// </summary>
    public static class Ui
    {
        private static readonly Control s_marshal = Start();

        private static Control Start()
        {
            Control marshal = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                marshal = new Control();
                marshal.CreateControl();
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            return marshal;
        }

        public static T Invoke<T>(Func<T> func)
        {
            return (T)s_marshal.Invoke(func);
        }

        public static void Invoke(Action action)
        {
            s_marshal.Invoke(action);
        }

        /// <summary>
        /// Polls until the condition holds or the time runs out.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
