/*
 * Gathers user-account statistics for an authorized page. The total and departed counts come from
 * UserDao queries, while the disabled and password-state counts come from filtering one DataTable
 * of all users with DataTable.Select expressions. Results are kept as strings for the view.
 */
using ExpressOA.Base;
using ExpressOA.Code;
using Belsalia.FlowCore;
using Brasator.FlowCore.Data;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Html;

using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;


namespace ExpressOA.Pages.system.user
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    public class countModel : PageModel
    {
        public string strNumberTotal;
        public string strNumberDisabled;
        public string strNumberLeave;
        public string strNullPassword;
        public string strSM3NullPassword;
        public string strEmptyPassword;
        public int listWidth;
        public void OnGet()
        {
            DataTable dtbUser = UserDao.SelectAll();
            strNumberTotal = UserDao.TotalNumber().ToString();
            // Matches only rows whose disabled column is true, so rows with false or null are not
            // counted.
            strNumberDisabled = dtbUser.Select("disabled = true").Length.ToString();
            strNumberLeave = UserDao.TotalNumberDeparted().ToString();
            // Counts DBNull passwords, which are kept apart from the empty-string count below.
            strNullPassword = dtbUser.Select("password IS NULL").Length.ToString();
            // Counts users whose stored password equals the SM3 hash of an empty string, so empty
            // passwords that were stored hashed are found too.
            strSM3NullPassword = dtbUser.Select("password = '" + WebCryptoHash.Sm3Hash("") + "'").Length.ToString();
            strEmptyPassword = dtbUser.Select("password = ''").Length.ToString();
        }
    }
}
