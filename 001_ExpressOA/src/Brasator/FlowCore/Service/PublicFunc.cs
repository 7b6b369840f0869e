/*
 * Small helpers for flow-type alias names and user-name cleanup.
 */
namespace Brasator.FlowCore.Service
{
    /// <summary>
    /// 公用函数
    /// </summary>
    public static class PublicFunc
    {
        /// <summary>
        /// 系统定义的别名：系列编号、工作编号、工号；新建的副本为“副本”
        /// </summary>
        public static string _DisplayAliasName(EnumFlowType flowType)
        {
            // NewRow and any value not listed fall through to "副本".
            return flowType switch
            {
                EnumFlowType.Denoter => "系列编号",
                EnumFlowType.Reference => "工作编号",
                EnumFlowType.Nuclear => "工号",
                _ => "副本"
            };
        }

        /// <summary>
        /// 去掉姓名首尾的空白与分隔符
        /// </summary>
        public static string _UsernameTrim(string strUserName)
        {
            // Only the ends change: " , a ; " trims to ", a ;", then to " a ", then to "a"; the
            // final Trim removes the spaces left inside the separators, and inner separators as in
            // "a,b" are kept.
            return (strUserName ?? "").Trim().Trim(',', ';').Trim();
        }
    }
}
