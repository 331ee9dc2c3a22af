// Stand-in for the WinCalls class of the suite (hand-run Win32 message loop through user32.dll
// GetMessage/TranslateMessage/DispatchMessage), which does not exist under Mono. Same members as
// its callers use; the pumping is done by WinForms itself (Application.DoEvents). Compiled into
// Org.Melrotor.MisaTo.API_Firma (005) and used from there by 006.
using System;
using System.Threading;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo
{
    public class WinCalls
    {
        /// <summary>
        /// Same fields as the Win32 MSG structure.
        /// </summary>
        public struct NativeMessage
        {
            public IntPtr handle;

            public uint msg;

            public IntPtr wParam;

            public IntPtr lParam;

            public uint time;

            public System.Drawing.Point p;
        }

        public const uint WM_PAINT = 0x000F;

        /// <summary>
        /// Waits one short tick (10 ms) and hands back a WM_PAINT standing for "the queue may hold
        /// work"; DispatchMessage then runs it. Returns 1, as Win32 does for any message but WM_QUIT.
        /// </summary>
        public static int GetMessage(out NativeMessage lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax)
        {
            Thread.Sleep(10);
            lpMsg = new NativeMessage();
            lpMsg.handle = hWnd;
            lpMsg.msg = WM_PAINT;
            lpMsg.time = (uint)Environment.TickCount;
            return 1;
        }

        /// <summary>
        /// Processes every pending WinForms message (paint, timers, completion callbacks, input).
        /// </summary>
        public static IntPtr DispatchMessage(ref NativeMessage lpmsg)
        {
            Application.DoEvents();
            return IntPtr.Zero;
        }

        /// <summary>
        /// Key translation happens inside WinForms' own loop: nothing to do here.
        /// </summary>
        public static bool TranslateMessage(ref NativeMessage lpMsg)
        {
            return false;
        }
    }
}
