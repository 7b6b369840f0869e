/*
 * Looks up a feature's menu options in the system parameter row named CMS_MENU_ plus the feature,
 * and checks for an exact comma-separated entry. The section overload builds an "option:section"
 * entry and reuses the same lookup.
 */
namespace ZalvaDex.Common
{
    /// <summary>
    /// 功能的菜单选项
    /// </summary>
    public static class menu
    {
        /// <summary>
        /// 功能是否设有该选项（系统参数 CMS_MENU_{功能} 中逗号分隔的选项，如 wysiwyg）
        /// </summary>
        public static bool Have(emCmsType type, string strOption)
        {
            // Concatenating the enum inserts its member name, so emCmsType.post queries the row
            // CMS_MENU_post.
            string strOptions = Convert.ToString(Brasator.FlowCore.Data.SqlHelper.ExecuteScalar(GVariable.strOaDbConnection, CommandType.Text,
                "SELECT para_value FROM org_sys_para WHERE para_name = @para_name", new Microsoft.Data.SqlClient.SqlParameter("@para_name", "CMS_MENU_" + type)));
            // Entries are trimmed before comparing, so "a, wysiwyg" still contains "wysiwyg".
            return strOptions.Split(',', StringSplitOptions.TrimEntries).Contains(strOption);
        }

        /// <summary>
        /// 功能的某个栏目是否设有该选项
        /// </summary>
        public static bool Have(emCmsType type, string strOption, string strSection)
        {
            return Have(type, strOption + ":" + strSection);
        }
    }
}
