/*
 * Lists and maintains the signed-in user's wordpad document templates. OnGet counts the user's
 * rows with word_flag 0 and fetches one page of 20. The named handlers add, update, clone, delete
 * or return templates. Update, delete and clone first reload the row by word_id and act only when
 * its creator equals lngLoginCode. Delete then redirects back to the same page number, while the
 * other write handlers return 200 whatever happened.
 */
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.wordpad
{
    [Authorize]
    public partial class indexModel(IStringLocalizer<indexModel> stringLocalizer) : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer = stringLocalizer;

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; } = 0;

        [BindProperty(SupportsGet = true)]
        public long intWordId { get; set; } = 0;

        [BindProperty]
        public string strWordSubject { get; set; } = "";

        [BindProperty]
        public string strWordContent { get; set; } = "";

        public long TotalItems = 0;
        public int PageSize = 20;
        public string strPager = "";
        /// <summary>
        /// Ceiling division: 45 items at 20 per page gives (45 + 19) / 20 = 3. With 0 items it is
        /// 0.
        /// </summary>
        public long TotalPages => (TotalItems + PageSize - 1) / PageSize;
        /// <summary>
        /// strSqlReport and ChkWriteback are filled by reference by GatMessageList; strSqlReport is
        /// what OnGetSelectDocument returns.
        /// </summary>
        private string strSqlReport = "";
        private long ChkWriteback = 0;

        public DataTable dtbWord = new();

        public string strMessage = "";

        public void OnGet()
        {
            HttpCookie();

            // Missing, zero or negative page numbers become 1.
            if (CurrentPage <= 0)
            {
                CurrentPage = 1;
            }

            // Only the ids are fetched, to get the count.
            DataTable dtbWordCount = CommonBusiness.SelectDataTable("SELECT word_id FROM app_office_wordpad WHERE word_flag=0 AND creator=" + lngLoginCode + " ORDER BY word_id DESC", "");
            if (dtbWordCount.Rows.Count > 0)
            {
                TotalItems = dtbWordCount.Rows.Count;

                // The first argument is TotalItems - (CurrentPage - 1) * PageSize: with 45 rows on
                // page 2 it is 45 - 20 = 25, passed with a page size of 20.
                dtbWord = CommonBusiness.SelectDataTable((TotalItems - (CurrentPage - 1) * PageSize), PageSize, "SELECT * FROM app_office_wordpad WHERE word_flag=0 AND creator=" + lngLoginCode + " ORDER BY word_id DESC", "");
            }
        }

        /// <summary>
        /// Select document template.
        /// </summary>
        /// <returns>Document template</returns>
        public ActionResult OnGetSelectDocument()
        {
            // The result is sent as plain content built from the user's app_office_wordpad rows
            // (word_id and word_content).
            CommonBusiness.GatMessageList(0, lngLoginCode.ToString(), "id,content", "app_office_wordpad", "word_id", "word_content", true, ref strSqlReport, ref ChkWriteback);

            return Content(strSqlReport);
        }

        /// <summary>
        /// Insert document template.
        /// </summary>
        public ActionResult OnPostAddDocument()
        {
            // New templates get word_flag 0 so the list queries show them, stamped with dbTime and
            // the user's department code.
            string strSql = "INSERT INTO app_office_wordpad(word_subject,word_content,word_time,creator,dept_code,word_flag) VALUES('"
+ CommonBusiness.FilterString(strWordSubject) + "','"
+ CommonBusiness.FilterString(strWordContent) + "'," + dbTime + ","
+ lngLoginCode + ",'" + strLoginDeptCode + "',0);";

            CommonBusiness.ExecuteReturnId(strSql);
            // Returns 200 without checking the insert result.
            return new OkResult();
        }

        /// <summary>
        /// Update document template.
        /// </summary>
        public ActionResult OnPostUpdateDocument()
        {
            if (intWordId > 0)
            {
                DataTable dtbWord = CommonBusiness.SelectDataTable("SELECT * FROM app_office_wordpad WHERE word_id=" + intWordId, "");
                // Proceeds only if the row exists and belongs to the current user; anything else
                // is silently ignored.
                if (dtbWord.Rows.Count > 0 && Convert.ToInt64(dtbWord.Rows[0]["creator"]) == lngLoginCode)
                {
                    // Overwrites subject, content and time. creator is set to the same login the
                    // check just matched.
                    string strSql = "UPDATE app_office_wordpad SET word_subject='"
+ CommonBusiness.FilterString(strWordSubject) + "',word_content='"
+ CommonBusiness.FilterString(strWordContent) + "',word_time=" + dbTime
+ ",creator=" + lngLoginCode + " WHERE word_id=" + intWordId + ";";
                    CommonBusiness.Execute(strSql);
                }
            }

            return new OkResult();
        }

        /// <summary>
        /// Delete document template.
        /// </summary>
        public void OnGetDeleteDocument()
        {
            if (intWordId > 0)
            {
                DataTable dtbWord = CommonBusiness.SelectDataTable("SELECT * FROM app_office_wordpad WHERE word_id=" + intWordId, "");
                if (dtbWord.Rows.Count > 0 && Convert.ToInt64(dtbWord.Rows[0]["creator"]) == lngLoginCode)
                {
                    // Removes the row outright rather than setting word_flag.
                    string strSql = "DELETE FROM app_office_wordpad WHERE word_id=" + intWordId;
                    CommonBusiness.Execute(strSql);
                }
            }

            // Keeps the page number, which can now point past the last page.
            Response.Redirect("./?pager=" + CurrentPage);
            return;
        }

        /// <summary>
        /// Clone document template.
        /// </summary>
        public ActionResult OnGetCloneDocument()
        {
            if (intWordId > 0)
            {
                DataTable dtbWord = CommonBusiness.SelectDataTable("SELECT * FROM app_office_wordpad WHERE word_id=" + intWordId, "");
                // Copying is allowed only from the user's own templates.
                if (dtbWord.Rows.Count > 0 && Convert.ToInt64(dtbWord.Rows[0]["creator"]) == lngLoginCode)
                {
                    // The copy gets the source subject and content but a new time and the current
                    // user's department.
                    string strSql = "INSERT INTO app_office_wordpad(word_subject,word_content,word_time,creator,dept_code,word_flag) VALUES('"
+ CommonBusiness.FilterString(dtbWord.Rows[0]["word_subject"].ToString()) + "','"
+ CommonBusiness.FilterString(dtbWord.Rows[0]["word_content"].ToString()) + "'," + dbTime + ","
+ lngLoginCode + ",'" + strLoginDeptCode + "',0)";

                    CommonBusiness.ExecuteReturnId(strSql);
                }
            }

            return new OkResult();
        }
    }
}
