/*
 * Links a string UserId to a management scope identified by ScopeId and typed by ScopeType.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brasator.FlowCore.Data
{
    /// <summary>
    /// 用户管理范围数据
    /// </summary>
    public class UserManagementScopeData
    {
        public int ScopeId { get; set; }

        public string UserId { get; set; }

        public ManagementScopeType ScopeType { get; set; }

        /// <summary>
        /// Scope departments, users and roles are each kept here as one unparsed string.
        /// </summary>
        public string ScopeDepartments { get; set; }

        public string ScopeUsers { get; set; }

        public string ScopeRoles { get; set; }
    }
}
