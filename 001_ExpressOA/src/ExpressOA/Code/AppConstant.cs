/*
 * Defines the fixed codes, ids and limits that the article management pages and CommonClass share,
 * plus a helper that joins a header and a code.
 */
namespace ExpressOA.Code
{
    /// <summary>
    /// 文章（通知公告、学习天地）表单的常量
    /// </summary>
    public static class AppConstant
    {
        public const int FormIdCmsPost = 7005;
        public const int FormIdAdmin = 7000;
        /// <summary>
        /// Items per page on the article lists.
        /// </summary>
        public const int pageSize = 15;

        /// <summary>
        /// 附件大小上限（MB）
        /// </summary>
        public const long MAX_ATTACH_SIZE = 20;

        /// <summary>
        /// Letter headers are joined with a code by Get_Description.
        /// </summary>
        public const string LetterHeaderBasicInfo = "BI";
        public const string LetterHeaderCMS = "CMS";
        public const string LetterHeaderFinClaim = "FC";
        /// <summary>
        /// Form codes for articles, article categories and claims.
        /// </summary>
        public const string fm_cms_post = "cms_post";
        public const string fm_cms_post_category = "cms_post_category";
        public const string fm_applyclaim = "applyclaim";
        /// <summary>
        /// Form activity names for creating and editing.
        /// </summary>
        public const string FORM_ACTIVITY_CREATE = "create";
        public const string FORM_ACTIVITY_EDIT = "edit";
        /// <summary>
        /// Y/N flag values; GetWhatsAppSendStatus always returns No.
        /// </summary>
        public const string Yes = "Y";
        public const string No = "N";
        /// <summary>
        /// Action names that Get_Approve_List joins with trailing commas.
        /// </summary>
        public const string mode_del = "del";
        public const string mode_appr = "appr";
        public const string mode_edit = "edit";

        /// <summary>
        /// 读取文章时阅读次数加一
        /// </summary>
        public const string ViewCountAdd = "Y";

        /// <summary>
        /// 待办通知
        /// </summary>
        public const string StateToDo = "todo";
        /// <summary>
        /// Code type value for public posts.
        /// </summary>
        public const string Code_Type_PublicPost = "PublicPost";

        /// <summary>
        /// 文章状态：退回修改、可编辑
        /// </summary>
        public const int FormRevise = 3;
        /// <summary>
        /// Status id that allows editing, alongside FormRevise above.
        /// </summary>
        public const int FormAllowEditStatusId = 1;

        /// <summary>
        /// 表单代码的说明
        /// </summary>
        public static string Get_Description(string strHeader, string strCode, string strExtra = "")
        {
            // Joins with a hyphen only between header and code: ("CMS", "12") gives "CMS-12", and
            // an extra of "/a" gives "CMS-12/a".
            return strHeader + "-" + strCode + strExtra;
        }
    }
}
