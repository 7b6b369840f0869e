using Brasator.FlowCore.Data;

namespace ExpressOA.Base
{
    /// <summary>
    /// 核心业务方法
    /// </summary>
    public static class CoreBusiness
    {
        /// <summary>
        /// 站点设置（系统参数表 org_sys_para），没有或为空时返回缺省值
        /// </summary>
        public static string GetSiteSetting(string strKey, string strDefaultValue)
        {
            string strValue = SysParaDao.GetPara(strKey);
            return string.IsNullOrEmpty(strValue) ? strDefaultValue : strValue;
        }
    }
}
