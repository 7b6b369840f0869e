/*
 * Builds the storage overview page: whether files live in cloud storage or on a local disk, how
 * much space is used and free, and which host and directories the application uses. The mode comes
 * from the AppSettings:isCloudStorage setting. In cloud mode the used figure comes from the
 * AttachSize row of the Setting table and the quota from configuration, both in megabytes. In disk
 * mode one drive is picked, the root on Unix or otherwise the first existing letter from C to I,
 * and its sizes are read through DriveInfo. The directory fields are filled in both modes.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using ExpressOA.Code;

namespace ExpressOA.Pages.system.storage
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        // 系统存储模式和空间使用情况
        public bool isCloud = false;
        public bool isDisk = false;

        public string strCloudUsedSpace = "";
        public string strCloudFreeSpace = "";
        public string strDriveLetter = "";
        public string strDiskSize = "";
        public string strDiskUsedSpace = "";
        public string strDiskFreeSpace = "";
        // 目录
        public string strAppRoot = "";
        public string strRunRootPath = "";
        public string strStoragePath = "";
        public string strAppDataTemp = "";

        public string strError = "";

        public void OnGet()
        {
            string DriveLetter;

            // Compared with the exact string "true"; any other value, including a missing setting,
            // selects disk mode.
            string isCloudStorage = Context.Configuration["AppSettings:isCloudStorage"];
            if (isCloudStorage == "true")
            {
                isCloud = true;

                // 查询目前云盘已使用空间
                int cloudUsedSpace = Context.DBData.Lookup("SettingValue", "Setting", "SettingName='AttachSize'").ToInt32();
                // The stored value is in megabytes; casting to long before multiplying keeps, for
                // example, 4096 MB (4,294,967,296 bytes) from overflowing int.
                strCloudUsedSpace = FormatG((long)cloudUsedSpace * 1024 * 1024);

                strCloudFreeSpace = Context.Configuration["AppSettings:strAliOssSpace"];
                // int.Parse throws if the strAliOssSpace setting is missing or is not an integer.
                strCloudFreeSpace = FormatG((long)int.Parse(strCloudFreeSpace) * 1024 * 1024);
            }
            else
            {
                isDisk = true;
                string drives;
                if (Context.RunningOnUnix)
                {
                    drives = "/";
                }
                else
                {
                    var letters = new char[] { 'C', 'D', 'E', 'F', 'G', 'H', 'I' };
                    // The "FIXED|" prefix makes the first real drive land at index 1 after the
                    // split. With C: and D: present the string becomes "FIXED|C:|D:|", is trimmed
                    // to "FIXED|C:|D:", and symbols[1] is "C:".
                    drives = "FIXED|";
                    foreach (char letter in letters)
                        if (Directory.Exists(letter + ":")) drives += (letter + ":") + "|";
                    drives = drives[..^1]; // removing last "|" or "/"
                }
                var symbols = drives.Split('|');    
                // On Unix drives is "/", the split has one element and DriveLetter is "/". On
                // Windows with no letter found it is "FIXED", which matches no DriveInfo name, so
                // the size fields stay empty.
                DriveLetter = symbols.Length < 2 ? drives : symbols[1];

                if (DriveLetter.EndsWith(@"\"))
                    DriveLetter = DriveLetter.Substring(0, DriveLetter.Length - 1);
                strDriveLetter = DriveLetter;

                foreach (var drive in DriveInfo.GetDrives())
                {
                    // Windows names such as "C:\" are trimmed to "C:" to match DriveLetter; a
                    // one-character name such as the Unix root "/" is kept as it is.
                    string driveName = drive.Name.Length > 1 ? drive.Name.TrimEnd('\\') : drive.Name;
                    if (driveName != DriveLetter)
                        continue;
                    // Shifting right by 30 divides by 2^30 and truncates, giving whole gibibytes.
                    // For example, 512,110,190,592 bytes >> 30 = 476, which the N format prints
                    // with decimals, such as "476.00GB".
                    strDiskSize = $"{drive.TotalSize >> 30:N}GB";
                    strDiskUsedSpace = $"{(drive.TotalSize - drive.AvailableFreeSpace) >> 30:N}GB";
                    strDiskFreeSpace = $"{drive.AvailableFreeSpace >> 30:N}GB";
                }
            }

            strAppRoot = Context.HttpContext.Request.Host.Host;
            // A backslash is appended to the content root path whatever the platform.
            strRunRootPath = Context.HttpContext.RequestServices.GetRequiredService<Microsoft.AspNetCore.Hosting.IWebHostEnvironment>().ContentRootPath + "\\";
            strStoragePath = Context.StoragePath;
            strAppDataTemp = Context.TempPath;
        }

        /// <summary>
        /// Chooses the largest unit the byte count reaches and uses integer division. For example,
        /// 1,610,612,736 bytes is at least 1073741824, so it becomes 1,610,612,736 / 1073741824 = 1
        /// and shows "1GB".
        /// </summary>
        private string FormatG(long size)
        {
            if (size == 0)
                return "0G";
            else if (size == 1)
                return "1B";
            else if (size < 1024)
                return size + "bit";
            else if (size < 1048576)
                return (size / 1024) + "KB";
            else if (size < 1073741824)
                return (size / 1048576) + "MB";
            else
                return (size / 1073741824) + "GB";
        }

        /// <summary>
        /// Adds the length of every file in d and, by recursion, in every subdirectory below it,
        /// returning the total in bytes.
        /// </summary>
        private long dirSize(DirectoryInfo d)
        {
            long Size = 0;
            // Add file sizes.
            FileInfo[] fis = d.GetFiles();
            foreach (FileInfo fi in fis)
            {
                Size += fi.Length;
            }
            // Add subdirectory Sizes.
            DirectoryInfo[] dis = d.GetDirectories();
            foreach (DirectoryInfo di in dis)
            {
                Size += dirSize(di);
            }
            return (Size);
        }
    }
}
