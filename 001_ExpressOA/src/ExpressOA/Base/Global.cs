using Brasator.FlowCore.Data;
using Microsoft.Data.SqlClient;

namespace ExpressOA.Base
{
    /// <summary>
    /// 全局方法
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// 密码有效期检查：超过 account_lockrule 的 SEC_PWD_AGE 天数未修改的密码清除修改时间，用户须重新修改
        /// </summary>
        public static void CheckPassValidity(int userId)
        {
            SqlHelper.ExecuteNonQuery(Common.InitConnectString(), CommandType.Text,
                "UPDATE org_user SET last_change_pass = NULL WHERE id = @id AND last_change_pass < now() - make_interval(days => " +
                "(SELECT lock_rule_value::int FROM account_lockrule WHERE lock_rule_keyno = 'SEC_PWD_AGE' AND lock_rule_flag = 'Y'))",
                new SqlParameter("@id", userId));
        }
    }
}
