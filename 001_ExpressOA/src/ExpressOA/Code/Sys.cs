using Brasator.FlowCore.Data;

namespace ExpressOA.Code
{
    /// <summary>
    /// 站点设置（系统参数 org_sys_para）
    /// </summary>
    public static class Sys
    {
        /// <summary>
        /// 设置值；没有时为空（只有一个组织，siteId 不影响结果）
        /// </summary>
        public static string GetValue(string strKey, string strSiteId)
        {
            return SysParaDao.GetPara(strKey) ?? "";
        }
    }
}
