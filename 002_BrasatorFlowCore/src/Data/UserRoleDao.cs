/*
 * Forwards user-role reads and writes unchanged to EBase.Dao.Org.UserRoleDao, returning DataTables
 * for queries.
 */
using System.Data;
using EBase;

namespace Brasator.FlowCore.Data
{
    public class UserRoleDao
    {
        public static DataTable SelectAll()
        {
            return EBase.Dao.Org.UserRoleDao.SelectAll();
        }

        public static DataTable SelectByRoleId(int privId)
        {
            return EBase.Dao.Org.UserRoleDao.SelectByRoleId(privId);
        }

        public static void Insert(UserRoleData data)
        {
            EBase.Dao.Org.UserRoleDao.Insert(data);
        }

        public static void Update(UserRoleData data)
        {
            EBase.Dao.Org.UserRoleDao.Update(data);
        }

        /// <summary>
        /// The privId argument is what the lower layer's role methods receive, and the bool from
        /// Delete is returned here without interpretation.
        /// </summary>
        public static bool Delete(int privId)
        {
            return EBase.Dao.Org.UserRoleDao.Delete(privId);
        }
    }
}
