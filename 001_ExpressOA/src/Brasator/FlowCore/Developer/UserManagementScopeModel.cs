/*
 * Holds a user id with a management scope type that defaults to UserOrDept, plus the scope
 * departments and users as strings.
 */
namespace Brasator.FlowCore.Developer;

public class UserManagementScopeModel
{
    public string UserId { get; set; }

    public Brasator.FlowCore.Data.ManagementScopeType ScopeType { get; set; } = Brasator.FlowCore.Data.ManagementScopeType.UserOrDept;

    public string ScopeDepartments { get; set; }

    public string ScopeUsers { get; set; }
}
