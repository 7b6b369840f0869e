/*
 * Sends one page of the signed-in user's wordpad templates to the view as a JSON-like string in
 * ViewData["Json"]. The page size comes from the WordLoadPageSize site setting, with 10 as the
 * fallback. Each row becomes an array of three single-key objects for id, subject and content.
 */
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.office.wordpad
{
    [Authorize]
    public partial class listModel : PageModel
    {
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; } = 0;

        public void OnGet()
        {
            HttpCookie();

            string strPager = CoreBusiness.GetSiteSetting("WordLoadPageSize", "10");
            long lngPageSize = 10;

            // Non-numeric values such as "abc" and values of 0 or below fall back to 10; "25"
            // gives 25.
            if (long.TryParse(strPager, out lngPageSize))
            {
                if (lngPageSize <= 0)
                {
                    lngPageSize = 10;
                }
            }
            else
            {
                lngPageSize = 10;
            }

            // Page numbers below 1 become 1.
            if (CurrentPage <= 0)
            {
                CurrentPage = 1;
            }

            DataTable dtbWordCount = CommonBusiness.SelectDataTable("SELECT word_id FROM app_office_wordpad WHERE word_flag=0 AND creator=" + lngLoginCode + " ORDER BY word_id DESC", "");
            if (dtbWordCount.Rows.Count > 0)
            {
                // Offset as on the index page: 23 rows, size 10 and page 3 give 23 - 20 = 3.
                DataTable dtbWord = CommonBusiness.SelectDataTable((dtbWordCount.Rows.Count - (CurrentPage - 1) * lngPageSize), lngPageSize, "SELECT * FROM app_office_wordpad WHERE word_flag=0 AND creator=" + lngLoginCode + " ORDER BY word_id DESC", "");
                string strJson = "";
                if (dtbWord.Rows.Count > 0)
                {
                    for (int i = 0; i < dtbWord.Rows.Count; i++)
                    {
                        // Row arrays are joined with commas and no outer brackets: two rows give
                        // [..],[..].
                        if (strJson != "")
                        {
                            // Subject and content are escaped with JavaScriptStringEncode so
                            // quotes and line breaks cannot break the string literal.
                            strJson = strJson + ",[{\"id\":" + dtbWord.Rows[i]["word_id"] + "},{\"subject\":\"" + HttpUtility.JavaScriptStringEncode(dtbWord.Rows[i]["word_subject"].ToString()) + "\"},{\"content\":\"" + HttpUtility.JavaScriptStringEncode(dtbWord.Rows[i]["word_content"].ToString()) + "\"}]";
                        }
                        else
                        {
                            strJson = "[{\"id\":" + dtbWord.Rows[i]["word_id"] + "},{\"subject\":\"" + HttpUtility.JavaScriptStringEncode(dtbWord.Rows[i]["word_subject"].ToString()) + "\"},{\"content\":\"" + HttpUtility.JavaScriptStringEncode(dtbWord.Rows[i]["word_content"].ToString()) + "\"}]";
                        }
                    }
                }
                // Only set when the user has rows; otherwise ViewData["Json"] is never assigned.
                ViewData["Json"] = strJson;
            }
        }
    }
}
