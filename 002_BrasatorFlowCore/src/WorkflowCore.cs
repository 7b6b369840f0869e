using System.Data;
using System.Dynamic;
using System.Collections.Generic;
using ExpressBase;

namespace Brasator.FlowCore
{
    /// <summary>
    /// Static facade over WorkflowSql: every member forwards its arguments unchanged, so all
    /// validation, transactions and database-specific behaviour live in WorkflowSql.
    /// </summary>
    public class WorkflowCore
    {
        #region 自动编号

        /// <summary>
        /// 根据自动编号模板生成工作名称
        /// </summary>
        /// <param name="flowId">流程Id</param>
        /// <param name="createUserId">创建者Id</param>
        /// <returns>工作名称</returns>
        public static string GetRunNameByAutoNameTemplate(int flowId, string createUserId)
        {
            // Returns whatever WorkflowSql builds from the flow's auto-name template; this class
            // adds no fallback when the template is empty.
            return WorkflowSql.GetRunNameByAutoNameTemplate(flowId, createUserId);
        }


        #endregion

        #region 启动工作

        /// <summary>
        /// 新建工作
        /// </summary>
        /// <param name="runName">工作名称</param>
        /// <param name="flowId">流程Id</param>
        /// <param name="flowName">流程名称</param>
        /// <param name="beginUserId">创建者Id</param>
        /// <param name="runIp">创建IP</param>
        /// <param name="runId">工作Id</param>
        public static void StartWork(string runName, int flowId, string flowName, string beginUserId, string runIp, ref long runId)
        {
            // Default-database variant; callers pick this, StartWorkPostgreSQL or StartWorkMySQL
            // to match the configured database, since nothing here switches on the provider.
            WorkflowSql.StartWork(runName, flowId, flowName, beginUserId, runIp, ref runId);
        }

        /// <summary>
        /// PostgreSQL
        /// 新建工作
        /// </summary>
        /// <param name="runName">工作名称</param>
        /// <param name="flowId">流程Id</param>
        /// <param name="flowName">流程名称</param>
        /// <param name="beginUserId">创建者Id</param>
        /// <param name="runIp">创建IP</param>
        /// <param name="runId">工作Id</param>
        public static void StartWorkPostgreSQL(string runName, int flowId, string flowName, string beginUserId, string runIp, ref long runId)
        {
            // PostgreSQL variant of StartWork; keep its parameter list in step with the other two
            // variants so callers can swap them freely.
            WorkflowSql.StartWorkPostgreSQL(runName, flowId, flowName, beginUserId, runIp, ref runId);
        }

        /// <summary>
        /// MySQL
        /// 新建工作
        /// </summary>
        /// <param name="runName">工作名称</param>
        /// <param name="flowId">流程Id</param>
        /// <param name="flowName">流程名称</param>
        /// <param name="beginUserId">创建者Id</param>
        /// <param name="runIp">创建IP</param>
        /// <param name="runId">工作Id</param>
        public static void StartWorkMySQL(string runName, int flowId, string flowName, string beginUserId, string runIp, ref long runId)
        {
            // MySQL variant of StartWork; runId is passed by ref, so the new run's Id reaches the
            // caller only through this argument.
            WorkflowSql.StartWorkMySQL(runName, flowId, flowName, beginUserId, runIp, ref runId);
        }

        /// <summary>
        /// 确认启动工作
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">步骤Id</param>
        /// <param name="userId">操作用户Id</param>
        public static void ConfirmStartWork(long runId, int prcsId, string userId)
        {
            // Confirms a run created by StartWork; call it with the runId that StartWork returned
            // and the matching database variant.
            WorkflowSql.ConfirmStartWork(runId, prcsId, userId);
        }

        /// <summary>
        /// PostgreSQL
        /// 确认启动工作
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">步骤Id</param>
        /// <param name="userId">操作用户Id</param>
        public static void ConfirmStartWorkPostgreSQL(long runId, int prcsId, string userId)
        {
            // PostgreSQL counterpart of ConfirmStartWork; use it only after StartWorkPostgreSQL so
            // both steps hit the same database.
            WorkflowSql.ConfirmStartWorkPostgreSQL(runId, prcsId, userId);
        }

        /// <summary>
        /// MySQL
        /// 确认启动工作
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">步骤Id</param>
        /// <param name="userId">操作用户Id</param>
        public static void ConfirmStartWorkMySQL(long runId, int prcsId, string userId)
        {
            // MySQL counterpart of ConfirmStartWork; pair it with StartWorkMySQL.
            WorkflowSql.ConfirmStartWorkMySQL(runId, prcsId, userId);
        }

        /// <summary>
        /// 查询流程
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <param name="culture">当前语言</param>
        /// <returns>流程</returns>
        public static DataTable List(string userId, string culture)
        {
            // The culture is passed through so flow names can come back localized; this class does
            // not change the table.
            return WorkflowSql.List(userId, culture);
        }

        /// <summary>
        /// 最近使用的流程
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <param name="strId">流程Id串</param>
        /// <param name="minRunId">列出的最小工作Id</param>
        /// <returns>流程表</returns>
        public static DataTable Recent(string userId, string strId, long minRunId = 0)
        {
            // strId is passed through as one string of flow Ids; its separator format is defined
            // by WorkflowSql.
            return WorkflowSql.Recent(userId, strId, minRunId);
        }

        /// <summary>
        /// 当前工作
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <param name="runId">工作Id</param>
        /// <returns>流程信息</returns>
        public static DataTable GetCurrentWorkByRunId(string userId, long runId)
        {
            // Current work is checked against userId as well as runId, so a user who does not hold
            // the run may get an empty table.
            return WorkflowSql.GetCurrentWorkByRunId(userId, runId);
        }

        /// <summary>
        /// 可取回的工作
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <param name="runId">工作Id</param>
        /// <returns>流程信息</returns>
        public static DataTable GetCallbackWorkByRunId(string userId, long runId)
        {
            // Returns the steps the user may recall; pair it with RunProcessCallBack, which
            // performs the recall.
            return WorkflowSql.GetCallbackWorkByRunId(userId, runId);
        }

        /// <summary>
        /// 监控中的当前工作
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <param name="runId">工作Id</param>
        /// <returns>工作步骤表</returns>
        public static DataTable GetCurrentWorkByMonitor(string userId, long runId)
        {
            // Monitor view of the current steps; access is decided in WorkflowSql, and IsMonitor
            // gives the yes/no answer.
            return WorkflowSql.GetCurrentWorkByMonitor(userId, runId);
        }

        /// <summary>
        /// 监控判定
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="userId">用户Id</param>
        /// <returns>true-监控，false-只读</returns>
        public static bool IsMonitor(long runId, string userId)
        {
            // true means the user may monitor the run, false means read-only access.
            return WorkflowSql.IsMonitor(runId, userId);
        }

        /// <summary>
        /// 获取工作标题项
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="titleItem">标题项</param>
        /// <returns>标题内容</returns>
        public static string DisplayTitleItem(long runId, string titleItem)
        {
            // titleItem names which title field to read; the returned text comes from WorkflowSql.
            return WorkflowSql.DisplayTitleItem(runId, titleItem);
        }

        /// <summary>
        /// 移交工作
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">步骤Id</param>
        /// <param name="fromId">原经办人</param>
        /// <param name="toId">新经办人</param>
        public static void RunProcessUserChange(long runId, int prcsId, string fromId, string toId)
        {
            // Hands the step from fromId to toId for one run and step; the manager path is
            // RunProcessUserChangeByManager.
            WorkflowSql.RunProcessUserChange(runId, prcsId, fromId, toId);
        }

        /// <summary>
        /// 工作流程管理中更换经办人
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">当前步骤Id</param>
        /// <param name="fromId">原经办人</param>
        /// <param name="toId">新经办人</param>
        /// <param name="isAdministrator">管理员标记</param>
        public static void RunProcessUserChangeByManager(long runId, int prcsId, string fromId, string toId, bool isAdministrator)
        {
            // Manager variant of RunProcessUserChange; isAdministrator is passed on so WorkflowSql
            // can apply wider permissions.
            WorkflowSql.RunProcessUserChangeByManager(runId, prcsId, fromId, toId, isAdministrator);
        }

        /// <summary>
        /// 未办理者
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <returns>未办理人员表</returns>
        public static DataTable NoFinishUser(long runId)
        {
            // Lists the users who have not finished the run; recall is refused while any remain.
            return WorkflowSql.NoFinishUser(runId);
        }

        /// <summary>
        /// 取回操作
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">步骤Id</param>
        /// <param name="userId">用户Id</param>
        /// <returns>true-允许取回，false-不允许取回，有未办理者</returns>
        public static bool RunProcessCallBack(long runId, int prcsId, string userId)
        {
            // Returns false, and recalls nothing, when the step still has unfinished users.
            return WorkflowSql.RunProcessCallBack(runId, prcsId, userId);
        }

        /// <summary>
        /// 固定流程未办理者
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">步骤Id</param>
        /// <returns>工作步骤表</returns>
        public static DataTable RunProcessFixupNoFinishUser(long runId, int prcsId)
        {
            // Unfinished users of one step in a fixed flow; the free-flow path has no counterpart
            // here.
            return WorkflowSql.RunProcessFixupNoFinishUser(runId, prcsId);
        }

        /// <summary>
        /// 固定流程已转交的步骤
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="currentCulture">当前语言</param>
        /// <returns>工作步骤表</returns>
        public static DataTable RunProcessFixupPassed(long runId, string currentCulture)
        {
            // Fixed flows take a culture so step names can be localized; RunProcessFreePassed does
            // not.
            return WorkflowSql.RunProcessFixupPassed(runId, currentCulture);
        }

        /// <summary>
        /// 自由流程已转交的步骤
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <returns>工作步骤表</returns>
        public static DataTable RunProcessFreePassed(long runId)
        {
            // Forwarded steps of a free flow, with no culture argument.
            return WorkflowSql.RunProcessFreePassed(runId);
        }

        /// <summary>
        /// 经办人判定
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">步骤Id</param>
        /// <param name="userId">用户Id</param>
        /// <returns>true-经办人，false-非经办人</returns>
        public static bool IsOp(long runId, int prcsId, string userId)
        {
            // Operator check for one step; a user who handles another step of the same run gets
            // false.
            return WorkflowSql.IsOp(runId, prcsId, userId);
        }

        /// <summary>
        /// 取得下一步骤信息
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">当前步骤Id</param>
        /// <returns>步骤信息</returns>
        public static DataTable RunProcessGetInfo(long runId, int prcsId)
        {
            // prcsId is the current step; the returned row describes what follows it.
            return WorkflowSql.RunProcessGetInfo(runId, prcsId);
        }

        /// <summary>
        /// 固定流程下一步骤信息
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">当前步骤Id</param>
        /// <param name="currentCulture">当前语言</param>
        /// <returns>步骤信息</returns>
        public static DataTable RunProcessFixupNextInfo(long runId, int prcsId, string currentCulture)
        {
            // Next-step details for a fixed flow, with step names in currentCulture.
            return WorkflowSql.RunProcessFixupNextInfo(runId, prcsId, currentCulture);
        }

        /// <summary>
        /// 工作创建人
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <returns>工作步骤表</returns>
        public static DataTable CreateUser(long runId)
        {
            // The creator comes back as a step-table row, not as a single Id.
            return WorkflowSql.CreateUser(runId);
        }

        /// <summary>
        /// 转交过的步骤
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <returns>工作步骤表</returns>
        public static DataTable PassUser(long runId)
        {
            // Returns a row for each step the run has already been forwarded through.
            return WorkflowSql.PassUser(runId);
        }

        /// <summary>
        /// 按用户转交下一步办理人
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">当前步骤</param>
        /// <returns>办理人表</returns>
        public static DataTable RunProcessByUser(long runId, int prcsId)
        {
            // Candidate handlers for the next step, chosen by user; RunProcessByDept chooses by
            // department.
            return WorkflowSql.RunProcessByUser(runId, prcsId);
        }

        /// <summary>
        /// 按工作Id验证用户
        /// </summary>
        /// <param name="runId">工作ID</param>
        /// <param name="prcsId">步骤ID</param>
        /// <param name="userId">UserID</param>
        /// <returns>true 有，false 无</returns>
        public static bool RunProcessByUserVerify(long runId, int prcsId, string userId)
        {
            // true when userId is among the allowed handlers for this run and step.
            return WorkflowSql.RunProcessByUserVerify(runId, prcsId, userId);
        }

        /// <summary>
        /// 按部门转交下一步办理人
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">当前步骤</param>
        /// <returns>办理人表</returns>
        public static DataTable RunProcessByDept(long runId, int prcsId)
        {
            // Candidate handlers for the next step, chosen by department.
            return WorkflowSql.RunProcessByDept(runId, prcsId);
        }

        /// <summary>
        /// 按用户显示
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <returns>办理人表</returns>
        public static DataTable ByUser(long runId)
        {
            // Handler listing for the whole run, grouped by user.
            return WorkflowSql.ByUser(runId);
        }

        /// <summary>
        /// Returns the form items hidden from this user for this run, as one string.
        /// </summary>
        public static string HiddenItem(long runId, string userId)
        {
            return WorkflowSql.HiddenItem(runId, userId);
        }

        /// <summary>
        /// 转交操作
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">步骤Id</param>
        /// <param name="userId">操作用户ID</param>
        /// <param name="toId">接收人</param>
        /// <param name="flowPrcs">下一步骤</param>
        /// <param name="hostFlag">主办人标记</param>
        /// <param name="topFlag">主办方式标记</param>
        /// <param name="ruleUser">经办人规则</param>
        public static void RunProcessForward(long runId, int prcsId, string userId, string toId, int flowPrcs, int hostFlag, int topFlag, string ruleUser)
        {
            // Forwards from prcsId to flowPrcs; hostFlag and topFlag pick the host and hosting
            // mode, and ruleUser carries the handler rule.
            WorkflowSql.RunProcessForward(runId, prcsId, userId, toId, flowPrcs, hostFlag, topFlag, ruleUser);
        }

        /// <summary>
        /// 回退操作
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">步骤Id</param>
        /// <param name="userId">操作用户Id</param>
        /// <param name="toPrcsId">目标步骤Id</param>
        public static void RunProcessTurnBack(long runId, int prcsId, string userId, int toPrcsId)
        {
            // Returns the run from prcsId back to toPrcsId.
            WorkflowSql.RunProcessTurnBack(runId, prcsId, userId, toPrcsId);
        }

        /// <summary>
        /// 办理完毕
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">步骤Id</param>
        /// <param name="userId">经办人Id</param>
        public static void RunProcessFixupCommentDone(long runId, int prcsId, string userId)
        {
            // Marks this user's part of the step as done without forwarding the run.
            WorkflowSql.RunProcessFixupCommentDone(runId, prcsId, userId);
        }

        /// <summary>
        /// 结束操作
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">步骤Id</param>
        /// <param name="userId">用户Id</param>
        public static void RunProcessFixedStepsComplete(long runId, int prcsId, string userId)
        {
            // Ends a fixed-step flow; free flows use RunProcessFreeStepsComplete and single-step
            // flows use RunProcessOneStepComplete.
            WorkflowSql.RunProcessFixedStepsComplete(runId, prcsId, userId);
        }

        /// <summary>
        /// 自由流程结束
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">步骤Id</param>
        /// <param name="userId">用户Id</param>
        public static void RunProcessFreeStepsComplete(long runId, int prcsId, string userId)
        {
            // Ends a free-step flow; choose the method that matches the flow type.
            WorkflowSql.RunProcessFreeStepsComplete(runId, prcsId, userId);
        }

        /// <summary>
        /// 单步流程操作
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">当前工作步骤</param>
        /// <param name="userId">登录用户Id</param>
        public static void RunProcessOneStepComplete(long runId, int prcsId, string userId)
        {
            // Completes a flow that has only one step.
            WorkflowSql.RunProcessOneStepComplete(runId, prcsId, userId);
        }

        /// <summary>
        /// 公共附件信息
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="isFlowDoc">返回参数，流程文档标识,true 流程文档</param>
        /// <param name="attachmentId">返回参数，附件Id</param>
        /// <returns>附件信息表</returns>
        public static DataTable PublicAttachInfo(long runId, ref bool isFlowDoc, ref string attachmentId)
        {
            // isFlowDoc and attachmentId are outputs, so their incoming values are overwritten.
            return WorkflowSql.PublicAttachInfo(runId, ref isFlowDoc, ref attachmentId);
        }

        /// <summary>
        /// 表单
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <returns>表单信息</returns>
        public static DataTable Forms(long runId)
        {
            // Returns form rows for the run.
            return WorkflowSql.Forms(runId);
        }

        /// <summary>
        /// 明细
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <returns>工作步骤表</returns>
        public static DataTable DiagramAllRunPrcsDistinct(long runId)
        {
            // Unique step rows of the run, used for the diagram detail view.
            return WorkflowSql.DiagramAllRunPrcsDistinct(runId);
        }

        /// <summary>
        /// 明细
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <returns>步骤信息表</returns>
        public static DataTable DiagramAllRunPrcsInfo(long runId)
        {
            // Step information rows for the diagram detail view.
            return WorkflowSql.DiagramAllRunPrcsInfo(runId);
        }

        /// <summary>
        /// 查看工作流程图
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <returns>工作步骤表</returns>
        public static DataTable GetAllRunPrcs(long runId)
        {
            // All step records of the run, for drawing the diagram.
            return WorkflowSql.GetAllRunPrcs(runId);
        }

        /// <summary>
        /// 查看工作流程图
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <returns>意见记录表</returns>
        public static DataTable GetAllRunComment(long runId)
        {
            // All comment records of the run, shown with the diagram.
            return WorkflowSql.GetAllRunComment(runId);
        }

        /// <summary>
        /// 查阅判定
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="userId">用户ID</param>
        /// <returns>true 可以查阅，false 不能查阅</returns>
        public static bool IsView(long runId, string userId)
        {
            // Read permission, which is separate from IsOp, the permission to handle a step.
            return WorkflowSql.IsView(runId, userId);
        }

        /// <summary>
        /// 查看工作流程监控
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <returns>工作步骤表</returns>
        public static DataTable Monitor(string userId)
        {
            // Runs this user may monitor.
            return WorkflowSql.Monitor(userId);
        }

        /// <summary>
        /// 工作流程管理的转交
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">当前步骤Id</param>
        /// <param name="userId">操作用户Id</param>
        /// <param name="toId">接收人Id</param>
        /// <param name="flowPrcs">下一步骤</param>
        /// <param name="hostFlag">主办人标记</param>
        /// <param name="topFlag">主办方式标记</param>
        /// <param name="ruleUser">经办人规则</param>
        /// <param name="isAdministrator">管理员标记</param>
        public static void RunProcessForwardByManager(long runId, int prcsId, string userId, string toId, int flowPrcs, int hostFlag, int topFlag, string ruleUser, bool isAdministrator)
        {
            // Manager forward; the same as RunProcessForward plus isAdministrator.
            WorkflowSql.RunProcessForwardByManager(runId, prcsId, userId, toId, flowPrcs, hostFlag, topFlag, ruleUser, isAdministrator);
        }

        /// <summary>
        /// 工作流程管理的结束
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">当前步骤Id</param>
        /// <param name="userId">操作用户Id</param>
        public static void RunProcessFixedStepsCompleteByManager(long runId, int prcsId, string userId)
        {
            // Manager ending of a fixed-step flow.
            WorkflowSql.RunProcessFixedStepsCompleteByManager(runId, prcsId, userId);
        }

        /// <summary>
        /// 工作流程管理的自由流程结束
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="prcsId">当前步骤Id</param>
        /// <param name="userId">操作用户Id</param>
        public static void RunProcessFreeStepsCompleteByManager(long runId, int prcsId, string userId)
        {
            // Manager ending of a free-step flow.
            WorkflowSql.RunProcessFreeStepsCompleteByManager(runId, prcsId, userId);
        }

        /// <summary>
        /// 我的工作
        /// </summary>
        /// <param name="pageSize">页面大小</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="isCountNumber">是否统计总数</param>
        /// <param name="userId">用户ID</param>
        /// <returns>工作列表</returns>
        public static DataTable MyWork(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // Paged list of the user's own work; isCountNumber asks for the total count instead of
            // a page. pageIndex is passed through unchanged, so its base is whatever WorkflowSql
            // expects.
            return WorkflowSql.MyWork(pageSize, pageIndex, isCountNumber, userId);
        }

        /// <summary>
        /// PostgreSQL
        /// 我的工作
        /// </summary>
        /// <param name="pageSize">页面大小</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="isCountNumber">是否统计总数</param>
        /// <param name="userId">用户ID</param>
        /// <returns>工作列表</returns>
        public static DataTable MyWorkPostgreSQL(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // PostgreSQL variant of MyWork; use the same paging values as the default variant.
            return WorkflowSql.MyWorkPostgreSQL(pageSize, pageIndex, isCountNumber, userId);
        }

        /// <summary>
        /// MySQL
        /// 我的工作
        /// </summary>
        /// <param name="pageSize">页面大小</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="isCountNumber">是否统计总数</param>
        /// <param name="userId">用户ID</param>
        /// <returns>工作列表</returns>
        public static DataTable MyWorkMySQL(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // MySQL variant of MyWork.
            return WorkflowSql.MyWorkMySQL(pageSize, pageIndex, isCountNumber, userId);
        }
        #endregion

        #region 调用

        /// <summary>
        /// 格式化：数字类型、日期时间类型处理
        /// </summary>
        /// <param name="strValue">字符串值</param>
        /// <param name="datetimeFormat">日期时间类型格式化字符串</param>
        /// <param name="numericFormat">数字类型格式化字符串</param>
        /// <param name="currentCulture">当前语言</param>
        /// <returns>格式化后的值</returns>
        public static string PrintFormat(string strValue, string datetimeFormat, string numericFormat, System.Globalization.CultureInfo currentCulture)
        {
            // Formats numeric and date/time strings with currentCulture; the rules live in
            // TextPrintFormat.
            return TextPrintFormat.PrintFormat(strValue, datetimeFormat, numericFormat, currentCulture);
        }

        #endregion
    }
}
