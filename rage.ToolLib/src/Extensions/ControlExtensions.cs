/*
 * Turns window repainting off and back on for a WinForms control by sending the Win32 WM_SETREDRAW
 * message to its handle; call SuspendDrawing before a batch of changes and ResumeDrawing after
 * them.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace rage.ToolLib.Extensions
{
    public static class ControlExtensions
    {
        private const int WM_SETREDRAW = 11;

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(System.IntPtr hWnd, int wMsg, bool wParam, int lParam);

        public static void SuspendDrawing(this Control parent)
        {
            SendMessage(parent.Handle, WM_SETREDRAW, false, 0);
        }

        public static void ResumeDrawing(this Control parent, bool refresh = false)
        {
            SendMessage(parent.Handle, WM_SETREDRAW, true, 0);
            // Re-enabling redraw does not repaint what changed while it was off, so refresh forces
            // an immediate repaint.
            if (refresh)
                parent.Refresh();
        }
    }
}
