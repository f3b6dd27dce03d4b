using System;
using System.Linq;
using System.Reflection;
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
        /// Runs the action on the UI thread from another thread, as a click does, hands the modal form
        /// of that type name which it shows to close, and asserts that the action then ends. The form,
        /// or null when it shows none.
        /// </summary>
        public static Form Modal(Action show, string typeName, Action<Form> close)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    Invoke(show);
                }
                catch (Exception e)
                {
                    error = e;
                }
            }) { IsBackground = true };
            thread.Start();
            Form form = null;
            WaitFor(() => !thread.IsAlive || (form = Invoke(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName))) != null);
            if (form != null)
            {
                Invoke(() => close(form));
            }
            Assert.True(thread.Join(10000), typeName + " stays open");
            if (error != null)
            {
                throw error;
            }
            return form;
        }

        /// <summary>
        /// The text of the message box that the action shows, closed; null when it shows none.
        /// </summary>
        public static string CloseMessageBox(Action show)
        {
            string text = null;
            Modal(show, "MessageBoxForm", box =>
            {
                text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            });
            return text;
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
