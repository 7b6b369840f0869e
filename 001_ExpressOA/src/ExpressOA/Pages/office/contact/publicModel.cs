/*
 * Supplies a contact picker with plain-text data from two GET handlers, and offers a date pattern
 * helper. OnGetSelectContact returns one string split into four sections by "|": the default
 * public group's name, all public groups, that group's contacts, and the recent recipients of the
 * user's own sent mail. Within a section, entries are separated by "`" and fields by ",".
 * OnGetSelectGroupTag returns the HTML-encoded public group names joined by a delimiter span. The
 * default group is the public group with the lowest group_id.
 */
using ExpressOA.Business;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using System.Text;

namespace ExpressOA.Pages.office.contact
{    
    [ValidateAntiForgeryToken]
    [Authorize]
    public class publicModel : PageModel
    {
        private readonly IStringLocalizer<publicModel> _stringLocalizer;

        public publicModel(IStringLocalizer<publicModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        public void OnGet()
        {
        }
        /// <summary>
        /// Upper-cases d and y in the current culture's short date pattern and leaves M as it is;
        /// for example "yyyy/M/d" becomes "YYYY/M/D".
        /// </summary>
        public string MomentShortDatePattern()
        {
            var cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
            string strShortDatePattern = cultureInfo.DateTimeFormat.ShortDatePattern;
            strShortDatePattern = strShortDatePattern.Replace("d", "D").Replace("M", "M").Replace("y", "Y");
            return strShortDatePattern;
        }

        /// <summary>
        /// 读取选择联系人html数据
        /// </summary>
        public ActionResult OnGetSelectContact()
        {
            StringBuilder strHtmlBuilder = new StringBuilder();

            // 默认公共联系人组
            doContactGroup _doContactGroup = new doContactGroup();
            // Ordering by group_id makes row 0 the default group, which is used both for the first
            // section and for the contact section.
            string strSql = "select group_id, group_name from contact_group where is_public=1 order by group_id ";
            DataTable dtbGroup = _doContactGroup.getDataTable(strSql);
            if (dtbGroup.Rows.Count > 0)
            {
                strHtmlBuilder.Append(dtbGroup.Rows[0]["group_name"].ToString());
            }
            else
            {
                // Placeholder name used when no public group exists; the contact section then
                // stays empty.
                strHtmlBuilder.Append("[无公共联系人组]");
            }
            // 联系人组名称
            strHtmlBuilder.Append("|");
            // Each group becomes "name,id"; two groups give "GroupA,1`GroupB,2".
            for (int i = 0; i < dtbGroup.Rows.Count; i++)
            {
                if (i > 0)
                {
                    strHtmlBuilder.Append("`");
                }
                strHtmlBuilder.Append(dtbGroup.Rows[i]["group_name"].ToString());
                strHtmlBuilder.Append(",");
                strHtmlBuilder.Append(dtbGroup.Rows[i]["group_id"].ToString());
            }
            // 联系人清单
            strHtmlBuilder.Append("|");
            if (dtbGroup.Rows.Count > 0)
            {
                // Only the default group's contacts are included, each written as
                // "name,id,department,job_title".
                strSql = "select contact_id, contact_name, department, job_title from contact where group_id=" + dtbGroup.Rows[0]["group_id"].ToString() + "";
                DataTable dtbContact = _doContactGroup.getDataTable(strSql);
                for (int i = 0; i < dtbContact.Rows.Count; i++)
                {
                    if (i > 0)
                    {
                        strHtmlBuilder.Append("`");
                    }
                    strHtmlBuilder.Append(dtbContact.Rows[i]["contact_name"].ToString());
                    strHtmlBuilder.Append(",");
                    strHtmlBuilder.Append(dtbContact.Rows[i]["contact_id"].ToString());
                    strHtmlBuilder.Append(",");
                    strHtmlBuilder.Append(dtbContact.Rows[i]["department"].ToString());
                    strHtmlBuilder.Append(",");
                    strHtmlBuilder.Append(dtbContact.Rows[i]["job_title"].ToString());
                }
            }
            //历史收件人
            doEmail _doEmail = new doEmail();
            // If the UserID claim is missing or not numeric, intUserId stays 0.
            long.TryParse(HttpContext.User.FindFirst("UserID")?.Value, out long intUserId);
            // Takes up to 15 of the newest root, non-reply "oa" emails that this user sent,
            // restricted to the "to" recipient flag.
            strSql = "select to_id,to_account,to_email,to_name from email where sender_id=" + intUserId + " and belong_system='oa' and reply_email_id=0 and email_id=root_id and to_flag='to' order by email_id desc limit 15 offset 0";
            DataTable dtbOftenUsed = _doEmail.getDataTable(strSql);
            strHtmlBuilder.Append("|");
            for (var i = 0; i < dtbOftenUsed.Rows.Count; i++)
            {
                // The four columns are parallel comma-separated lists and are read by the same
                // index j.
                string[] strToId = dtbOftenUsed.Rows[i]["to_id"].ToString().Split(',');
                string[] strToAccount = dtbOftenUsed.Rows[i]["to_account"].ToString().Split(',');
                string[] strToEmail = dtbOftenUsed.Rows[i]["to_email"].ToString().Split(',');
                string[] strToName = dtbOftenUsed.Rows[i]["to_name"].ToString().Split(',');
                for (var j = 0; j < strToId.Length; j++)
                {
                    // Every entry except the very first across all emails is preceded by "`".
                    if (i > 0 || j > 0)
                    {
                        strHtmlBuilder.Append("`");
                    }
                    // Each recipient is written as "N<A@E>,ID,N,A,E", built from its name,
                    // account, mail domain and id.
                    strHtmlBuilder.Append(strToName[j] + "<" + strToAccount[j] + "@" + strToEmail[j] + ">");
                    strHtmlBuilder.Append(",");
                    strHtmlBuilder.Append(strToId[j]);
                    strHtmlBuilder.Append(",");
                    strHtmlBuilder.Append(strToName[j]);
                    strHtmlBuilder.Append(",");
                    strHtmlBuilder.Append(strToAccount[j]);
                    strHtmlBuilder.Append(",");
                    strHtmlBuilder.Append(strToEmail[j]);
                }
            }
            // The whole four-section string is returned as the response body for the client to
            // split.
            return Content(strHtmlBuilder.ToString());
        }

        /// <summary>
        /// 读取公共联系人组标签html数据
        /// </summary>
        public ActionResult OnGetSelectGroupTag()
        {
            // Returns an empty body when there is no public group.
            StringBuilder strHtmlBuilder = new StringBuilder();
            string strSql = "select group_id,group_name from contact_group where is_public=1 order by group_id ";
            doContactGroup _doContactGroup = new doContactGroup();
            DataTable dtbGroup = _doContactGroup.getDataTable(strSql);
            for (int i = 0; i < dtbGroup.Rows.Count; i++)
            {
                if (i > 0)
                {
                    strHtmlBuilder.Append("<span class=\"delimital\">,</span>");
                }
                strHtmlBuilder.Append(System.Net.WebUtility.HtmlEncode(dtbGroup.Rows[i]["group_name"].ToString()));
            }
            return Content(strHtmlBuilder.ToString());
        }
    }
}
