using Brasator.FlowCore.Data;
using Microsoft.Data.SqlClient;

namespace ExpressOA.Base
{
    /// <summary>
    /// 用户（表 org_user，编号为 org_user.id）；列名为旧页面所用的 f 前缀名
    /// </summary>
    public class User
    {
        /// <summary>
        /// 当前用户（org_user.id）
        /// </summary>
        private readonly long _userId;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="userId">当前用户编号</param>
        public User(long userId)
        {
            _userId = userId;
        }

        /// <summary>
        /// 用户信息（列 fid 编号, fname 姓名, fdeptid 部门编号）
        /// </summary>
        public DataTable GetCurrent(long userId)
        {
            return SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT id AS fid, user_name AS fname, dept_id AS fdeptid FROM org_user WHERE id = @id", new SqlParameter("@id", userId)).Tables[0];
        }

        /// <summary>
        /// 编号组（以逗号分隔）中用户的姓名，以逗号分隔；strTitle 不为空时加在前面（如 "领导：张三,李四"）
        /// </summary>
        public string GetNames(string strTitle, string userIds)
        {
            return VDMS.Workflow.Library.GetNames.GetUserNames(strTitle, userIds);
        }

        /// <summary>
        /// 对当前用户的称呼：给出的称呼（ClaimsPrincipal.GetTitle()），没有时为当前用户的姓名
        /// </summary>
        public string GetTitleName(string title)
        {
            if (!string.IsNullOrEmpty(title))
            {
                return title;
            }
            DataTable dtbUser = GetCurrent(_userId);
            return dtbUser.Rows.Count > 0 ? Convert.ToString(dtbUser.Rows[0]["fname"]) : "";
        }
    }
}
