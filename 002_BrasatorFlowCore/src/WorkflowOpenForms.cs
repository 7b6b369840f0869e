/*
 * Holds one form opened by its random string, plus the run step it belongs to. OnGetForms fills
 * the public fields from the first row that WorkflowOpenFormImage.ConvertToObject loads for that
 * string, and sets HaveForms only when such a row exists. When no row exists, the fields keep what
 * they already held, which for a new instance is false, 0 and null. The static methods pass their
 * arguments straight to WorkflowOpenFormsSql, or to WorkflowSql for IsExist, and return its result
 * or ref values unchanged.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using ExpressBase;

namespace Brasator.FlowCore
{
    public class WorkflowOpenForms
    {
        /// <summary>
        /// Set to true only by OnGetForms after it finds a row; nothing in this class sets it back
        /// to false.
        /// </summary>
        public bool HaveForms;
        /// <summary>
        /// True only when the allowattach column reads exactly "1".
        /// </summary>
        public bool AllowAttach;
        public ArrayList ErrorList;
        public string VerifyType;
        public string FormsPassword;
        public string FormsTitle;
        public string HtmlSource;
        public string FormScript;
        public string CssHtml;

        // 表单相关的工作信息
        public int FormsId;
        /// <summary>
        /// RunId through CheckboxList are copied from columns of the same loaded row, so they all
        /// describe one run step.
        /// </summary>
        public long RunId;
        public int FlowId;
        public string FlowName;
        public int PrcsId;
        public string PrcsName;
        public int FlowPrcs;
        public string FormsBeginUser;
        public string PrcsItemIds;
        public string CheckboxList;

        /// <summary>
        /// 是否含有富文本编辑器
        /// </summary>
        public bool IsHaveRichtext;

        /// <summary>
        /// 判断一个随机串，打开表单中的数据是否存在
        /// </summary>
        /// <param name="strFormsRandom">没有编码的表单随机串</param>
        /// <param name="strHostName">获取服务器名称</param>
        /// <returns>true页面正常浏览，false页面提示不存在</returns>
        public static bool IsExist(string strFormsRandom, string strHostName)
        {
            return WorkflowSql.IsExist(strFormsRandom, strHostName);
        }

        /// <summary>
        /// 获取开放表单信息
        /// </summary>
        /// <param name="strFormsRandom">表单随机串</param>
        /// <param name="isMobile">是否移动端</param>
        public void OnGetForms(string strFormsRandom, bool isMobile = false)
        {
            WorkflowOpenFormImage imageData = new WorkflowOpenFormImage();
            // ConvertToObject loads the data for the string into imageData.tableData. A null table
            // or an empty one means there is no form, and the method returns without touching any
            // field.
            imageData.ConvertToObject(strFormsRandom);
            if (imageData.tableData == null || imageData.tableData.Rows.Count <= 0)
            {
                return;
            }
            HaveForms = true;
            DataRow rowData = imageData.tableData.Rows[0];
            // Each numeric column is parsed from its text, and DBNull, empty or non-numeric text
            // gives 0 instead of throwing. Example: forms_id '57' gives 57, and '' gives 0.
            FormsId = Int32.TryParse(rowData["forms_id"].ToString(), out int fId) ? fId : 0;
            RunId = Int64.TryParse(rowData["run_id"].ToString(), out long runId) ? runId : 0;
            FlowId = Int32.TryParse(rowData["flow_id"].ToString(), out int flowId) ? flowId : 0;
            // Text columns use ToString, so a DBNull cell becomes an empty string. A column name
            // missing from the table makes the DataRow indexer throw ArgumentException.
            FlowName = rowData["flow_name"].ToString();
            PrcsId = Int32.TryParse(rowData["prcs_id"].ToString(), out int prcsId) ? prcsId : 0;
            PrcsName = rowData["prcs_name"].ToString();
            FlowPrcs = Int32.TryParse(rowData["flow_prcs"].ToString(), out int flowPrcs) ? flowPrcs : 0;
            VerifyType = rowData["verifytype"].ToString();
            FormsTitle = rowData["tempformtitle"].ToString();
            HtmlSource = rowData["htmlsource"].ToString();
            FormsBeginUser = rowData["beginuserid"].ToString();
            PrcsItemIds = rowData["itemids"].ToString();
            CheckboxList = rowData["checkboxslist"].ToString();
            FormScript = rowData["display_script"].ToString();
            // Any other text, such as "0", "", "true" or "1 ", leaves AllowAttach false.
            AllowAttach = rowData["allowattach"].ToString() == "1";
            FormsPassword = rowData["forms_password"].ToString();
            CssHtml = rowData["cssstyle"].ToString();
        }

        /// <summary>
        /// 安全验证
        /// </summary>
        /// <param name="strMobile">用户输入手机号码</param>
        /// <param name="strRealIp">请求IP</param>
        /// <param name="strError">返回错误提示</param>
        /// <returns>true成功，false错误提示strError</returns>
        public static bool SecValidate(string strMobile, string strRealIp, ref string strError)
        {
            return WorkflowOpenFormsSql.SecValidate(strMobile, strRealIp, ref strError);
        }

        /// <summary>
        /// 填写表单中的内容
        /// </summary>
        /// <param name="runId">工作ID</param>
        /// <param name="intPrcsId">步骤ID</param>
        /// <param name="intFlowPrcs">流程步骤标记</param>
        /// <param name="strMobile">手机号码</param>
        /// <param name="strAttachmentId">附件串</param>
        public static void SubmitForm(long runId, int intPrcsId, int intFlowPrcs, string strMobile, string strAttachmentId)
        {
            WorkflowOpenFormsSql.SubmitForm(runId, intPrcsId, intFlowPrcs, strMobile, strAttachmentId);
        }

        /// <summary>
        /// 根据流程生成表单号！
        /// </summary>
        /// <param name="intProcessId">流程ID</param>
        /// <param name="strFormsRandom">返回随机串</param>
        /// <param name="strPassword">返回随机密码</param>
        public static void MakeProcessRandomShortCode(int intProcessId, ref string strFormsRandom, ref string strPassword)
        {
            WorkflowOpenFormsSql.MakeProcessRandomShortCode(intProcessId, ref strFormsRandom, ref strPassword);
        }

        /// <summary>
        /// 判断是否为系统保留的WEB路径
        /// </summary>
        /// <param name="webpath">字符串</param>
        /// <returns>true是系统保留的WEB路径，false是不可以用的Web路径</returns>
        public static bool IsReservedWebPath(string webpath)
        {
            return WorkflowOpenFormsSql.IsReservedWebPath(webpath);
        }

        /// <summary>
        /// 生成表单随机串CODE
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="intPrcsId">步骤Id</param>
        /// <param name="strFormsRandom">返回表单随机串</param>
        /// <param name="strFormsPassword">返回表单密码</param>
        public static void MakeRunPrcsRandom(long runId, int intPrcsId, ref string strFormsRandom, ref string strFormsPassword)
        {
            WorkflowOpenFormsSql.MakeRunPrcsRandom(runId, intPrcsId, ref strFormsRandom, ref strFormsPassword);
        }

        /// <summary>
        /// 工作流程管理当前表单
        /// </summary>
        /// <returns>表单信息</returns>
        public static DataTable SelectCollectByManager()
        {
            return WorkflowOpenFormsSql.SelectCollectByManager();
        }

        /// <summary>
        /// 工作流程管理起始表单
        /// </summary>
        /// <returns>表单信息</returns>
        public static DataTable SelectCreateByManager()
        {
            return WorkflowOpenFormsSql.SelectCreateByManager();
        }

        /// <summary>
        /// 用户自己起始表单
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <returns>表单信息</returns>
        public static DataTable SelectCreateListByUserId(string userId)
        {
            return WorkflowOpenFormsSql.SelectCreateListByUserId(userId);
        }

        /// <summary>
        /// 工作流程管理监控表单
        /// </summary>
        /// <returns>表单信息</returns>
        public static DataTable SelectMonitorByManager()
        {
            return WorkflowOpenFormsSql.SelectMonitorByManager();
        }

        /// <summary>
        /// 获取工作最近一次表单提交
        /// </summary>
        /// <param name="runId">工作Id</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="isJustHappenedFormsSubmit">返回是否刚提交过表单</param>
        public static void GetLastFormsSubmit(long runId, DateTime beginTime, ref bool isJustHappenedFormsSubmit)
        {
            // The result comes back only through the ref flag; the flag's incoming value is passed
            // to the SQL layer as well.
            WorkflowOpenFormsSql.GetLastFormsSubmit(runId, beginTime, ref isJustHappenedFormsSubmit);
        }
    }
}
