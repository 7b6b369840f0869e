/*
 * Loads every row and column of CmsTypeAttribute into the public dtbCmsType table when
 * constructed; the class queries again only from its constructor, so later database changes need a
 * new instance.
 */
using ExpressOA.Base;
using System.Data;

namespace Brasator.FlowCore
{
    public class AppCmsType
    {
        public DataTable dtbCmsType;

        public AppCmsType()
        {
            dtbCmsType = new DataTable();
            updateWithDatabase();
        }


        private void updateWithDatabase()
        {
            string sql;

            sql = "SELECT * ";
            sql = sql + "FROM CmsTypeAttribute";
            dtbCmsType = AppDataCenter.dcbassan.ExecuteDataTable(sql);
        }

    }

}
