/*
 * Holds interface-wide settings. One constructor writes the current user and department into the
 * static REST_InterfaceGlobal and blanks language and duties. The other only records a module
 * name. Lang_Code reads the default language from configuration.
 */
using Brasator.FlowCore.Code;

namespace GMF
{
    /// <summary>
    /// 接口数据层的全局设置：当前用户（REST_InterfaceGlobal）、所用模块与缺省语言
    /// </summary>
    public class GMFGlobal
    {
        /// <summary>
        /// 设定当前用户帐号与部门（空串为清空，之后由调用方逐项设置）
        /// </summary>
        public GMFGlobal(string userCode, string deptCode)
        {
            REST_InterfaceGlobal.user_code = userCode;
            REST_InterfaceGlobal.dept_code = deptCode;
            // Language and duties are reset here, so values left in the shared static fields by an
            // earlier user do not carry over.
            REST_InterfaceGlobal.lang_code = "";
            REST_InterfaceGlobal.duties_code = "";
        }

        /// <summary>
        /// 设定所用的模块（GMFSystem 的模块名）
        /// </summary>
        public GMFGlobal(string module, bool isWeb)
        {
            Module = module;
        }

        /// <summary>
        /// 所用的模块
        /// </summary>
        public string Module { get; }

        /// <summary>
        /// 用户没有语言设置时的缺省语言（设置 SsoConfig:Lang_Code：KOREAN、CHINESE 或 ENGLISH，缺省 CHINESE）
        /// </summary>
        public static string Lang_Code
        {
            get
            {
                string strLangCode = global::FlowCore.DbConfig.Configuration?["SsoConfig:Lang_Code"];
                // A missing configuration object, missing key or empty value all fall back to
                // CHINESE.
                return string.IsNullOrEmpty(strLangCode) ? "CHINESE" : strLangCode;
            }
        }
    }
}
