/*
 * Loads every row and column of HomepageControl into the public dtbHomeControl table when
 * constructed; the class queries again only from its constructor, so later database changes need a
 * new instance.
 */
using ExpressOA.Base;
using System.Data;

namespace Brasator.FlowCore
{
    public class AppHomeControl
    {
        public DataTable dtbHomeControl;

        public AppHomeControl()
        {
            dtbHomeControl = new DataTable();
            updateWithDatabase();
        }


        private void updateWithDatabase()
        {
            string sql;

            sql = "SELECT * ";
            sql = sql + "FROM HomepageControl";
            dtbHomeControl = AppDataCenter.dcbassan.ExecuteDataTable(sql);
        }
    }
}
