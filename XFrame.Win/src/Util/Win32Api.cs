/*
 * Wraps user32 window-style calls to switch an MDI client's border among none, a single line and a
 * sunken 3D edge.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace XFrame.Win.Util
{
    public static class Win32Api
    {
        /// <summary>
        /// Window-long indexes, style bits and SetWindowPos flags, with the values the Win32 API
        /// defines.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_BORDER = 0x00800000;
        private const int WS_EX_CLIENTEDGE = 0x00000200;
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_FRAMECHANGED = 0x0020;
        private const uint SWP_NOOWNERZORDER = 0x0200;

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", ExactSpelling = true)]
        public static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// Gives the MDI client area a border or none, through its window styles.
        /// </summary>
        public static void ChangeMdiBorder(MdiClient client, BorderStyle value)
        {
            int style = GetWindowLong(client.Handle, GWL_STYLE);
            int exStyle = GetWindowLong(client.Handle, GWL_EXSTYLE);
            // Both border bits are cleared first, so a switch from Fixed3D to FixedSingle never
            // leaves the two set together; BorderStyle.None keeps both cleared.
            style &= ~WS_BORDER;
            exStyle &= ~WS_EX_CLIENTEDGE;
            if (value == BorderStyle.FixedSingle)
            {
                style |= WS_BORDER;
            }
            else if (value == BorderStyle.Fixed3D)
            {
                exStyle |= WS_EX_CLIENTEDGE;
            }
            SetWindowLong(client.Handle, GWL_STYLE, style);
            SetWindowLong(client.Handle, GWL_EXSTYLE, exStyle);
            // New frame styles show only once SWP_FRAMECHANGED makes Windows recompute the
            // non-client area. The other flags keep position, size, Z order and activation as they
            // were, so the zero coordinates are ignored.
            SetWindowPos(client.Handle, IntPtr.Zero, 0, 0, 0, 0,
                SWP_NOACTIVATE | SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_NOOWNERZORDER | SWP_FRAMECHANGED);
        }
    }
}
