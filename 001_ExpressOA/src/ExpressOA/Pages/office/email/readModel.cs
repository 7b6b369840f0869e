/*
 * Shows one email to its sender or to one of its listed recipients. OnGet loads the row by the
 * bound id and clears it when the user is neither the sender nor listed in to_id. It then fills
 * the header strings and builds the attachment list items. When the table ends up empty, the
 * header fields stay null and strAttachment is "". formatUserNameWithDeptName formats the sender
 * and recipient names with their department path in reverse order.
 */
using ExpressOA.Business;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using System.Text;
using System.Web;

namespace ExpressOA.Pages.office.email
{
    [Authorize]
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;
        /// <summary>
        /// ybz is set from intEmailId at the start of OnGet and is the id used in the query.
        /// </summary>
        private long ybz;//邮件内部编码
        public string strBeforeNext;
        public string strReadFlag;
        public string strTitle;
        public string strSubject;
        public string strToName;
        public string strFromName;
        public string strSendTime;
        public string strEmailContent;
        public string strAttachment;
        public bool isAllowForward;

        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Bound from "id" on GET; 0 when absent.
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intEmailId { get; set; }//邮件编码

        public void OnGet()
        {
            ybz = intEmailId;
            doEmail _doEmail = new doEmail();
            // intEmailId is a long, so only its digits are appended to the query.
            string strSql = "select * from email where email_id=" + ybz;
            DataTable dtbEmail = _doEmail.getDataTable(strSql);
            // The row is kept only when sender_id equals UserID or when UserID is one element of
            // the comma-split to_id; otherwise the rows are cleared and the page renders as if the
            // email did not exist.
            if (dtbEmail.Rows.Count > 0 && dtbEmail.Rows[0]["sender_id"].ToString() != HttpContext.User.FindFirst("UserID")?.Value && !dtbEmail.Rows[0]["to_id"].ToString().Split(',').Contains(HttpContext.User.FindFirst("UserID")?.Value))
                dtbEmail.Rows.Clear();//只有发件人与收件人能阅读
            if (dtbEmail.Rows.Count > 0)
            {
                DataRow dr = dtbEmail.Rows[0];
                strTitle = dr["title"].ToString();
                strSubject = dr["subject"].ToString();
                strSendTime = dr["send_time"].ToString();
                // The body is HTML-encoded before being stored for the view.
                strEmailContent = System.Web.HttpUtility.HtmlEncode(dr["content"].ToString());
                strFromName = formatUserNameWithDeptName(dr["sender_realname"].ToString(), dr["sender_deptname"].ToString());
                // to_id, to_name and to_deptname are parallel comma-separated lists. strToName
                // comes from the index where to_id matches the user, so a sender who is not also a
                // recipient leaves strToName null.
                string[] emailToId = dr["to_id"].ToString().Trim().Split(",");
                string[] emailToName = dr["to_name"].ToString().Trim().Split(",");
                string[] emailToDeptName = dr["to_deptname"].ToString().Trim().Split(",");
                for (int i = 0; i < emailToId.Length; i++)
                {
                    if (emailToId[i] == HttpContext.User.FindFirst("UserID")?.Value)
                    {
                        strToName = formatUserNameWithDeptName(emailToName[i], emailToDeptName[i]);
                        break;
                    }
                }
            }
            strAttachment = "";
            // strAttachment is set to "" before this early return, so the view always sees a
            // non-null list.
            if (dtbEmail.Rows.Count < 1)
            {
                return;
            }
            if (dtbEmail.Rows[0]["attachment_id"].ToString().Length > 0)
            {
                int intFileCounter = 0;
                string[] strAttachmentId = dtbEmail.Rows[0]["attachment_id"].ToString().Split(',');
                for (int i = 0; i < strAttachmentId.Length; i++)
                {
                    int intAttachmentId;
                    // Ids that are not integers, or are zero or negative, are skipped.
                    if (int.TryParse(strAttachmentId[i], out intAttachmentId))
                    {
                        if (intAttachmentId > 0)
                        {
                            intFileCounter++;
                            strSql = "select * from attachment where attachment_id=" + strAttachmentId[i];
                            DataTable dtbAttachment = _doEmail.getDataTable(strSql);
                            if (dtbAttachment.Rows.Count > 0)
                            {
                                DataRow dr = dtbAttachment.Rows[0];
                                // Only attachments whose secret level does not map to "高" get
                                // preview and download links.
                                if (basepublicClass.AttachmentSecretType(dr["attach_secret"].ToString()) != "高")
                                {
                                    string strFileName = dr["file_name"].ToString();
                                    string strExt = dr["file_ext"].ToString();
                                    // Preview uses savetime=fiveminute and download uses
                                    // savetime=oneday, both with clone=yes. The file name is
                                    // URL-escaped in the path and HTML-encoded in the visible
                                    // text.
                                    strAttachment += "<li style=\"height:30px;border:1px dotted #ccccff;line-height:30px;\"><span style=\"float:right; width:280px;\"><a href=\"#\" class=\"hidIconForDetail\" onclick=\"window.open('/attachment/" + dr["attachment_id"] + "/" + System.Uri.EscapeDataString(strFileName + "." + strExt) + "?id=" + dr["attachment_id"] + "&clone=yes&savetime=fiveminute','_blank');return false;\">在线预览</a> | <a href=\"#\" class=\"hidIconForDetail\" onclick=\"window.open('/attachment/" + dr["attachment_id"] + "/" + System.Uri.EscapeDataString(strFileName + "." + strExt) + "?id=" + dr["attachment_id"] + "&clone=yes&savetime=oneday','_blank');return false;\">下载附件</a></span><img src=\"" + basepublicClass.getFileIconPath(strExt) + "\" style=\"float:left;width:16px;height:16px;margin:5px;\" border=\"0\"/>" + HttpUtility.HtmlEncode(strFileName + "." + strExt) + "</li>";
                                }
                                else
                                {
                                    string strFileName = dr["file_name"].ToString();
                                    string strExt = dr["file_ext"].ToString();
                                    strAttachment += "<li style=\"height:30px;border:1px dotted #ccccff;line-height:30px;\"><span style=\"float:right; width:280px;\">非普通密级文档不提供在线预览及下载。</span><img src=\"" + basepublicClass.getFileIconPath(strExt) + "\" style=\"float:left;width:16px;height:16px;margin:5px;\" border=\"0\"/>" + HttpUtility.HtmlEncode(strFileName + "." + strExt) + "</li>";
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Splits deptName on "/" and appends the parts in reverse order, each followed by "-". For
        /// user "U" and "A/B/C" this gives "U&lt;span
        /// style=\"display:block\"&gt;C-B-A-&lt;/span&gt;"; an empty deptName gives "-".
        /// </summary>
        public string formatUserNameWithDeptName(string userName, string deptName)
        {
            StringBuilder strHtmlBuilder = new StringBuilder();
            string[] deptArray = deptName.Split('/');
            for (var i = deptArray.Length; i >= 1; i--)
            {
                strHtmlBuilder.Append(deptArray[i - 1] + "-");
            }
            return (userName + "<span style=\"display:block\">" + strHtmlBuilder + "</span>");
        }
    }

}
