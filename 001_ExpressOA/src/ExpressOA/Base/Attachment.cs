using System.Net;
using System.Text;
using Brasator.FlowCore.Office;

namespace ExpressOA.Base
{
    /// <summary>
    /// 附件显示（表 org_attachment，经 OfficeFilesDao）：每个文件一个下载链接 /office/attach/download?guid=，当前用户随之可打开
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// 附件编码下的文件（列 file_guid, name）；没有时为空表
        /// </summary>
        private static DataRow[] Files(string attachmentId)
        {
            if (string.IsNullOrWhiteSpace(attachmentId))
            {
                return Array.Empty<DataRow>();
            }
            DataTable dtbFiles = OfficeFilesDao.SelectByAttachmentId(attachmentId);
            // 显示过的附件，当前用户即可打开
            OfficeFileAccessId.Add(ExpressOA.Code.Context.HttpContext?.User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value, attachmentId);
            return dtbFiles == null ? Array.Empty<DataRow>() : dtbFiles.Select();
        }

        private static string Link(DataRow drFile, string strCss)
        {
            return "<a" + (string.IsNullOrEmpty(strCss) ? "" : " class=\"" + WebUtility.HtmlEncode(strCss) + "\"") +
                " href=\"/office/attach/download?guid=" + WebUtility.UrlEncode(Convert.ToString(drFile["file_guid"])) + "\">" +
                WebUtility.HtmlEncode(Convert.ToString(drFile["name"])) + "</a>";
        }

        /// <summary>
        /// 只显示文件名（每个一链接，以空格分隔）
        /// </summary>
        public static string DisplayNameOnly(string attachmentId)
        {
            return string.Join(" ", Files(attachmentId).Select(drFile => Link(drFile, "")));
        }

        /// <summary>
        /// 附件图标加文件名；strCss 为链接的样式类
        /// </summary>
        public static string DisplayIconNameOnly(string attachmentId, string strCss)
        {
            StringBuilder sbFiles = new StringBuilder();
            foreach (DataRow drFile in Files(attachmentId))
            {
                sbFiles.Append("<span class=\"bx bx-paperclip\"></span>").Append(Link(drFile, strCss)).Append(' ');
            }
            return sbFiles.ToString().TrimEnd();
        }
    }
}
