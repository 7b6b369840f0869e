/*
 * Reports which database engine the application runs on, chosen from Startup.DataBaseType: "3" is
 * shown as MySQL, "2" as PostgreSQL, and any other value as SQLITE. Only the PostgreSQL branch
 * queries the server, for its version string and the size of the current database.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Brasator.FlowCore.Data;
using FlowCore;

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
            if (Startup.DataBaseType == "2")
            {
                strDatabaseType = "PostgreSQL";
                // The query returns one row of two columns read by position: column 0 is the
                // server version text and column 1 is a readable size such as "12 MB". An
                // exception here propagates out of OnGet.
                DataRow drInfo = SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, "SELECT version(), pg_size_pretty(pg_database_size(current_database()))").Tables[0].Rows[0];
                strDatabaseVersion = drInfo[0].ToString();
                strDataBaseSize = drInfo[1].ToString();
                return;
            }
            // For MySQL and SQLITE the version and size fields stay empty.
            strDatabaseType = "SQLITE";
        }
    }
}
