/*
 * Forwards organisation reads and updates unchanged to EBase.Dao.Org.SysOrgDao, returning its
 * DataTable as is.
 */
using System.Data;

namespace Brasator.FlowCore.Data
{
    public class SysOrgDao
    {
        public static DataTable SelectAll()
        {
            return EBase.Dao.Org.SysOrgDao.SelectAll();
        }

        public static void Update(SysOrgData data)
        { 
            EBase.Dao.Org.SysOrgDao.Update(data);
        }
    }
}
