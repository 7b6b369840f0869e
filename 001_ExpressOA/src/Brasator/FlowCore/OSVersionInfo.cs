/*
 * Exposes the OS name, version string and major and minor numbers as static read-only properties;
 * as shown, the strings read null and the numbers read 0.
 */
namespace Brasator.FlowCore
{
    public static class OSVersionInfo
    {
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
