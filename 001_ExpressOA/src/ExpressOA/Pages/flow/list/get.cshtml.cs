using ExpressOA.Base;
using ExpressOA.Base.Contrib;
using ExpressOA.Base.Contrib.Attachment;
using ExpressOA.Base.Contrib.CommFlow;
using ExpressOA.Base.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.Encodings.Web;

namespace ExpressOA.Pages.flow.list
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class getModel : PageModel
    {
        private readonly IStringLocalizer<getModel> _stringLocalizer;

        public getModel(IStringLocalizer<getModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// The run id is bound from the "id" route/query key here. The other flow pages use
        /// "run_id".
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long longRunId { get; set; }

        private long longFlowId = 0;

        public string strTitle;
        public string strJsVars;
        public string strSaveScript;
        public string strJSFiles;
        public string strFormScript;
        public string strFormCssHtml;
        public bool isHaveRichtext = false;    //控制是否显示富文本区域的切换方式

        /// <summary>
        /// When true, the images are hidden so the form can be signed in the mobile or micro
        /// client.
        /// </summary>
        public bool isMobileWebQrCode = false;    //是否在手机端或微端上办理的工作流 用于E签宝签字 不让显示图片

        public bool isWithESignature = false;   //是否有e签宝电子印章
        public string esignHeight = "";

        public List<string> ImageControlList = new List<string>();

        public Dictionary<string, string> AttachmentControlList = new Dictionary<string, string>();
        //保存图片控件中的图片
        public DateTime runStartTime;

        public string strTop = "";
        public string strFormHtmlSource = "";
        public string strWorkPrintIcons = "";   //表单上的打印按钮和打印ICON
        public string strWorkflowCondition = "";
        public string strGoToDiagram = "";
        public string strESign = "";
        public string strRunName = "";
        public string strPrcsName = "";
        public string strOp = "";
        /// <summary>
        /// Despite the "int" prefix, this is a long, so total attachment sizes above int range
        /// still fit.
        /// </summary>
        public long intMaxFileSize = 0;   //总附件大小
        public string strAttachMaxSize = "";
        string StrFileSizeOut = "";
        public string strErrorMessage = "";
        public bool isFiles = false;
        public string strFiles = "";
        public bool isFilesUpload = false;
        public bool isFileUploadEnable = false;
        public bool isComment = false;
        public string strComment;
        public string strCommentMessage;
        public string strFlowDiagram = "<!-- 无图片 -->";
        public string strMobileWebQrCodeImg = "<!-- 无图片 -->";
        /// <summary>
        /// This placeholder opens an HTML comment and never closes it here, so its text depends on
        /// whatever the page writes after it.
        /// </summary>
        public string strMobileWebQrCodeButton = "<!-- 无图片 ";
        public string strButtons = "<!-- 按钮 -->";

        [BindProperty]
        public string strCommentContent { get; set; }

        /// <summary>
        /// Although the name ends in Async, the handler returns void. Razor Pages therefore runs it
        /// as a synchronous GET handler.
        /// </summary>
        public void OnGetAsync()
        {

        }

        /// <summary>
        /// Named handler, reached with handler=MobileWebQrCode on a GET request. It renders the
        /// same page as the default GET.
        /// </summary>
        public ActionResult OnGetMobileWebQrCodeAsync()
        {
            return Page();
        }



        #region 显示附件(分五种权限显示)

        void AttachmentView(bool isOp, string publicAttachmentId, string attachPriv, bool isEnterpriseEdition, bool isBusinessEdition)
        {
            
        }

        #endregion

        #region 查看会签意见(权限控制：可编辑，可删除本人的，不可删除其他人的)

        void CommentView(long runId, int prcsId, string userId, bool isEnterpriseEdition, bool isBusinessEdition)
        {
            
        }

        #endregion

        #region 获取本次办理中自己保存的会签信息

        void GetMyCurrentComment(long runId, int prcsId, string userId, ref string commentAttachmentId, ref string commentContent)
        {
            
        }

        #endregion

        #region 查看工作流跳转图

        void FlowDiagramView(long runId, int flowId, int flowType)
        {
            
        }
        #endregion

        #region 生成办理步骤细节

        public string GetPrcsDetail(DataTable dtbRunPrcs, int prcsId, DataTable dtbForms, string longDateTimePattern)
        {
            return "";
        }
        #endregion

        /// <summary>
        /// Renders only the largest nonzero unit, not a combined duration. For example, 1 day 3
        /// hours gives "1天" and 2 minutes 5 seconds gives "2分钟". A span of zero, or a negative
        /// span, gives an empty string. The Days, Hours, Minutes and Seconds components are used,
        /// so a 26-hour span counts as 1 day.
        /// </summary>
        string TimeSpanFormat(TimeSpan span)
        {
            string str;
            int days = span.Days;
            int hours = span.Hours;
            int minutes = span.Minutes;
            int seconds = span.Seconds;
            string[] strlist = new string[4];
            // The branches are chained with else-if, so at most one of the four slots is ever
            // filled. The join loop below then emits that single unit.
            if (days > 0)
                strlist[0] = days + "天";
            else if (hours > 0)
                strlist[1] = hours + "小时";
            else if (minutes > 0)
                strlist[2] = minutes + "分钟";
            else if (seconds > 0)
                strlist[3] = seconds + "秒";
            str = "";
            // The loop skips the unset (null) slots and keeps the fixed order of days, hours,
            // minutes, then seconds.
            for (int i = 0; i < 4; i++)
            {
                if (strlist[i] == null)
                    continue;
                str += strlist[i];
            }
            return str;
        }
    }
}
