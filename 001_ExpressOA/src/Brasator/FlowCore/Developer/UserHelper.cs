/*
 * Answers the create interface's user checks: whether a user may start a flow, whether a user id
 * or account exists, and whether the request input is present. Neither constructor keeps any
 * state.
 */
using Microsoft.AspNetCore.Http;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建接口的用户检查：发起权限（流程的新建人员/部门，FlowTypeDao.IsNewPopedom）与代办关系
    /// </summary>
    public class UserHelper
    {
        public UserHelper()
        {
        }

        /// <summary>
        /// The HttpContext is accepted but not stored.
        /// </summary>
        public UserHelper(HttpContext httpContext)
        {
        }

        public bool canLunchFlow(Flow flow, Base_User user)
        {
            // A user with no department is refused before the permission query runs. The flow id
            // is narrowed to int for FlowTypeDao.IsNewPopedom.
            return flow != null && user != null && user.Dept.Count > 0 && FlowTypeDao.IsNewPopedom((int)flow.id, user.Id);
        }

        /// <summary>
        /// 代办关系：本程序的委托规则在转交时由页面选择，发起时没有代办人；用户存在即可（loginName 为帐号）
        /// </summary>
        public bool LoadHostingRelations(string userId, out string errInfo, out string loginName, out List<Base_User> toUsers, out List<int> hostedUsers)
        {
            // Matches either the internal Id or the account U_ID and takes the first match.
            Base_User user = new FlowPageDB().Query<Base_User>().FirstOrDefault(x => x.Id == userId || x.U_ID == userId);
            errInfo = user == null ? "用户不存在" : "";
            loginName = user?.U_ID ?? "";
            // Both out lists are always new and empty, so callers can enumerate them without null
            // checks.
            toUsers = new List<Base_User>();
            hostedUsers = new List<int>();
            return user != null;
        }

        /// <summary>
        /// 必填检查：input 为空时结果带错误；其余必填项（flowId、runName、createComment）由调用方逐项检查
        /// </summary>
        public object CheckFieldsRequired(object template, object input, string fieldName)
        {
            // template and fieldName are not used. The result is always a FlowCreateForwardResult
            // whose ErrorMessage is "" when input is not null.
            return new FlowCreateForwardResult { ErrorMessage = input == null ? "请求参数不能为空" : "" };
        }
    }
}
