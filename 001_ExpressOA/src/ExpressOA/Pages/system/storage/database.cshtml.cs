using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.system.storage
{
    [Authorize]
    public class databaseModel : PageModel
    {
        private readonly IStringLocalizer<databaseModel> _stringLocalizer;

        public databaseModel(IStringLocalizer<databaseModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public string strDatabaseType = "";
        public string strSQLServerFile = "";
        public string strDataBaseSize = "";
        public string strDatabaseVersion = "";
        public string strError = "";

        public void OnGet()
        {
            if (Startup.DataBaseType == "3")
            {
                strDatabaseType = "MySQL";
                return;
            }
            strDatabaseType = "SQLITE";
        }
    }
}
