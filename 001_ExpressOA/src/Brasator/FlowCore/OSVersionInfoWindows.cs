/*
 * Declares the Win32 GetVersionEx import and its OSVERSIONINFOEX structure next to static OS name
 * and version getters. The getters as shown return null or 0.
 */
using System.Runtime.InteropServices;

namespace Brasator.FlowCore
{
    public static class OSVersionInfoWindows
    {
        #region Win API
        /// <summary>
        /// Field order and types follow the native structure, since a C# struct is laid out
        /// sequentially by default. GetVersionEx expects dwOSVersionInfoSize to hold the marshaled
        /// size (Marshal.SizeOf) before the call.
        /// </summary>
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            /// <summary>
            /// Marshaled as an inline 128-character buffer, with the character width set by the
            /// DllImport's default CharSet.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        [DllImport("kernel32.dll", EntryPoint = "GetVersionEx")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);
        #endregion

        public static string OSName
        {
            get
            {
                return null;
            }
        }

        public static string VersionString
        {
            get
            {
                return null;
            }
        }

        public static int MajorVersion
        {
            get
            {
                return 0;
            }
        }

        public static int MinorVersion
        {
            get
            {
                return 0;
            }
        }
    }
}
