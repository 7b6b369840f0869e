/*
 * Reads FlowForm:FormCentimeter on every access, parsed with invariant culture so "2.5" works
 * under any server locale. Missing configuration, an empty value or unparsable text falls back to
 * 2.54.
 */
using FlowCore;

namespace ExpressOA.Code
{
    /// <summary>
    /// 表单的配置（设置 FlowForm:*）
    /// </summary>
    public static class _Configures
    {
        /// <summary>
        /// 自定义页边距的缺省值（厘米，设置 FlowForm:FormCentimeter，缺省 2.54）
        /// </summary>
        public static decimal FormCentimeter
        {
            get
            {
                return decimal.TryParse(DbConfig.Configuration?["FlowForm:FormCentimeter"], System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture, out decimal decValue) ? decValue : 2.54m;
            }
        }
    }
}
