// Stand-in for the updater's Exports class (003 Actualizador), which bound user32 and kernel32:
// those libraries don't exist under Mono. This file is compiled into Actualizador.
// Mono's WinForms gives no system menu to a form, so the system-menu calls find no menu and change
// nothing; nor is there a list of files to delete at the next reboot, so MoveFileEx schedules nothing
// and says so. SetForegroundWindow brings the form of that window handle to the front.
using System;
using System.Windows.Forms;

namespace Actualizador {
    public class Exports {
        public const int MF_BYCOMMAND = 0x0000;
        public const int MF_GRAYED = 0x0001;
        public const int MF_DISABLED = 0x0002;
        public const int MF_BYPOSITION = 0x0400;
        public const int SC_MOVE = 0xF010;
        public const int F0_SC = 0xFFF0;
        public const int HTCAPTION = 2;
        public const int WM_NCLBUTTONDOWN = 0x00A1;
        public const int WM_SYSCOMMAND = 0x0112;
        public const int WM_INITMENUPOPUP = 0x0117;

        [Flags]
        public enum MoveFileFlags {
            MOVEFILE_DELAY_UNTIL_REBOOT = 0x0004
        }

        public static IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert) {
            return IntPtr.Zero;
        }

        public static int GetMenuItemCount(IntPtr hMenu) {
            return -1;
        }

        public static bool RemoveMenu(IntPtr hMenu, int uPosition, int uFlags) {
            return false;
        }

        public static int EnableMenuItem(IntPtr hMenu, int uIDEnableItem, int uEnable) {
            return -1;
        }

        public static bool SetForegroundWindow(int hWnd) {
            Form form = Control.FromHandle(new IntPtr(hWnd)) as Form;
            if (form == null)
                return false;
            form.Activate();
            return true;
        }

        public static bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags) {
            return false;
        }
    }
}
