/*
 * Forwards management-scope checks, reads and writes unchanged to
 * EBase.Dao.Org.UserManagementScopeDao.
 */
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore.Data
{
	public class UserManagementScopeDao
	{
		public static bool IsUserInManagementScope(string managementUserId, string userId)
		{
			return EBase.Dao.Org.UserManagementScopeDao.IsUserInManagementScope(managementUserId, userId);
		}

		/// <summary>
		/// tempDeptIds is passed by ref, so the caller must assign it first, and the lower layer
		/// can replace the caller's string with its result.
		/// </summary>
		public static void GetChildDeptIds(int deptId, ref string tempDeptIds)
        {
            EBase.Dao.Org.UserManagementScopeDao.GetChildDeptIds(deptId, ref tempDeptIds);
        }

        public static bool IsScopeExists(string userId)
        {
            return EBase.Dao.Org.UserManagementScopeDao.IsScopeExists(userId);
        }

		public static UserManagementScopeData Get(string userId)
		{
			return EBase.Dao.Org.UserManagementScopeDao.Get(userId);
		}

		public static void Set(UserManagementScopeData data)
		{
			EBase.Dao.Org.UserManagementScopeDao.Set(data);
		}
	}
}
