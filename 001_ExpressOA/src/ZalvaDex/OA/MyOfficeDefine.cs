/*
 * Function codes and privilege suffixes that Fun.isUserPrivMgmt joins as module_priv, for example
 * office_cms plus reply_add gives office_cms_reply_add.
 */
namespace ZalvaDex.OA
{
    /// <summary>
    /// 办公模块的代码（功能代码 org_function.func_code）与权限名
    /// </summary>
    public static class MyOfficeDefine
    {
        /// <summary>
        /// 公告
        /// </summary>
        public const string OFFICE_ANNT = "office_ancmt";
        /// <summary>
        /// 管理模块（上传目录的第一级）
        /// </summary>
        public const string MODULE_MGMT = "mgmt";
        /// <summary>
        /// These privilege names are appended to a module code after an underscore.
        /// </summary>
        public const string PRIV_UPDATE = "update";
        public const string PRIV_DELETE = "delete";
        /// <summary>
        /// Function code of the article module.
        /// </summary>
        public const string OFFICE_CMS = "office_cms";
        public const string PRIV_ADD = "add";
        public const string PRIV_QUERY = "query";
        public const string PRIV_REPLY_ADD = "reply_add";
        public const string PRIV_REPLY_DELETE = "reply_delete";
        /// <summary>
        /// 文章类别名称，下标为类别编号（org_cms_type.type_id）
        /// </summary>
        public static readonly CmsTypeNames OFFICE_CMS_TYPE = new CmsTypeNames();

        /// <summary>
        /// 按类别编号取类别名称
        /// </summary>
        public class CmsTypeNames
        {
            /// <summary>
            /// Each index lookup calls CmsPosts.TypeName, so OFFICE_CMS_TYPE[typeId] reads like an
            /// array but computes the name on every access.
            /// </summary>
            public string this[int typeId] => ExpressOA.Models.CmsPosts.TypeName(typeId);
        }
    }
}
