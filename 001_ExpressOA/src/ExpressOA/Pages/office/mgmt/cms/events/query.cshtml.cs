/*
 * Searches event posts for users with the CMS query privilege. OnPost checks the privilege and
 * requires the section row with TYPE_ID 2 and a set chief. It then removes stale attachment rows
 * and limits the title piece count. The paged SELECT is built through SelectSqlBuild, with bound
 * parameters for title and dates. Sort field and direction come from the pager request values
 * through a whitelist, and results fill dtbCmsPost and TotalItems. strMessage ends up holding
 * either an error message or the table heading HTML.
 */
using ZalvaDex.Code;
using ZalvaDex.Unrestricted;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System;
using System.Data;
using System.Linq;

namespace ZalvaDex.Pages.office.mgmt.cms.events
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;

        public queryModel(IStringLocalizer<queryModel> stringLocalizer) => _stringLocalizer = stringLocalizer;

        [BindProperty]
        public string strPostTitle { get; set; }

        [BindProperty]
        public string strBeginTime { get; set; }
        [BindProperty]
        public string strEndTime { get; set; }


        /// <summary>
        /// strText is scratch text, first the lower-cased submit flag and later message text.
        /// </summary>
        private string strText = "", strBuffer = "", strBuffer2 = "";

        public bool isPost = false;
        public long TotalItems = 0;
        public DataTable dtbCmsPost;

        public string strMessage = "";

        public void OnGet()
        {
        }
        public void OnPost()
        {
            string pathLocale = Tools.GetPathLocale();

            // Its element count is checked against the title limit and its first element becomes
            // the search term.
            string[] arrPostTitle = Tools.SplitNew(strPostTitle);

            strText = Tools.Request2Str("btnSubmitFlag").ToLower();

            // Returning here leaves isPost false.
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(OA.MyOfficeDefine.OFFICE_CMS, OA.MyOfficeDefine.PRIV_QUERY))
            {
                strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_QUERY_PERMISSION"], "", true);
                return;
            }

            isPost = true;

            using MyDbContext dbContext = Tools.GetDbContext();

            // When the section row is missing, the message links to the section setup page.
            DataTable dtbCmsadmin = Tools.GetDataTable(dbContext, "SELECT NEW_FILENAME, TYPE_CHIEF FROM OFFICE_CMS_TYPE WHERE TYPE_ID = 2");

            if (dtbCmsadmin.Rows.Count == 0)
            {
                strText = _stringLocalizer["MSG_EVENT_INDEX"];
                strMessage = ZalvaDex.OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_NO_PARA"] + "<table border=0 align=center><tr><td><br><br><br><a href='index.cshtml?strTypeId=2&strTitle=Category'>" + strText + "</a> </td></tr></table>", "", true);
                return;
            }

            DataTable dtbCmsType = Tools.GetDataTable(dbContext, "SELECT * FROM OFFICE_CMS_TYPE WHERE TYPE_ID = 2");

            // Rows[0] exists here because the earlier query on the same TYPE_ID returned when no
            // row matched.
            if (Tools.Nvl(dtbCmsType.Rows[0]["TYPE_CHIEF"]) == "")
            {
                strText = "未设置" + OA.MyOfficeDefine.OFFICE_CMS_TYPE[2] + "管理员";
                strMessage = OA.HtmlTools.Message(_stringLocalizer, strText, "", true);
                return;
            }

            object[] pars = new object[] { "HOME_PIC" };
            // Before each search, this deletes attachment rows of upload module 0 that were added
            // before the start of today. A row is removed only if it is tied to no type 2 post and
            // is not of sub-module HOME_PIC, which goes in as parameter {0}.
            dbContext.Database.ExecuteSqlRaw("DELETE FROM OFFICE_CMS_ATTACHMENT WHERE UPLOAD_MODULE = 0 AND ADD_TIME < trunc(sysdate()) AND LIST_ID_NEW not in (SELECT LIST_ID FROM OFFICE_CMS_POST WHERE TYPE_ID = 2) AND UPLOAD_SUB_MODULE <> {0} ", pars);
            // The limit is 30 pieces for the zh-cn path locale and 60 otherwise.
            int intLimit = (pathLocale == "zh-cn") ? 30 : 60;
            // The single & evaluates both sides; the search is refused only when both conditions
            // hold.
            if ((OA.Skin1.MySkin.SystemPriv != "00000000") & (arrPostTitle.Length > intLimit))
            {
                strText = OA.MyOfficeDefine.OFFICE_CMS_TYPE[2];
                strMessage = OA.HtmlTools.Message(_stringLocalizer, strText + ":" + _stringLocalizer["MSG_SENDDAY_TITLELEN1"] + intLimit + _stringLocalizer["MSG_SENDDAY_TITLELEN2"], "", true);
                return;
            }

            SelectSqlBuild sb = new();
            sb.SelectList = @"B.TYPE_ID, B.LIST_ID, B.POST_TITLE, B.POST_TIME, B.HAS_ATTACHMENT, A.NEW_FILENAME, B.IS_ALLOW_COMMENT, B.POST_USER, B.USER_ID, C.DEPT_ID, C.DEPT_NAME, D.USER_NAME, E.USER_NAME POST_USER_NAME";
            sb.FromList = @"OFFICE_CMS_TYPE A, OFFICE_CMS_POST B, DEPARTMENT C, USER_INFO D, USER_INFO E";

            sb.WhereClause = @"A.TYPE_ID=2 AND A.TYPE_ID=B.TYPE_ID AND B.DEPT_ID=C.DEPT_ID AND B.USER_ID=D.USER_ID AND B.POST_USER=E.USER_ID ";

            // The term is bound, not spliced: a first piece "plan" becomes "%plan%".
            sb.WhereClause = sb.WhereClause + "AND B.POST_TITLE LIKE :POST_TITLE ";

            DataParameter titleParameter = new DataParameter();
            titleParameter.ParameterName = "POST_TITLE";
            titleParameter.DbType = DbType.String;
            titleParameter.Value = "%" + arrPostTitle[0] + "%";
            sb.Parameters.Add(titleParameter);

            DataParameter DataParameter1;
            if (Tools.isStrChrSet(strBeginTime, OA.Skin1.DateChrSet))
            {
                // Dates are compared as text, which orders correctly because the yyyy-mm-dd form
                // is fixed-width and zero-padded. The filter is added only when the input passes
                // the DateChrSet character check.
                sb.WhereClause += "AND TO_CHAR(FIRST_TIME,'yyyy-mm-dd') >= :STATSDATE1 ";

                DataParameter1 = new DataParameter();
                DataParameter1.ParameterName = "STATSDATE1";
                DataParameter1.DbType = DbType.String;
                DataParameter1.Value = strBeginTime;
                sb.Parameters.Add(DataParameter1);
            }

            if (Tools.isStrChrSet(strEndTime, OA.Skin1.DateChrSet))
            {
                sb.WhereClause += "AND TO_CHAR(LAST_TIME,'yyyy-mm-dd') <= :STATSDATE2 ";
                // DataParameter1 is pointed at a fresh object, so the STATSDATE1 parameter already
                // added is untouched.
                DataParameter1 = new DataParameter();
                DataParameter1.ParameterName = "STATSDATE2";
                DataParameter1.DbType = DbType.String;
                DataParameter1.Value = strEndTime;
                sb.Parameters.Add(DataParameter1);

            }

            OA.HtmlTools.PageListInfo pageCmsPost = new();
            pageCmsPost.FieldName = "POST_TIME";
            pageCmsPost.Sort = "Desc";

            // Both bare and alias-qualified column names are accepted as sort fields.
            string[] sortableFields = {
                "TYPE_ID", "LIST_ID", "POST_TITLE", "POST_TIME", "HAS_ATTACHMENT", "NEW_FILENAME", "IS_ALLOW_COMMENT",
                "POST_USER", "USER_ID", "DEPT_ID", "DEPT_NAME", "USER_NAME", "POST_USER_NAME",
                "B.TYPE_ID", "B.LIST_ID", "B.POST_TITLE", "B.POST_TIME", "B.HAS_ATTACHMENT", "A.NEW_FILENAME", "B.IS_ALLOW_COMMENT",
                "B.POST_USER", "B.USER_ID", "C.DEPT_ID", "C.DEPT_NAME", "D.USER_NAME"
            };

            if (Tools.Request2Str("pager.sort") != "")
            {
                // Any value other than asc, in any letter case, sorts descending.
                pageCmsPost.Sort = Tools.Request2Str("pager.sort").Equals("Asc", StringComparison.OrdinalIgnoreCase) ? "Asc" : "Desc";

                // The upper-cased value is checked against the list but the original text is used,
                // so "b.post_title" passes and orders by b.post_title. The field only changes when
                // pager.sort is also given.
                if (Tools.Request2Str("pager.sortBy") != "" && sortableFields.Contains(Tools.Request2Str("pager.sortBy").ToUpperInvariant()))
                {
                    pageCmsPost.FieldName = Tools.Request2Str("pager.sortBy");
                }

            }

            sb.OrderByClause = pageCmsPost.FieldName + " " + pageCmsPost.Sort;
            // A page size that converts to a positive number is used, otherwise the system
            // default. A non-empty offset goes through Convert.ToInt32, which throws
            // FormatException on non-numeric text.
            sb.SetPagingInfo(
                Tools.Conv2Int(Tools.Request2Str("pager.size")) > 0 ? Convert.ToInt32(Tools.Request2Str("pager.size")) : (int)Define.SYS_PARA.SHOW_NUMBER_PER_PAGE,
                Tools.Nvl(Tools.Request2Str("pager.offset")) != "" ? Convert.ToInt32(Tools.Request2Str("pager.offset")) : 0
                );

            dtbCmsPost = Tools.GetDataTable(dbContext, sb.BuildQuery());

            if (dtbCmsPost.Rows.Count > 0)
            {
                // The count query runs only when the page has rows, so an empty result leaves
                // TotalItems at 0.
                TotalItems = sb.GetTotalRows(dbContext);
            }

            pageCmsPost.ActionName = "query.cshtml";

            // From here strMessage holds the list heading HTML rather than an error.
            strMessage = OA.HtmlTools.BuildTableCMSListHeading(_stringLocalizer, pageCmsPost);

            if (dtbCmsPost.Rows.Count <= 0)
            {
                strMessage += "<TR><TD class='TableData' colspan='15' align='center'>" + _stringLocalizer["MSG_NO_DATA"] + "</TD></TR>";
            }
            else
            {
                // Hidden fields carry the total count and a post id that starts at -1.
                strMessage += $@"<input type=""hidden"" name=""TOTALITEMS"" value=""{TotalItems}"">
                        <input type='hidden' name='hidden_post_id' id='hidden_post_id' value='-1' >
";
            }
        }
    }
}
