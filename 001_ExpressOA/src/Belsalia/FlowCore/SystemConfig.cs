/*
 * Exposes application settings. Only PageSize and MaxPages read the AppSettings section, from a
 * configuration loaded once by the static constructor; the other properties return fixed values.
 */
using System.Collections;

namespace Belsalia.FlowCore
{
    public class SystemConfig
    {
        static IConfiguration configuration;

        static SystemConfig()
        {
            // Runs once, before the first use of the type; an exception here makes every later use
            // throw TypeInitializationException.
            configuration = AppSettings.Configuration();
        }

        /// <summary>
        /// Missing keys become empty strings, which the parsers below treat as invalid.
        /// </summary>
        string settings(string strKey)
        {
            // 设置节 AppSettings 下的键，缺省为空
            return configuration["AppSettings:" + strKey] ?? "";
        }

        public string AdministratorRoleIds
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// 中断响应间隔（分钟）
        /// </summary>
        public int AjaxInterval
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Values that are missing, non-numeric, zero or negative fall back to 10: "abc", "0" and
        /// "-5" all give 10, while "25" gives 25.
        /// </summary>
        public int PageSize
        {
            get
            {
                // 未设置时与 AppPager 的缺省一致
                return int.TryParse(settings("PageSize"), out int pageSize) && pageSize > 0 ? pageSize : 10;
            }
        }

        public int MaxPages
        {
            get
            {
                // Same rule as PageSize with a fallback of 100.
                return int.TryParse(settings("MaxPages"), out int maxPages) && maxPages > 0 ? maxPages : 100;
            }
        }

        /// <summary>
        /// 是否开启附件上传
        /// </summary>
        public bool FileUploadEnable
        {
            get
            {
                return true;
            }
        }

        public System.Collections.Hashtable FuncUrlReplacer
        {
            get
            {
                return null;
            }
        }
    }
}
