/*
 * Searches the same channel posts as the paged list, adding optional title and date-range filters
 * from a posted form, and returns every match in one table without paging. The three bound
 * properties trim their input and turn null into "" in their setters, so OnPost can test Length
 * without null checks. OnPost fills dtbCmsPost, TotalItems and strMessage, then sets isPost so the
 * view can tell a search result from the empty form shown on GET. GetNew and DisplayAttachment
 * render the per-row markers and attachment icons.
 */
using ExpressOA.Business;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace ExpressOA.Pages.office.cms.regulation
{
    /// <summary>
    /// Applied at class level, so the POST handler rejects requests that lack a valid anti-forgery
    /// token.
    /// </summary>
    [ValidateAntiForgeryToken]
    [Authorize]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;
        private string strPostTi="";
        private string strBeginTim="";
        private string strEndTim="";
        /// <summary>
        /// Stays false on GET and becomes true only at the very end of OnPost.
        /// </summary>
        public bool isPost = false;
        /// <summary>
        /// Like the other two bound fields, the setter trims the value and stores null or empty
        /// input as "".
        /// </summary>
        [BindProperty]
        public string strPostTitle
        {
            get { return strPostTi; }
            set { strPostTi = (string.IsNullOrEmpty(value) ? "" : value.Trim()); }
        }
        [BindProperty]
        public string strBeginTime
        {
            get { return strBeginTim; }
            set { strBeginTim = (string.IsNullOrEmpty(value) ? "" : value.Trim()); }
        }
        [BindProperty]
        public string strEndTime
        {
            get { return strEndTim; }
            set { strEndTim = (string.IsNullOrEmpty(value) ? "" : value.Trim()); }
        }
        public long TotalItems = 0; //总记录数
        public DataTable dtbCmsPost; //文章清单
        public string strMessage = ""; //提示信息

        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
        }

        public void OnPost()
        {

            string strSql = "select post_id,post_title,to_be_read_id,is_read_id from cms_post where channel_code like 'XKJIGOUZWGK-GONGKAIZHINAN-ZHINANLANMU-GUIZHANGZHIDU%' ";
            // Same visibility rule as the paged list: channel prefix, finished workflow, content
            // flag, plus a match in readers or to_be_read_id built from the user's claims.
            strSql = strSql + "and process_flag='end' and highlight like '%iscontent%' and (readers like '%,1,%' or readers like '%#department#," + SqlEscape(HttpContext.User.FindFirst("DeptCode")?.Value) + ",%' or readers like '%#department-level#," + SqlEscape(HttpContext.User.FindFirst("DeptLevelCode")?.Value) + "%' or readers like '%#job-level#," + SqlEscape(HttpContext.User.FindFirst("JobCode")?.Value) + "%' or readers like '%#membership-area#," + SqlEscape(HttpContext.User.FindFirst("MemberCode")?.Value) + "%' or readers like '%#public-area#," + SqlEscape(HttpContext.User.FindFirst("MemberArea")?.Value) + "%' or readers like '%#user#," + SqlEscape(HttpContext.User.FindFirst("UserID")?.Value) + ",%' or to_be_read_id like '%,0,%' or to_be_read_id like '%,u" + SqlEscape(HttpContext.User.FindFirst("UserID")?.Value) + ",%') ";
            // A filter is added only when the trimmed value has at least two characters, so a
            // one-character title such as "a" is ignored.
            if (strPostTitle.Length > 1)
            {
                strSql = strSql + " and post_title like '%" + SqlEscape(strPostTitle) + "%' ";
            }
            if (strBeginTime.Length > 1)
            {
                // The dates are compared against post_org_date as quoted literals, exactly as
                // typed after escaping.
                strSql = strSql + " and post_org_date>='" + SqlEscape(strBeginTime) + "' ";
            }
            if (strEndTime.Length > 1)
            {
                strSql = strSql + " and post_org_date<='" + SqlEscape(strEndTime) + "' ";
            }
            // No limit is applied, so all matching rows are loaded at once.
            strSql = strSql + "order by post_org_date desc";

            doCmsPost _doCmsPost = new doCmsPost();
            dtbCmsPost = _doCmsPost.getDataTable(strSql);
            // TotalItems is the number of rows returned here, not the result of a separate count
            // query.
            TotalItems = dtbCmsPost.Rows.Count;
            // A search with no matches also shows the no-permission message.
            if (dtbCmsPost.Rows.Count < 1)
            {
                strMessage = _stringLocalizer["对不起，你没有浏览权限。"];
            }
            isPost = true;

        }
        /// <summary>
        /// Returns the new-item icon when any comma-separated entry is "0" or equals the user's
        /// UserID; otherwise returns "".
        /// </summary>
        public string GetNew(string readers)
        {
            string[] arrReaders = readers.Split(',');
            for (int i = 0; i < arrReaders.Length; i++)
            {
                if (arrReaders[i] == "0" || arrReaders[i] == HttpContext.User.FindFirst("UserID")?.Value)
                {
                    return ("<img src=\"/images/icons_new.png\" border=\"0\"/>");
                }
            }
            return ("");
        }
        public string DisplayAttachment(string attachmentId)
        {
            return (DisplayAttachment(attachmentId, ""));
        }
        /// <summary>
        /// Same lookup and secrecy rules as the list page; here the file name and the extension are
        /// HTML-encoded separately on either side of the dot.
        /// </summary>
        public string DisplayAttachment(string attachmentId, string strCss)
        {
            string[] arrAttachmentId = attachmentId.Split(",");
            string strCssStyle = "style=\"float:left;margin-right:5px;\"";
            if (strCss == "detail")
            {
                strCssStyle = "style=\"float:left;height:16px;width:16px;margin-right:5px;\"";
            }
            string strAttachmentLabel = "";
            for (var j = 0; j < arrAttachmentId.Length; j++)
            {
                if (int.TryParse(arrAttachmentId[j], out int intAttachmentId))
                {
                    if (intAttachmentId > 0)
                    {
                        // The id text is appended only after TryParse has accepted it and its
                        // value is positive.
                        string strSql = "select * from attachment where attachment_id=" + arrAttachmentId[j];
                        doAttachment _doAttachment = new doAttachment();
                        DataTable dtbAttachment = _doAttachment.getDataTable(strSql);
                        if (dtbAttachment.Rows.Count > 0)
                        {
                            DataRow dr = dtbAttachment.Rows[0];
                            // Attachments rated "高" are shown only as a placeholder with a notice,
                            // without a link.
                            if (basepublicClass.AttachmentSecretType(dr["attach_secret"].ToString()) != "高")
                            {
                                string strFileName = dr["file_name"].ToString();
                                string strExt = dr["file_ext"].ToString();
                                string strSuffix = "";
                                if (strCss == "detail")
                                {
                                    strFileName = dr["file_name"] + "." + dr["file_ext"];
                                    strSuffix = "&astype=pc";
                                }
                                strAttachmentLabel = strAttachmentLabel + "<a href=\"/attachment/" + dr["attachment_id"] + "/" + System.Net.WebUtility.HtmlEncode(strFileName) + "." + System.Net.WebUtility.HtmlEncode(strExt) + "?id=" + dr["attachment_id"] + strSuffix + "&savetime=oneday\" title=\"下载:" + System.Net.WebUtility.HtmlEncode(dr["file_name"] + "." + dr["file_ext"]) + "\" target=\"_blank\"><img align=\"absmiddle\" " + strCssStyle + " src=\"" + basepublicClass.getFileIconPath(strExt) + "\" border=\"0\"/></a>";
                            }
                            else
                            {
                                string strFileName = dr["file_name"].ToString();
                                string strExt = dr["file_ext"].ToString();
                                strAttachmentLabel = strAttachmentLabel + "<img align=\"absmiddle\" src=\"/images/empty.png\" " + strCssStyle + " title=\"" + System.Net.WebUtility.HtmlEncode(strFileName + "." + strExt) + " 为非普通密级文档,不提供在线预览及下载。\" border=\"0\"/>";
                            }
                        }
                    }
                }
            }
            return (strAttachmentLabel);
        }
        /// <summary>
        /// Null becomes ""; backslashes and single quotes are doubled before the value is placed in
        /// a quoted literal.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? "" : value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
