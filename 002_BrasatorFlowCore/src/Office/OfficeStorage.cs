using System.Reflection.Emit;
using System.Text.Json;
namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// Static helpers for attachment and temporary upload storage paths.
    /// </summary>
    public class OfficeStorage
    {
        public static string OfficeFilesPath
        {
            get
            {
                return null;
            }
        }
        public static string GetUniqueFileName(string fullPath)
        {
            return null;
        }
        public static string Display(string userId, string attachmentId, string currentCulture, bool isMobile = false)
        {
            return null;
        }
        public static string DisplayWithImagePreview(string userId, string attachmentId, string currentCulture)
        {
            return null;
        }
        public static string GetSavedPath(string attachmentId)
        {
            return null;
        }
        /// <summary>
        /// Returns the path and hands back the new attachment id through out, so both come from one
        /// call.
        /// </summary>
        public static string GenerateUniquePath(out string attachmentId)
        {
            attachmentId=default(string);
            return null;
        }
        public static string GenerateUniqueTempPath()
        {
            return null;
        }
        /// <summary>
        /// The overload taking attachmentId also hands that id back by ref next to the temp id.
        /// </summary>
        public static void GenerateUniqueTempId(string userId, ref string tempId)
        {
        }
        public static void GenerateUniqueTempId(string userId, ref string tempId, ref string attachmentId)
        {
        }
        /// <summary>
        /// Checks only the temp id itself; no user id is passed here.
        /// </summary>
        public static bool ValidateTempId(string tempId)
        {
            return true;
        }
        public static void S3CompatibleUploadConfirmDone(string attachmentId, string attachType)
        {
        }
        public static string GetTempPath(string tempId)
        {
            return null;
        }
        public static void MoveFolder(string sourcePath, string destPath)
        {
        }
        public static void CopyFolder(string sourcePath, string destPath)
        {
        }
        /// <summary>
        /// Removes one file under an attachment, while ClearupByAttachmendId works on the whole
        /// attachment id.
        /// </summary>
        public static void ClearupSingleAttach(string attachmentId, string fileName)
        {
        }
        public static void ClearupByAttachmendId(string attachmentId)
        {
        }
        public static string FormatSize(long size)
        {
            return null;
        }
        /// <summary>
        /// Areas that store files; Temp is listed last next to the content kinds.
        /// </summary>
        public enum FileType
        {
            Email,
            Calendar,
            WorkReport,
            Announcement,
            News,
            Plan,
            Team,
            Meeting,
            RichtextImage,
            Temp
        }
    }
}
