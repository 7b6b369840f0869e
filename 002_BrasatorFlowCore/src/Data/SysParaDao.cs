/*
 * Reads and writes named system parameters as strings by forwarding each call unchanged to
 * EBase.Dao.Org.SysParaDao.
 */
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore.Data
{
	public class SysParaDao
	{
		public static string GetPara(string paraName)
		{
			return EBase.Dao.Org.SysParaDao.GetPara(paraName);
		}

		public static void SetPara(string paraName, string paraValue)
		{
			EBase.Dao.Org.SysParaDao.SetPara(paraName, paraValue);
		}
	}
}
