/*
 * Lets the signed-in user write a work report and send one copy to each chosen receiver. OnGet
 * fills the report-type choices, the attachment size limit and a temp folder id for uploads.
 * OnPost normalises the bound form values and keeps only receiver ids found in app_employee. When
 * the input is valid, it moves the uploaded temp files once and inserts one WorkReportData per
 * receiver, all sharing the same attachment id string. Both the failure path and the success path
 * end by calling OnGet, so the form is redrawn with a message.
 */
using Brasator.FlowCore.Office;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using System.Security.Claims;

namespace ExpressOA.Pages.office.workreport
{
    /// <summary>
    /// 工作汇报小结 撰写
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;

        /// <summary>
        /// 构造函数
        /// </summary>
        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        #region "变量声明"
        /// <summary>
        /// 接收人组件 单个文本框和按钮构成 接收人栏内容
        /// </summary>
        [BindProperty]
        public string ToId { get; set; } = null!;
        /// <summary>
        /// 汇报标题
        /// </summary>
        [BindProperty]
        public string strReportTitle { get; set; } = null!;
        /// <summary>
        /// 字符变量
        /// </summary>
        private string strToIdValue = null!;
        /// <summary>
        /// 字符变量
        /// </summary>
        private string strReportTitleValue = null!;
        /// <summary>
        /// 单个允许附件大小，以KB为单位
        /// </summary>
        public long intMaxFileSize;
        /// <summary>
        /// 单个允许附件大小，以KB为单位 但用于显示
        /// </summary>
        public string strAttachMaxSize = null!;
        /// <summary>
        /// 是否重要事项
        /// </summary>
        [BindProperty]
        public bool isImportant { get; set; } = true;
        /// <summary>
        /// 是否POST方式
        /// </summary>
        public bool isPost;
        /// <summary>
        /// 弹出消息
        /// </summary>
        public string? strMessage;
        /// <summary>
        /// 附件存储出错信息
        /// </summary>
        public string? strStorageError;
        /// <summary>
        /// 默认值
        /// </summary>
        private bool isDefault = false;
        /// <summary>
        /// 总结类型
        /// </summary>
        [BindProperty]
        public string strReportType { get; set; } = null!;
        /// <summary>
        /// 字符变量
        /// </summary>
        private string strReportTypeValue = null!;
        /// <summary>
        ///  总结类型
        /// </summary>
        [BindProperty]
        public List<SelectListItem> listReportType { get; set; } = null!;
        /// <summary>
        /// 总结类型列表
        /// </summary>
        private List<SelectListItem> listReportTypeItems = null!;
        /// <summary>
        /// 汇报内容
        /// </summary>
        [BindProperty]
        public string strReportContent { get; set; } = null!;
        /// <summary>
        /// 字符变量
        /// </summary>
        private string strReportContentValue = null!;

        /// <summary>
        /// 临时文件目录
        /// </summary>
        [BindProperty]
        public string strTempGuid { get; set; } = null!;
        /// <summary>
        /// 管理员工号列表
        /// </summary>
        private string strAdminIds = null!;
        #endregion

        /// <summary>
        /// 类页面 get 请求方式
        /// </summary>
        public void OnGet()
        {
            // The choices are rebuilt on every call, including after a post, and the values "1" to
            // "3" are the only types OnPost accepts.
            listReportType = listReportTypeItems = new List<SelectListItem>
            {
                new SelectListItem(_stringLocalizer["strWorkDayrReport"], "1"),
                new SelectListItem(_stringLocalizer["strWorkWeeklyReport"], "2"),
                new SelectListItem(_stringLocalizer["strWorkMonthlyReport"], "3")
            };
            intMaxFileSize = CommonBusiness.AttachMaxSize;
            strAttachMaxSize = CommonBusiness.AttachMaxSizeName;
            // The temp id is created only when none was bound, so a form redrawn after a failed
            // post still points at the files already uploaded.
            strTempGuid ??= Public.CreateGuid();
            strStorageError = "";
        }

        /// <summary>
        /// 类页面 post 请求方式
        /// </summary>
        public void OnPost()
        {
            isPost = true;
            HostConfig hostConfig = new(HttpContext);
            strToIdValue = ToId ?? "";
            strReportTitleValue = (strReportTitle ?? "").Trim();
            // Any other type value, including null, falls back to "1".
            strReportTypeValue = strReportType is "1" or "2" or "3" ? strReportType : "1";
            strReportContentValue = strReportContent ?? "";
            // 接收人：存在的用户（编号以逗号分隔）
            long[] toIds = strToIdValue.Split(',', ';').Select(id => long.TryParse(id.Trim(), out long lngId) ? lngId : 0).Where(id => id > 0).Distinct()
                .Where(id => CommonBusiness.SelectDataRow("SELECT emp_id FROM app_employee WHERE emp_id=" + id) != null).ToArray();
            // When both inputs are wrong, the missing-receiver message wins over the empty-title
            // message.
            if (toIds.Length == 0 || strReportTitleValue == "")
            {
                strMessage = toIds.Length == 0 ? _stringLocalizer["Choose at least one receiver."] : _stringLocalizer["The title cannot be empty."];
                // OnGet refills the type list and size limit; strTempGuid keeps its bound value,
                // so the uploads stay attached to the form.
                OnGet();
                return;
            }
            // Temp files are moved once for all receivers, so every inserted copy carries the same
            // attachment id string.
            string strAttachmentId = CommonBusiness.MoveTempFiles(strTempGuid, "workreport");
            foreach (long toId in toIds)
            {
                // Sender fields come from HostConfig built on the current HttpContext rather than
                // from the form, and ReportTime uses the server's local clock.
                WorkReportDao.Insert(new WorkReportData
                {
                    FromUserId = hostConfig.LoginCode.ToString(), FromUserName = hostConfig.UserName, FromDeptName = hostConfig.DeptName, ToUserId = toId.ToString(),
                    ReportTitle = strReportTitleValue, ReportType = strReportTypeValue, ReportContent = strReportContentValue, ReportTime = DateTime.Now,
                    AttachmentId = strAttachmentId, Important = isImportant
                });
            }
            strMessage = _stringLocalizer["The report has been sent."];
            // Clearing strTempGuid makes OnGet create a fresh temp id, so the next report does not
            // reuse the folder that was just moved.
            strTempGuid = null;
            OnGet();
        }
    }
}
