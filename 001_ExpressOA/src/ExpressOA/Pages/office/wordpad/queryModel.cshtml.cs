/*
 * Searches the signed-in user's wordpad templates for a keyword in the subject or content. OnGet
 * shows only the empty form. OnPost either sets a localized prompt for an empty keyword or runs
 * the search and counts the hits. isPost is set to true on every post.
 */
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.wordpad
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public partial class queryModel(IStringLocalizer<queryModel> stringLocalizer) : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer = stringLocalizer;

        private string strSql = "";

        [BindProperty]
        public string strWordSubject { get; set; } = "";

        public long TotalItems = 0;

        public DataTable dtbWord = new();

        public bool isPost = false;

        public string strMessage = "";

        public void OnGet()
        {
            HttpCookie();
            isPost = false;
        }

        public void OnPost()
        {
            HttpCookie();

            // Null or empty keywords stop here with strMessage1, and no query runs.
            if (string.IsNullOrEmpty(strWordSubject))
            {
                strMessage = _stringLocalizer["strMessage1"];
            }
            else
            {
                // Unlike the list pages, no word_flag filter is applied, so every row of the user
                // can match.
                strSql = "SELECT * FROM app_office_wordpad WHERE creator='" + lngLoginCode + "'";
                // Always true here, since the empty case was handled above.
                if (strWordSubject != "")
                {
                    strSql = strSql + " AND (word_subject LIKE '%" + CommonBusiness.FilterString(strWordSubject) + "%' OR word_content LIKE '%" + CommonBusiness.FilterString(strWordSubject) + "%')";
                }
                strSql = strSql + " ORDER BY word_id DESC";

                dtbWord = CommonBusiness.SelectDataTable(strSql);

                // Hit count for the view; it stays 0 on an empty keyword.
                TotalItems = dtbWord.Rows.Count;
            }

            isPost = true;
        }
    }
}
