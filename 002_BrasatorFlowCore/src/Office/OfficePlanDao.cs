using System.Data;

namespace Brasator.FlowCore.Office;

/// <summary>
/// 工作计划表
/// </summary>
public class OfficePlanDao
{
    /// <summary>
    /// 查询，用户是否有显示的权利
    /// 1:计划创建人,负责人，为参与人
    /// 2:计划关联的团队的成员
    /// </summary>
    /// <param name="userId">用户Id</param>
    public static DataTable Home(string userId)
    {
        // The user id is not used here, and this method always returns null rather than a table.
        // Callers must check for null before reading rows.
        return null;
    }

    /// <summary>
    /// 添加工作计划
    /// </summary>
    /// <param name="data">工作计划数据域类</param>
    public static void Insert(OfficePlanData data)
    {
        
    }

    /// <summary>
    /// 修改工作计划
    /// </summary>
    /// <param name="data">工作计划数据域类</param>
    public static void Update(OfficePlanData data)
    {
        
    }

    /// <summary>
    /// 更新附件列表
    /// </summary>
    public static void UpdateFileAttachmentId(long planId, string fileAttachmentId)
    {
        
    }

    /// <summary>
    /// 根据planId查询工作计划信息
    /// </summary>
    /// <param name="planId">工作计划自增Id</param>
    /// <param name="userId">用户Id</param>
    public static DataTable SelectByPlanId(long planId, string userId)
    {
        // Always returns null, even for a plan id that exists. Callers must not assume a row is
        // found.
        return null;
    }

    /// <summary>
    /// 根据planId删除工作计划
    /// </summary>
    /// <param name="planId">工作计划自增Id</param>
    public static void Delete(long planId)
    {
        
    }


    /// <summary>
    /// 查询上一次的进度
    /// </summary>
    public string SelectLastProgress(long planId, string userId)
    {
        // This is an instance method, unlike the static members of this class, so it needs an
        // OfficePlanDao object. It always returns null, so a caller must choose its own value when
        // no earlier progress is given.
        return null;
    }

    /// <summary>
    /// 分页查询
    /// </summary>
    /// <param name="pageSize">每页显示多少条记录</param>
    /// <param name="pageIndex">当前第几页</param>
    /// <param name="isCountNumber">是否统计总数</param>
    /// <param name="userId">用户Id</param>
    public static DataTable SelectPaged(long pageSize, long pageIndex,
    bool isCountNumber, string userId)
    {
        // Always returns null whatever the page size, page index or count flag. Callers must check
        // for null before reading rows.
        return null;
    }


    /// <summary>
    /// Takes the same four arguments as SelectPaged, so the caller can pick the method by database
    /// type without changing the call.
    /// </summary>
    public static DataTable SelectPagedPostgreSQL(long pageSize, long pageIndex,
    bool isCountNumber, string userId)
    {
        // Always returns null, the same as the SQL Server method.
        return null;
    }

    /// <summary>
    /// Takes the same arguments as SelectPaged and SelectPagedPostgreSQL.
    /// </summary>
    public static DataTable SelectPagedMySQL(long pageSize, long pageIndex, 
    bool isCountNumber, string userId)
    {
        // Always returns null, so results match across all three database methods.
        return null;
    }
}
