/*
 * Lists the signed-in user's sent root emails, ten per page. OnGet copies each row of the page
 * into a new table with a "flag" column, replacing the subject with the title of the thread's
 * latest reply when that title is not empty. It then counts all root emails for the pager. An
 * empty page gets a single row flagged "none" for the view.
 */
using ExpressOA.Business;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using System.Web;

namespace ExpressOA.Pages.office.email
{
    [Authorize]
    public class sentModel : PageModel
    {
        private readonly IStringLocalizer<sentModel> _stringLocalizer;
        /// <summary>
        /// yca is the LIMIT, the OFFSET step and the TotalPages divisor.
        /// </summary>
        private long yca = 10;//每页记录数
        public long TotalItems;//总记录数
        public int PageSize;//每页记录数
        public string strPager;//分页数
        public DataTable dtbEmail;//邮件清单
        public string strMessage;//提示信息

        public sentModel(IStringLocalizer<sentModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }//当前页数

        /// <summary>
        /// Ceiling division: 11 items give (11 + 9) / 10 = 2 pages.
        /// </summary>
        public long TotalPages
        {
            get { return (TotalItems + yca - 1) / yca; }
        }

        public void OnGet()
        {
            doEmail _doEmail = new doEmail();
            // If the UserID claim is missing or not numeric, intUserId stays 0.
            long.TryParse(HttpContext.User.FindFirst("UserID")?.Value, out long intUserId);
            if (CurrentPage < 1)
            {
                CurrentPage = 1;
            }

            //生产邮件列表
            string strSql = "select email_id,to_name,subject,send_time,send_flag from email where sender_id=" + intUserId + " and reply_email_id=0 and email_id=root_id and belong_system='oa' order by root_id desc limit " + yca + " offset " + (CurrentPage - 1) * yca;

            DataTable dtbEmailTemp = new DataTable();
            dtbEmailTemp = _doEmail.getDataTable(strSql);
            dtbEmail = new DataTable();
            dtbEmail.Columns.Add("email_id");
            dtbEmail.Columns.Add("to_name");
            dtbEmail.Columns.Add("subject");
            dtbEmail.Columns.Add("send_time");
            dtbEmail.Columns.Add("flag");
            for (int i = 0; i < dtbEmailTemp.Rows.Count; i++)
            {
                DataRow drNew = dtbEmail.NewRow();
                DataRow dr = dtbEmail.NewRow();
                dr = dtbEmailTemp.Rows[i];
                drNew["email_id"] = dr["email_id"];
                // Looks up the newest reply in this thread, meaning rows whose root_id is this
                // email's id and whose reply_email_id is positive.
                strSql = "select title from email where belong_system='oa' and root_id=" + dr["email_id"] + " and reply_email_id>0 order by root_id desc,email_id desc limit 1 offset 0";
                drNew["subject"] = _doEmail.getDataValue(strSql);
                // When the reply lookup gives an empty value, the email's own subject is kept.
                if (drNew["subject"].ToString() == "")
                {
                    drNew["subject"] = dr["subject"];
                }
                drNew["to_name"] = dr["to_name"];
                drNew["send_time"] = dr["send_time"];
                drNew["flag"] = dr["send_flag"];
                dtbEmail.Rows.Add(drNew);
            }
            // The sentinel row has only flag set; TotalItems comes from the separate count query,
            // so this row is never counted.
            if (dtbEmailTemp.Rows.Count < 1)
            {
                DataRow dr = dtbEmail.NewRow();
                dr["flag"] = "none";
                dtbEmail.Rows.Add(dr);
            }

            //计算总记录数
            strSql = "select count(*) from email where sender_id=" + intUserId + " and reply_email_id=0 and email_id=root_id and belong_system='oa'";
            TotalItems = _doEmail.getRecordCount(strSql);
            //生成分页数
            strPager = bll_getPager.newsPager(CurrentPage, TotalItems, 10, "", "");


        }
    }
}
