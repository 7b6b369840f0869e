/*
 * Builds HTML for list pages. The pager's links carry an extra type parameter. The attachment list
 * first resolves its input to an attachment group id, then renders one escaped download link with
 * a formatted size per row.
 */
using System.Text;
using Brasator.FlowCore;
using Brasator.FlowCore.Office;

namespace ExpressOA.Common
{
    /// <summary>
    /// 页面 HTML 片段
    /// </summary>
    public class MyHtml
    {
        /// <summary>
        /// 分页条：链接为 ?type=类型&amp;pager=页码
        /// </summary>
        public string GetHtmlPager(int page, long total, int pageSize, string type)
        {
            if (pageSize < 1 || total < 1)
                return "";
            // Ceiling division: total 45 and pageSize 20 give 3 pages, so page 0 is shown as 1 and
            // page 9 as 3.
            long pages = (total + pageSize - 1) / pageSize;
            AppPager pager = new(total, Math.Min(Math.Max(page, 1), pages), pageSize);
            // Every "?pager=" in the generated bar gains the URL-encoded type before it.
            return pager.GetPagerBar("").Replace("?pager=", "?type=" + HttpUtility.UrlEncode(type ?? "") + "&amp;pager=");
        }

        /// <summary>
        /// 附件列表：mode 为 id（附件编号）、dir（邮件编号，取路径末尾的数字）或 base64url（Base64Url 编码的附件编号）；
        /// root 为下载地址的根，folder 为附件所在的子目录（邮件附件为 file）
        /// </summary>
        public string DisplayFile(string attachmentId, string mode, string root, string folder)
        {
            return DisplayFile(attachmentId, mode, root, folder, "", "");
        }

        /// <summary>
        /// 附件列表（同上），css 为列表的样式类
        /// </summary>
        public string DisplayFile(string attachmentId, string mode, string root, string folder, string title, string css)
        {
            string groupId = attachmentId ?? "";
            if (mode == "dir")
            {
                // Takes the trailing run of digits, so "inbox/123" gives "123"; if none parse, the
                // mail is not loaded before its Attachment is read.
                string digits = new string(groupId.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
                EmailData emailData = new();
                if (long.TryParse(digits, out long emailId))
                    emailData.Get(emailId);
                groupId = emailData.Attachment;
            }
            else if (mode == "base64url")
            {
                try
                {
                    string base64 = groupId.Replace('-', '+').Replace('_', '/');
                    // Restores standard Base64 and pads to a multiple of four, so 6 characters get
                    // two "="; invalid input leaves groupId as given.
                    groupId = Encoding.UTF8.GetString(Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=')));
                }
                catch (FormatException)
                {
                }
            }
            DataTable dtb = new EmailService().GetAttachments(groupId);
            // No attachments renders nothing, not an empty list.
            if (dtb.Rows.Count == 0)
                return "";
            StringBuilder html = new();
            html.Append("<ul class=\"" + HttpUtility.HtmlAttributeEncode(css ?? "") + "\">");
            if (!string.IsNullOrEmpty(title))
                html.Append("<li>" + HttpUtility.HtmlEncode(title) + "</li>");
            foreach (DataRow row in dtb.Rows)
            {
                string name = row["name"].ToString();
                // A null root makes links start at "/attachment/"; the name is escaped for the URL
                // and HTML-encoded for the link text.
                html.Append("<li><a href=\"" + (root ?? "/").TrimEnd('/') + "/attachment/" + row["id"] + "/" + Uri.EscapeDataString(name) + "\">"
                    + HttpUtility.HtmlEncode(name) + "</a> <span>" + new MyUpload().FormatSize(Convert.ToInt64(row["content_length"])) + "</span></li>");
            }
            html.Append("</ul>");
            return html.ToString();
        }
    }
}
