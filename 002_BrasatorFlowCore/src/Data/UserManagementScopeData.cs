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
        /// The scope lists are plain strings whose separator is not defined here; they only matter
        /// when ScopeType is 指定范围.
        /// </summary>
        public string ScopeDepartments { get; set; }

        public string ScopeUsers { get; set; }

        public string ScopeRoles { get; set; }
    }

    /// <summary>
    /// Values rely on declaration order, 全部机构 = 0, 单一机构 = 1, 指定范围 = 2, so reordering would change
    /// stored meanings.
    /// </summary>
    public enum ManagementScopeType
    {
        /// <summary>
        /// 全部组织机构
        /// </summary>
        全部机构,
        /// <summary>
        /// 单一组织机构
        /// </summary>
        单一机构,
        /// <summary>
        /// 仅限指定
        /// </summary>
        指定范围
    }
}
