/*
 * Keeps per-request state for the archive and signing pages in HttpContext.Items, so it ends with
 * the request. SelectFrmRun and SelectFrmProcedure load rows into Items, and Run and Procedure
 * read them back. SelectBarCode relies on SelectFrmRun having run earlier in the same request;
 * otherwise Run is null and it reports a missing work. BackToProcedure stores its message both in
 * Items for the current page and in the session, where LastBackMessage reads it on a later
 * request. Outside an HTTP request the loaders still query the database but keep nothing.
 */
using Brasator.FlowCore.Data;
using ExpressOA.Code;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace ExpressOA
{
    /// <summary>
    /// 归档、签名页面的流程操作：读取当前工作及其步骤，返回流程时的提示，条码，签章
    /// </summary>
    public static class flow_method
    {
        /// <summary>
        /// 本请求中返回流程时的提示（页面显示）
        /// </summary>
        public static string BackMessage
        {
            get
            {
                // The message stays empty until BackToProcedure is called in this request.
                return Context.HttpContext?.Items["flow_method.BackMessage"] as string ?? "";
            }
        }

        /// <summary>
        /// 本请求读取的工作（org_flow_run 的行；没有时为 null）
        /// </summary>
        public static DataRow Run
        {
            get
            {
                // Null means either not yet loaded or loaded but missing; callers cannot tell the
                // two apart.
                return Context.HttpContext?.Items["flow_method.Run"] as DataRow;
            }
        }

        /// <summary>
        /// 本请求读取的工作当前步骤（org_flow_run_prcs 中步骤号最大的行；没有时为 null）
        /// </summary>
        public static DataRow Procedure
        {
            get
            {
                return Context.HttpContext?.Items["flow_method.Procedure"] as DataRow;
            }
        }

        /// <summary>
        /// 停止当前操作，带提示返回流程
        /// </summary>
        public static void BackToProcedure(string msg)
        {
            // This only records the message; it neither ends the request nor throws, so callers
            // must stop on their own, as SelectBarCode does through go.
            if (Context.HttpContext != null)
            {
                Context.HttpContext.Items["flow_method.BackMessage"] = msg;
                // A null message stays null in Items, which BackMessage shows as "", and is stored
                // as "" in the session.
                Context.HttpContext.Session.SetString("flow_method.BackMessage", msg ?? "");
            }
        }

        /// <summary>
        /// 本用户最近一次返回流程时的提示（归档错误页显示）
        /// </summary>
        public static string LastBackMessage
        {
            get
            {
                return Context.HttpContext?.Session.GetString("flow_method.BackMessage") ?? "";
            }
        }

        /// <summary>
        /// 读取工作的当前步骤
        /// </summary>
        public static void SelectFrmProcedure(long runId)
        {
            DataTable table = SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text,
                "SELECT * FROM org_flow_run_prcs WHERE run_id = @run_id ORDER BY prcs_id DESC, id DESC LIMIT 1", new SqlParameter("@run_id", runId)).Tables[0];
            if (Context.HttpContext != null)
                Context.HttpContext.Items["flow_method.Procedure"] = table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        /// <summary>
        /// 读取工作
        /// </summary>
        public static void SelectFrmRun(long runId)
        {
            DataTable table = SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text,
                "SELECT * FROM org_flow_run WHERE run_id = @run_id", new SqlParameter("@run_id", runId)).Tables[0];
            if (Context.HttpContext != null)
                Context.HttpContext.Items["flow_method.Run"] = table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        /// <summary>
        /// 工作的条码文字（工作编号）；工作不存在时为空字符串
        /// </summary>
        public static string BarCode(long runId)
        {
            // Ids of zero or below return "" without a query. Otherwise the run_id is read back,
            // so the result is non-empty only when the row exists.
            object value = runId <= 0 ? null : SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "SELECT run_id FROM org_flow_run WHERE run_id = @run_id", new SqlParameter("@run_id", runId));
            return value == null || value == DBNull.Value ? "" : Convert.ToString(value);
        }

        /// <summary>
        /// 取已读取工作（SelectFrmRun）的条码；工作不存在时带提示返回流程，go 为 false
        /// </summary>
        public static void SelectBarCode(ref bool go)
        {
            if (Run == null)
            {
                BackToProcedure("工作不存在或已删除");
                go = false;
                return;
            }
            // This sets the request-scoped barcode, which strBarCodeString then returns without
            // querying again.
            flow_attach.strBarCodeString = Convert.ToString(Run["run_id"]);
            go = true;
        }

        /// <summary>
        /// 手写签名文档的签章：签名人与签章图片，供正文文档插入
        /// </summary>
        public static Word5.Stamp RefreshHandSignToStamp(Word5 objwordhandsign, string picname)
        {
            // The stamp copies the signer and the Content collected so far; later changes to the
            // Word5 object do not reach it.
            return new Word5.Stamp { SignPersonName = objwordhandsign.SignPersonName, PictureFile = picname, Content = objwordhandsign.Content };
        }
    }
}
