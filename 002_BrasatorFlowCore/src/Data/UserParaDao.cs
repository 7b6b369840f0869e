/*
 * Gets, sets and removes per-user named parameters as strings, keyed by user id and parameter
 * name, by forwarding each call unchanged to EBase.Dao.Org.UserParaDao.
 */
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore.Data
{
	public class UserParaDao
	{
		public static string GetPara(string userId, string paraName)
		{
			return EBase.Dao.Org.UserParaDao.GetPara(userId, paraName);
		}

		public static void SetPara(string userId, string paraName, string paraValue)
		{
			EBase.Dao.Org.UserParaDao.SetPara(userId, paraName, paraValue);
		}

		public static void RemovePara(string userId, string paraName)
		{
			EBase.Dao.Org.UserParaDao.RemovePara(userId, paraName);
		}
	}
}
