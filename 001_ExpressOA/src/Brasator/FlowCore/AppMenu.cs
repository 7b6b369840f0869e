/*
 * Caches the Menu and Function tables when constructed and returns them through the two getters;
 * the same load also strips a leading slash from Function file paths in the database. Authorize
 * rebuilds UserPriv from the cached function list, so it relies on that load.
 */
using ExpressOA.Base;
using System;
using System.Data;
using System.Linq;

namespace Brasator.FlowCore
{
    public class AppMenu
    {
        private DataTable _dtbMenu;
        private DataTable _dtbFunction;

        public DataTable GetMenu()
        {
            return _dtbMenu;
        }

        public DataTable GetFunctions()
        {
            return _dtbFunction;
        }

        public AppMenu()
        {
            _dtbMenu = new DataTable();
            _dtbFunction = new DataTable();
            updateWithDatabase();

        }


        private void updateWithDatabase()
        {
            string sql;

            sql = "SELECT * ";
            sql = sql + "FROM Menu";
            _dtbMenu = AppDataCenter.dcbassan.ExecuteDataTable(sql);

            sql = "SELECT * ";
            sql = sql + "FROM [Function]";
            _dtbFunction = AppDataCenter.dcbassan.ExecuteDataTable(sql);

            // This runs after the Function read, so the cached table still holds a path such as
            // '/a.aspx' while the database now holds 'a.aspx'.
            sql = "update [Function] set FilePath = right(FilePath,len(FilePath)-1) where FilePath like '/%'";
            AppDataCenter.dcbassan.ExecuteNonQuery(sql);
        }

        public void Authorize(string privIdString)
        {
            string sql;
            DataRow dtrFunc;

            sql = @"delete from UserPriv ";
            // Splits on the three-character separator ',' and doubles any single quote in each id:
            // "A','B" gives not in ('A','B'), and null gives not in ('').
            string privIdList = string.Join("','", (privIdString ?? string.Empty).Split("','").Select(id => id.Replace("'", "''")));
            sql = sql + "where PrivID not in ('" + privIdList + "')";

            AppDataCenter.dcbassan.ExecuteNonQuery(sql);

            // Each cached function gets one row, all under the logged-in user's PrivID.
            foreach (DataRow dtrFunc_loopVariable in _dtbFunction.Rows)
            {
                dtrFunc = dtrFunc_loopVariable;
                sql = @"insert into UserPriv (FunctionID,PrivID)";
                sql = sql + " values ('" + Convert.ToString(dtrFunc["FunctionID"]).Replace("'", "''");
                sql = sql + "','" + Convert.ToString(AppDataCenter.loginuser.PrivID).Replace("'", "''") + "')";

                AppDataCenter.dcbassan.ExecuteNonQuery(sql);
            }
        }

    }

}
