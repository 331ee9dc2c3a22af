/*
 * Declares the user32.dll message-loop functions, the MSG-shaped struct they exchange, and a table
 * of window-message identifiers. To pump messages, a caller fills a NativeMessage with GetMessage
 * and then passes that same struct to TranslateMessage and DispatchMessage. The constants name
 * values of the msg field and the bounds that GetMessage can filter on. The class holds no state:
 * its only members are extern functions, constants and the nested struct.
 */
using System;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.API_verificacion.NortaRioExp
{
    public class WinCalls
    {
        /// <summary>
        /// Mirrors the Win32 MSG structure field for field. A C# struct has sequential layout by
        /// default, so this field order is the marshalled layout. Reordering the fields would make
        /// GetMessage write values into the wrong ones.
        /// </summary>
        public struct NativeMessage
        {
            /// <summary>
            /// Window the message is addressed to; zero for thread messages not bound to a window.
            /// </summary>
            public IntPtr handle;

            public uint msg;

            /// <summary>
            /// Both parameters are pointer-sized, matching WPARAM and LPARAM: 4 bytes in a 32-bit
            /// process and 8 in a 64-bit one.
            /// </summary>
            public IntPtr wParam;

            public IntPtr lParam;

            public uint time;

            /// <summary>
            /// Cursor position in screen coordinates. System.Drawing.Point is two 32-bit integers,
            /// the same layout as the Win32 POINT.
            /// </summary>
            public System.Drawing.Point p;
        }

        /// <summary>
        /// Blocks until a message arrives for the calling thread. The result is a plain int because
        /// it has three meanings: nonzero for a normal message, 0 once WM_QUIT is retrieved, and -1
        /// on failure. A loop that stops only on 0 keeps running after an error. IntPtr.Zero as
        /// hWnd takes messages for every window of the thread, and a filter of 0 to 0 takes every
        /// message.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
        public static extern int GetMessage(out NativeMessage lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);


        /// <summary>
        /// Hands the message to the window procedure of lpmsg.handle and returns that procedure's
        /// result. The struct is passed by reference with In, so it is marshalled in one direction
        /// only.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr DispatchMessage([System.Runtime.InteropServices.In] ref NativeMessage lpmsg);


        /// <summary>
        /// Turns key messages such as WM_KEYDOWN into WM_CHAR or WM_DEADCHAR messages posted to the
        /// queue. It must run before DispatchMessage on the same message for character input to
        /// arrive. The bool only tells whether a character message was produced.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool TranslateMessage([System.Runtime.InteropServices.In] ref NativeMessage lpMsg);

        /// <summary>
        /// The values are fixed by Windows, so only the names here may change. Several names share
        /// a value, and C# rejects two case labels with one value, so a switch over msg can use
        /// just one name of each pair.
        /// </summary>
        public const uint WM_ACTIVATE = 6;

        public const uint WM_ACTIVATEAPP = 28;

        /// <summary>
        /// WM_AFXFIRST to WM_AFXLAST is an inclusive block of 32 identifiers. The HANDHELD pair
        /// below spans 8 identifiers (856 to 863) and the PENWIN pair spans 16 (896 to 911).
        /// </summary>
        public const uint WM_AFXFIRST = 864;

        public const uint WM_AFXLAST = 895;

        /// <summary>
        /// Start of the range applications may use for their own messages, 0x8000 up to 0xBFFF.
        /// </summary>
        public const uint WM_APP = 32768;

        public const uint WM_ASKCBFORMATNAME = 780;

        public const uint WM_CANCELJOURNAL = 75;

        public const uint WM_CANCELMODE = 31;

        public const uint WM_CAPTURECHANGED = 533;

        public const uint WM_CHANGECBCHAIN = 781;

        public const uint WM_CHANGEUISTATE = 295;

        public const uint WM_CHAR = 258;

        public const uint WM_CHARTOITEM = 47;

        public const uint WM_CHILDACTIVATE = 34;

        public const uint WM_CLEAR = 771;

        public const uint WM_CLOSE = 16;

        public const uint WM_COMMAND = 273;

        public const uint WM_COMPACTING = 65;

        public const uint WM_COMPAREITEM = 57;

        public const uint WM_CONTEXTMENU = 123;

        public const uint WM_COPY = 769;

        public const uint WM_COPYDATA = 74;

        public const uint WM_CREATE = 1;

        public const uint WM_CTLCOLORBTN = 309;

        public const uint WM_CTLCOLORDLG = 310;

        public const uint WM_CTLCOLOREDIT = 307;

        public const uint WM_CTLCOLORLISTBOX = 308;

        public const uint WM_CTLCOLORMSGBOX = 306;

        public const uint WM_CTLCOLORSCROLLBAR = 311;

        public const uint WM_CTLCOLORSTATIC = 312;

        public const uint WM_CUT = 768;

        public const uint WM_DEADCHAR = 259;

        public const uint WM_DELETEITEM = 45;

        public const uint WM_DESTROY = 2;

        public const uint WM_DESTROYCLIPBOARD = 775;

        public const uint WM_DEVICECHANGE = 537;

        public const uint WM_DEVMODECHANGE = 27;

        public const uint WM_DISPLAYCHANGE = 126;

        public const uint WM_DRAWCLIPBOARD = 776;

        public const uint WM_DRAWITEM = 43;

        public const uint WM_DROPFILES = 563;

        public const uint WM_ENABLE = 10;

        public const uint WM_ENDSESSION = 22;

        public const uint WM_ENTERIDLE = 289;

        public const uint WM_ENTERMENULOOP = 529;

        public const uint WM_ENTERSIZEMOVE = 561;

        public const uint WM_ERASEBKGND = 20;

        public const uint WM_EXITMENULOOP = 530;

        public const uint WM_EXITSIZEMOVE = 562;

        public const uint WM_FONTCHANGE = 29;

        /// <summary>
        /// From here on the literals carry a u suffix. Every constant is a uint either way, so no
        /// value changes.
        /// </summary>
        public const uint WM_GETDLGCODE = 135u;

        public const uint WM_GETFONT = 49u;

        public const uint WM_GETHOTKEY = 51u;

        public const uint WM_GETICON = 127u;

        public const uint WM_GETMINMAXINFO = 36u;

        public const uint WM_GETOBJECT = 61u;

        public const uint WM_GETTEXT = 13u;

        public const uint WM_GETTEXTLENGTH = 14u;

        public const uint WM_HANDHELDFIRST = 856u;

        public const uint WM_HANDHELDLAST = 863u;

        public const uint WM_HELP = 83u;

        public const uint WM_HOTKEY = 786u;

        public const uint WM_HSCROLL = 276u;

        public const uint WM_HSCROLLCLIPBOARD = 782u;

        public const uint WM_ICONERASEBKGND = 39u;

        public const uint WM_IME_CHAR = 646u;

        public const uint WM_IME_COMPOSITION = 271u;

        public const uint WM_IME_COMPOSITIONFULL = 644u;

        public const uint WM_IME_CONTROL = 643u;

        public const uint WM_IME_ENDCOMPOSITION = 270u;

        public const uint WM_IME_KEYDOWN = 656u;

        /// <summary>
        /// Same value as WM_IME_COMPOSITION, 271.
        /// </summary>
        public const uint WM_IME_KEYLAST = 271u;

        public const uint WM_IME_KEYUP = 657u;

        public const uint WM_IME_NOTIFY = 642u;

        public const uint WM_IME_REQUEST = 648u;

        public const uint WM_IME_SELECT = 645u;

        public const uint WM_IME_SETCONTEXT = 641u;

        public const uint WM_IME_STARTCOMPOSITION = 269u;

        public const uint WM_INITDIALOG = 272u;

        public const uint WM_INITMENU = 278u;

        public const uint WM_INITMENUPOPUP = 279u;

        public const uint WM_INPUTLANGCHANGE = 81u;

        public const uint WM_INPUTLANGCHANGEREQUEST = 80u;

        public const uint WM_KEYDOWN = 256u;

        /// <summary>
        /// WM_KEYFIRST equals WM_KEYDOWN. Passing WM_KEYFIRST and WM_KEYLAST as the GetMessage
        /// filter retrieves only the nine identifiers 256 through 264.
        /// </summary>
        public const uint WM_KEYFIRST = 256u;

        public const uint WM_KEYLAST = 264u;

        public const uint WM_KEYUP = 257u;

        public const uint WM_KILLFOCUS = 8u;

        public const uint WM_LBUTTONDBLCLK = 515u;

        public const uint WM_LBUTTONDOWN = 513u;

        public const uint WM_LBUTTONUP = 514u;

        public const uint WM_MBUTTONDBLCLK = 521u;

        public const uint WM_MBUTTONDOWN = 519u;

        public const uint WM_MBUTTONUP = 520u;

        public const uint WM_MDIACTIVATE = 546u;

        public const uint WM_MDICASCADE = 551u;

        public const uint WM_MDICREATE = 544u;

        public const uint WM_MDIDESTROY = 545u;

        public const uint WM_MDIGETACTIVE = 553u;

        public const uint WM_MDIICONARRANGE = 552u;

        public const uint WM_MDIMAXIMIZE = 549u;

        public const uint WM_MDINEXT = 548u;

        public const uint WM_MDIREFRESHMENU = 564u;

        public const uint WM_MDIRESTORE = 547u;

        public const uint WM_MDISETMENU = 560u;

        public const uint WM_MDITILE = 550u;

        public const uint WM_MEASUREITEM = 44u;

        public const uint WM_MENUCHAR = 288u;

        public const uint WM_MENUCOMMAND = 294u;

        public const uint WM_MENUDRAG = 291u;

        public const uint WM_MENUGETOBJECT = 292u;

        public const uint WM_MENURBUTTONUP = 290u;

        public const uint WM_MENUSELECT = 287u;

        public const uint WM_MOUSEACTIVATE = 33u;

        /// <summary>
        /// WM_MOUSEFIRST equals WM_MOUSEMOVE (512) and WM_MOUSELAST equals WM_XBUTTONDBLCLK (525).
        /// WM_MOUSEHWHEEL is 526, so a filter from WM_MOUSEFIRST to WM_MOUSELAST leaves
        /// horizontal-wheel messages out.
        /// </summary>
        public const uint WM_MOUSEFIRST = 512u;

        public const uint WM_MOUSEHOVER = 673u;

        public const uint WM_MOUSELAST = 525u;

        public const uint WM_MOUSELEAVE = 675u;

        public const uint WM_MOUSEMOVE = 512u;

        public const uint WM_MOUSEWHEEL = 522u;

        public const uint WM_MOUSEHWHEEL = 526u;

        public const uint WM_MOVE = 3u;

        public const uint WM_MOVING = 534u;

        public const uint WM_NCACTIVATE = 134u;

        public const uint WM_NCCALCSIZE = 131u;

        public const uint WM_NCCREATE = 129u;

        public const uint WM_NCDESTROY = 130u;

        public const uint WM_NCHITTEST = 132u;

        public const uint WM_NCLBUTTONDBLCLK = 163u;

        public const uint WM_NCLBUTTONDOWN = 161u;

        public const uint WM_NCLBUTTONUP = 162u;

        public const uint WM_NCMBUTTONDBLCLK = 169u;

        public const uint WM_NCMBUTTONDOWN = 167u;

        public const uint WM_NCMBUTTONUP = 168u;

        public const uint WM_NCMOUSEMOVE = 160u;

        public const uint WM_NCPAINT = 133u;

        public const uint WM_NCRBUTTONDBLCLK = 166u;

        public const uint WM_NCRBUTTONDOWN = 164u;

        public const uint WM_NCRBUTTONUP = 165u;

        public const uint WM_NEXTDLGCTL = 40u;

        public const uint WM_NEXTMENU = 531u;

        public const uint WM_NOTIFY = 78u;

        public const uint WM_NOTIFYFORMAT = 85u;

        /// <summary>
        /// A GetMessage filter of WM_NULL to WM_NULL means no filtering, not a request for WM_NULL
        /// alone.
        /// </summary>
        public const uint WM_NULL = 0u;

        public const uint WM_PAINT = 15u;

        public const uint WM_PAINTCLIPBOARD = 777u;

        public const uint WM_PAINTICON = 38u;

        public const uint WM_PALETTECHANGED = 785u;

        public const uint WM_PALETTEISCHANGING = 784u;

        public const uint WM_PARENTNOTIFY = 528u;

        public const uint WM_PASTE = 770u;

        public const uint WM_PENWINFIRST = 896u;

        public const uint WM_PENWINLAST = 911u;

        public const uint WM_POWER = 72u;

        public const uint WM_POWERBROADCAST = 536u;

        public const uint WM_PRINT = 791u;

        public const uint WM_PRINTCLIENT = 792u;

        public const uint WM_QUERYDRAGICON = 55u;

        public const uint WM_QUERYENDSESSION = 17u;

        public const uint WM_QUERYNEWPALETTE = 783u;

        public const uint WM_QUERYOPEN = 19u;

        public const uint WM_QUEUESYNC = 35u;

        /// <summary>
        /// Retrieving this message makes GetMessage return 0, the usual signal to leave the loop.
        /// </summary>
        public const uint WM_QUIT = 18u;

        public const uint WM_RBUTTONDBLCLK = 518u;

        public const uint WM_RBUTTONDOWN = 516u;

        public const uint WM_RBUTTONUP = 517u;

        public const uint WM_RENDERALLFORMATS = 774u;

        public const uint WM_RENDERFORMAT = 773u;

        public const uint WM_SETCURSOR = 32u;

        public const uint WM_SETFOCUS = 7u;

        public const uint WM_SETFONT = 48u;

        public const uint WM_SETHOTKEY = 50u;

        public const uint WM_SETICON = 128u;

        public const uint WM_SETREDRAW = 11u;

        public const uint WM_SETTEXT = 12u;

        /// <summary>
        /// Same value as WM_WININICHANGE, 26.
        /// </summary>
        public const uint WM_SETTINGCHANGE = 26u;

        public const uint WM_SHOWWINDOW = 24u;

        public const uint WM_SIZE = 5u;

        public const uint WM_SIZECLIPBOARD = 779u;

        public const uint WM_SIZING = 532u;

        public const uint WM_SPOOLERSTATUS = 42u;

        public const uint WM_STYLECHANGED = 125u;

        public const uint WM_STYLECHANGING = 124u;

        public const uint WM_SYNCPAINT = 136u;

        public const uint WM_SYSCHAR = 262u;

        public const uint WM_SYSCOLORCHANGE = 21u;

        public const uint WM_SYSCOMMAND = 274u;

        public const uint WM_SYSDEADCHAR = 263u;

        public const uint WM_SYSKEYDOWN = 260u;

        public const uint WM_SYSKEYUP = 261u;

        public const uint WM_TCARD = 82u;

        public const uint WM_TIMECHANGE = 30u;

        public const uint WM_TIMER = 275u;

        public const uint WM_UNDO = 772u;

        public const uint WM_UNINITMENUPOPUP = 293u;

        /// <summary>
        /// Start of the range for messages private to a window class, 0x400 up to 0x7FFF. Unlike
        /// the WM_APP range, these can clash between classes.
        /// </summary>
        public const uint WM_USER = 1024u;

        public const uint WM_USERCHANGED = 84u;

        public const uint WM_VKEYTOITEM = 46u;

        public const uint WM_VSCROLL = 277u;

        public const uint WM_VSCROLLCLIPBOARD = 778u;

        public const uint WM_WINDOWPOSCHANGED = 71u;

        public const uint WM_WINDOWPOSCHANGING = 70u;

        public const uint WM_WININICHANGE = 26u;

        /// <summary>
        /// Extended mouse buttons use 523 for down, 524 for up and 525 for double-click, all inside
        /// the mouse range.
        /// </summary>
        public const uint WM_XBUTTONDBLCLK = 525u;

        public const uint WM_XBUTTONDOWN = 523u;

        public const uint WM_XBUTTONUP = 524u;
    }
}
