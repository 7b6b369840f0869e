/*
 * Resolves comma-separated user or department ids to display names through StringHelper, passing
 * the current UI culture name so the names follow the request's language.
 */
using System.Globalization;
using Brasator.FlowCore;

namespace VDMS.Workflow.Library
{
    /// <summary>
    /// 编号组（以逗号分隔的 org_user.id、org_department.dept_id）对应的名称：转给 Brasator.FlowCore.StringHelper
    /// </summary>
    public static class GetNames
    {
        /// <summary>
        /// 部门名称，以逗号分隔
        /// </summary>
        public static string GetDeptNames(string deptIds)
        {
            return StringHelper.GetDeptNames(deptIds, CultureInfo.CurrentUICulture.Name);
        }

        /// <summary>
        /// 一个用户的姓名
        /// </summary>
        public static string GetUserName(string userId)
        {
            return StringHelper.GetUserNames(userId, CultureInfo.CurrentUICulture.Name);
        }

        /// <summary>
        /// 用户姓名，以逗号分隔；strTitle 不为空时加在前面（如 "领导：张三,李四"）
        /// </summary>
        public static string GetUserNames(string strTitle, string userIds)
        {
            string strNames = StringHelper.GetUserNames(userIds, CultureInfo.CurrentUICulture.Name);
            // The title is added only when both it and the names are non-empty, so an id list that
            // resolves to nothing returns the bare empty result, not "title：".
            return string.IsNullOrEmpty(strTitle) || string.IsNullOrEmpty(strNames) ? strNames : strTitle + "：" + strNames;
        }
    }
}
