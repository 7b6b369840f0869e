/*
 * Checks an uploaded file's name against the deny list of extensions.
 */
using Brasator.FlowCore;

namespace ZalvaDex.OA
{
    /// <summary>
    /// 上传文件的检查
    /// </summary>
    public static class UploadHelper
    {
        /// <summary>
        /// 文件名有效：不空，且扩展名不在禁止上传的类型（FileNameFilter.FileDenyExt）中
        /// </summary>
        public static bool IsValidUploadedFilename(IFormFile file)
        {
            string fileName = Path.GetFileName(file?.FileName ?? "");
            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            // Wrapping both sides in "|" matches whole entries only. The extension keeps its dot
            // and is lower-cased, so list entries must be lower-case to match. A non-blank name
            // without an extension is accepted.
            return fileName.Trim().Length > 0 && (ext == "" || !("|" + FileNameFilter.FileDenyExt + "|").Contains("|" + ext + "|"));
        }
    }
}
