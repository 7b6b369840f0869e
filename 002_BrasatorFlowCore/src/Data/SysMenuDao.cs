/*
 * Returns menu rows as DataTables, passing each call unchanged to the matching method of
 * EBase.Dao.Org.SysMenuDao.
 */
using System.Data;
using EBase;

namespace Brasator.FlowCore.Data
{
    public class SysMenuDao
    {
        public static DataTable SelectByMenuId(string menuId)
        {
            return EBase.Dao.Org.SysMenuDao.SelectByMenuId(menuId);
        }

		public static DataTable SelectAll()
        {
            return EBase.Dao.Org.SysMenuDao.SelectAll();
        }
    }
}
