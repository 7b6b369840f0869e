/*
 * Maps workflow resource keys to display text and carries context values for the current run.
 * StringLocalizer reads only m_htFlowCore: for culture "en-US" or an unknown key it returns the
 * key itself, and otherwise the mapped string. Several tables hold a "zh-TW" entry whose value has
 * the form kind:type:number:text. PrcsWc starts as an empty Hashtable, so callers can add entries
 * without a null check.
 */
using System.Collections;
using System.Data;
using System.Runtime.InteropServices;

namespace Brasator.FlowCore
{
    /// <summary>
    /// The entries in m_htFlowCoreMessage are HTML-escaped, and those with {0} take a file path
    /// through a format call.
    /// </summary>
    public class WorkflowResource
    {
        /// <summary>
        /// Hashtable FlowCore
        /// </summary>
        private Hashtable m_htFlowCore = new Hashtable()
        {
            {"zh-TW", "asp:button:3:convert"},
            {"ComSignByMe", "asp:button:3:此人加签"},
        };
        /// <summary>
        /// Hashtable FlowCore
        /// </summary>
        private Hashtable m_htFlowCoreMessage = new Hashtable()
        {
            {"ConditionPreCheckMessage", "前置条件验证失败："},
            {"caseInsensitive", "Unable to update Guid collection with case-insensitive file names"},
            {"invalidFilePath", "&lt;div&gt;路径： {0}&lt;/div&gt; Invalid file path, please select other files. The file saving path canNot contain the following characters: \\ / : * ? &quot; &lt; &gt; |&lt;br&gt;(Prohibit space occupation directory, space cause the resource cannot be extracted);"},
            {"illegalFileAttachment", "&lt;div&gt;路径： {0}&lt;/div&gt; Illegal file type, please select other files. Files with the following extensions cannot be added to attachments: exe, htm, html, php, cs, aspx, jsp, asp, java, ashx, ocx, bat, hta, cpl, dll and sys."},
            {"bodyLengthExceeded", "&lt;div&gt;路径： {0}&lt;/div&gt;Attachment body too large. The size of a single attachment does not exceed 8 MB, and the total size of all attachments does not exceed 20 MB."},
        };
        /// <summary>
        /// Hashtable FileCabinet
        /// </summary>
        private Hashtable m_htFileCabinetButton = new Hashtable()
        {
            {"zh-TW", "asp:button:1:font"},
            {"ComSignByMe2", "asp:button:2:主办被他人加签"},
        };
        /// <summary>
        /// Hashtable FileCabinet
        /// </summary>
        private Hashtable m_htFileCabinetComSign = new Hashtable()
        {
            {"zh-TW", "asp:lab:3:font"},
            {"ComSignPrcs", "加签（经办步骤）"},
        };
        /// <summary>
        /// Hashtable FileCabinet
        /// </summary>
        private Hashtable m_htFileCabinetHost = new Hashtable()
        {
            {"zh-TW", "asp:lab:3:font"},
            {"BecomeHost", "变为主办"},
            {"ComSignByNext", "下游步骤加签（经办步骤）"},
        };
        /// <summary>
        /// Hashtable FileCabinet
        /// </summary>
        private Hashtable m_htFileCabinetNext = new Hashtable()
        {
            {"zh-TW", "asp:lab:7:font"},
            {"ComSignByNext2", "下游步骤加签的主办被他人加签"},
        };
        /// <summary>
        /// Hashtable FileCabinet
        /// </summary>
        private Hashtable m_htFileCabinetToMain = new Hashtable()
        {
            {"zh-TW", "asp:lab:9:font"},
            {"ComSignToMain", "加签为主办"},
            {"ComSignToMainNext", "下游步骤加签为主办"},
        };
        /// <summary>
        /// Hashtable FileCabinet
        /// </summary>
        private Hashtable m_htFileCabinetBatch = new Hashtable()
        {
            {"zh-TW", "asp:lab:13:font"},
            {"Batch", "批量"},
            {"Submit", "提交"},
            {"Exit", "退出"},
        };
        /// <summary>
        /// Hashtable FileCabinet
        /// </summary>
        private Hashtable m_htFileCabinetLink1 = new Hashtable()
        {
            {"zh-TW", "LinkButton:1::font"},
            {"Submit", "提交"},
        };
        /// <summary>
        /// Hashtable FileCabinet
        /// </summary>
        private Hashtable m_htFileCabinetLink2 = new Hashtable()
        {
            {"zh-TW", "LinkButton:2::font"},
            {"Submit", "提交"},
        };
        public WorkflowResource()
        {

        }

        /// <summary>
        /// 工作的表单（列 FORM_ID 表单编号、ATT_FILE 表单附件“名称*路径”）
        /// </summary>
        public IDataReader CurReaderForm { get; set; }

        /// <summary>
        /// 工作的当前步骤编号（prcs_id）
        /// </summary>
        public object CurrentNode { get; set; }

        /// <summary>
        /// 工作的流程编号
        /// </summary>
        public object CurrentFlowId { get; set; }

        /// <summary>
        /// 工作的概况：CUR_PRCS_NAME 当前步骤名、BEGIN_USER_NAME 发起人姓名、CREATE_TIME 发起时间
        /// </summary>
        public Hashtable PrcsWc { get; set; } = new Hashtable();

        /// <summary>
        /// 流程名
        /// </summary>
        public string CurFlowName { get; set; }

        #region FlowCore
        /// <summary>
        /// FlowCore
        /// </summary>
        /// <param name="strLocal">资源键</param>
        /// <param name="strCulture">当前语言</param>
        /// <returns>本地化文本</returns>
        public string StringLocalizer(string strLocal, string strCulture)
        {
            // en-US returns before any lookup, so English always shows the raw key; for example,
            // StringLocalizer("ComSignByMe", "en-US") returns "ComSignByMe".
            if (strCulture == "en-US")
            {
                return strLocal;
            }
            // Only m_htFlowCore is consulted, so every culture other than en-US, null included,
            // gets the same text.
            Hashtable htResource = m_htFlowCore;
            // Hashtable compares string keys with ordinal, case-sensitive equality by default, so
            // "comsignbyme" falls back to the key. A null strLocal makes Contains throw
            // ArgumentNullException.
            if (!htResource.Contains(strLocal))
            {
                return strLocal;
            }
            // Example: ("ComSignByMe", "zh-CN") returns "asp:button:3:此人加签". The 'as string' cast
            // would give null for a non-string value.
            return htResource[strLocal] as string;
        }
        #endregion
    }
}
