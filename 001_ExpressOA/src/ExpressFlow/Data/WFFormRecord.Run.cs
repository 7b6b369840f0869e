/*
 * Fills a WFFormRecord for a running flow. After checking that the user started or handled the
 * run, LoadRun takes the run's flow, that flow's first form, the saved field values as one JSON
 * object, the file directory ids, and the reflected signatures in sign_id order. Sign, SignData
 * and SignImageData are reset on each successful load, so one record can be loaded again. Sign and
 * SignData are filled together, so index i of both describes the same signature.
 */
using System.Globalization;
using Brasator.FlowCore;
using ExpressFlow.Shared.Objects;
using ExpressOA.Code;
using ExpressOA.Data;
using ExpressOA.Pages.users;
using Newtonsoft.Json.Linq;

namespace ExpressFlow.Data
{
    /// <summary>
    /// 运行中的表单：流程（org_flow_run）的表单数据（org_flow_run_data，JSON：字段 → 值）、文件目录与签章
    /// </summary>
    public partial class WFFormRecord
    {
        /// <summary>
        /// 文件目录：应用（flow）/ 流程类型 / 流程
        /// </summary>
        public string WFAppDirId;

        /// <summary>
        /// Set by LoadRun to the run's flow_id as text.
        /// </summary>
        public string WFFormDirId;

        /// <summary>
        /// Set by LoadRun to the run id as text.
        /// </summary>
        public string WFFormFileId;

        /// <summary>
        /// 第一个签章的图片（PNG；没有签章时为 null）
        /// </summary>
        public byte[] SignImageData;

        /// <summary>
        /// 流程当前的签章的签章人，按签章的先后
        /// </summary>
        public WFItemList<ExpressFlow.Shared.Sign> Sign = new WFItemList<ExpressFlow.Shared.Sign>();

        /// <summary>
        /// 流程当前的签章的签章时间（yyyy-MM-dd HH:mm:ss），按签章的先后
        /// </summary>
        public WFItemList<string> SignData = new WFItemList<string>();

        /// <summary>
        /// 该用户（org_user.id）是否为流程的发起人或经办人
        /// </summary>
        public static bool IsParticipant(long runId, long userId)
        {
            // The user id is compared as text with begin_user and each step's user_id, so 42 is
            // matched as "42"; any returned row means a participant.
            return Funs.DB.ExecuteScalar("SELECT 1 FROM org_flow_run r WHERE r.run_id = @0 AND (r.begin_user = @1"
                + " OR EXISTS (SELECT 1 FROM org_flow_run_prcs p WHERE p.run_id = r.run_id AND p.user_id = @1))", runId, userId.ToString()) != null;
        }

        /// <summary>
        /// 读出流程的表单（流程类型的表单 1）、表单数据与签章；没有该流程或该用户不是其发起人、经办人时返回 false
        /// </summary>
        internal bool LoadRun(long runId, LoginUser user)
        {
            // A rejected call returns before any member is changed, so earlier contents stay.
            if (!user.Exists || !IsParticipant(runId, user.Id))
            {
                return false;
            }
            int intFlowId = Convert.ToInt32(Funs.DB.ExecuteScalar("SELECT flow_id FROM org_flow_run WHERE run_id = @0", runId));
            this.FlowRecord = new MDFlowRecord { flow_id = intFlowId };
            // Only the flow's first form is used.
            this.FormDesignRecord = FlowFormItems.FormsOfFlow(intFlowId)[0];
            this.FormCultureRecord = this.FormDesignRecord == null ? new MDFormCultureRecord() : MDFormCultureRecord.From(this.FormDesignRecord);
            JObject objItemData = new JObject();
            foreach (DataRow dr in FlowRunDataDao.SelectByRunId(runId).Rows)
            {
                // Each value goes in as a JSON string, so nested values stay as text; rows (a,"1")
                // and (b,"x") give {"a":"1","b":"x"}, and a repeated item_id keeps its last value.
                objItemData[Convert.ToString(dr["item_id"])] = Convert.ToString(dr["item_data"]);
            }
            this.ExtendedItemData = objItemData.ToString(Formatting.None);
            this.WFAppDirId = "flow";
            this.WFFormDirId = intFlowId.ToString();
            this.WFFormFileId = runId.ToString();

            // Cleared first, so signatures from an earlier load do not mix with this run's.
            this.Sign.Clear();
            this.SignData.Clear();
            this.SignImageData = null;
            // Only reflected signatures are read; the LEFT JOIN keeps signatures whose user is not
            // in org_user, and those get an empty name and position.
            DataTable dtbSign = Funs.DB.ToDataTable("SELECT s.sign_data, s.sign_time, s.user_type, u.user_name, u.position FROM org_flow_sign s"
                + " LEFT JOIN org_user u ON u.id::text = s.user_id WHERE s.run_id = @0 AND s.reflected ORDER BY s.sign_id", runId);
            foreach (DataRow dr in dtbSign.Rows)
            {
                // ??= keeps the first image found; later rows are only tried while it is still
                // null.
                this.SignImageData ??= ESignDTO.ImageOf(dr["sign_data"]);
                this.Sign.Add(new ExpressFlow.Shared.Sign
                {
                    user_name = Convert.ToString(dr["user_name"]),
                    user_leader_title = Convert.ToString(dr["position"]),
                    user_type = Convert.ToString(dr["user_type"])
                });
                // Formatted with the invariant culture so the text does not depend on the server's
                // settings.
                this.SignData.Add(Convert.ToDateTime(dr["sign_time"]).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            }
            return true;
        }
    }
}
