/*
 * Base class for flow form pages that supplies the current user and per-request services, each
 * created on first access and reused for the rest of the request. Handlers do not return denial or
 * file results directly; they call FormDeniedException or FileResult.TrySetValue, and
 * OnPageHandlerExecuted turns that state into the response after the handler finishes. A response
 * the handler has already started takes priority, then denial, then a file. Several helpers give
 * fixed answers here: one storage location, no cloud drive, and only the e-signature module
 * checked.
 */
using ExpressFlow.Data;
using ExpressFlow.Shared.Objects;
using ExpressOA.Pages.users;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.devs
{
    /// <summary>
    /// 流程表单页面（电子签章、图片上传、签章与公开表单设置）的基类：当前用户、表单数据库、表单与签章服务、
    /// 运行中的表单，以及处理程序决定而在其后生效的结果（拒绝访问、返回文件）
    /// </summary>
    public abstract class FlowFormPageModel : Microsoft.AspNetCore.Mvc.RazorPages.PageModel
    {
        /// <summary>
        /// Backing field for _user, so ESignService and WFManager are built for the same user
        /// object.
        /// </summary>
        private LoginUser loginUser;

        private FormService formService;

        private ESignService eSignService;

        private WFManager wfManager;

        private IStringLocalizer localizer;

        /// <summary>
        /// Set only through FormDeniedException and read in OnPageHandlerExecuted.
        /// </summary>
        private bool isFormDenied;

        /// <summary>
        /// 当前用户
        /// </summary>
        protected LoginUser _user => this.loginUser ??= LoginUser.FromHttpContext(this.HttpContext);

        /// <summary>
        /// 文件存储的位置（本系统只有一个）
        /// </summary>
        protected int _LocationId => 0;

        /// <summary>
        /// 表单数据库
        /// </summary>
        protected readonly MDDatabase _mdDb = new MDDatabase();

        /// <summary>
        /// 表单服务：上传记录、表单数据、签章设置
        /// </summary>
        protected FormService FormService => this.formService ??= new FormService();

        /// <summary>
        /// 当前用户的电子签章：签章颜色、笔迹大小、签章图片
        /// </summary>
        protected ESignService ESignService => this.eSignService ??= new ESignService(this._user);

        /// <summary>
        /// 表单附件（以当前用户的身份）
        /// </summary>
        protected WFManager WFManager => this.wfManager ??= new WFManager(this._user.UserId);

        /// <summary>
        /// 本页的多语言文字（没有自己的 _stringLocalizer 的页面用它）
        /// </summary>
        protected IStringLocalizer _stringLocalizer => this.localizer ??= this.HttpContext.RequestServices.GetRequiredService<IStringLocalizerFactory>().Create(this.GetType());

        /// <summary>
        /// 当前用户的记录存在（没有“无内容”的异常）
        /// </summary>
        protected bool NoContentException => this._user.Exists;

        /// <summary>
        /// 拒绝访问：处理程序之后以 403 作答
        /// </summary>
        protected Action FormDeniedException => () => this.isFormDenied = true;

        /// <summary>
        /// 处理程序给出的文件：处理程序之后以它作答
        /// </summary>
        protected DeferredResult FileResult { get; } = new DeferredResult();

        /// <summary>
        /// 页面附带的提示（隐藏字段）
        /// </summary>
        public string OtherTips { get; set; }

        /// <summary>
        /// 读出流程的表单（当前用户须是该流程的发起人或经办人）；没有该流程或无权时返回 false
        /// </summary>
        protected bool GetForm(long runId, out WFFormRecord wfFormRecord)
        {
            // WFFormRecord comes from the request's service provider; the out value is set even
            // when LoadRun returns false.
            wfFormRecord = this.HttpContext.RequestServices.GetRequiredService<WFFormRecord>();
            return wfFormRecord.LoadRun(runId, this._user);
        }

        /// <summary>
        /// 授权的版本是否含该功能模块（电子签章：Utility.IsWithESignature）
        /// </summary>
        protected bool IsFullFunction(string module)
        {
            // Any other module gives false whatever the license.
            return module == AppConst.MODULE_ESIGN && ExpressOA.Utility.IsWithESignature();
        }

        /// <summary>
        /// 提交的电子签章（表单字段 esign_data：签章图片的 data URL 或 Base64，esign_addition：附加信息）；
        /// 没有提交或不能解码时为 null
        /// </summary>
        protected IESignDTO TryDecryptEsign()
        {
            // Requests without form content pass null instead of reading Request.Form, which
            // throws for other content types.
            return ESignDTO.FromForm(this.Request.HasFormContentType ? this.Request.Form : null, this._user);
        }

        /// <summary>
        /// 把流程的文件存入用户的云盘。本系统没有云盘模块（AppConst.APP_MANAGEMENT 不含 CLOUD_DRIVE），没有存入
        /// </summary>
        protected bool LogicCloudDrive(long runId, long flowId, bool isAutoSave, out string message)
        {
            message = string.Empty;
            return false;
        }

        /// <summary>
        /// 文件存储（S3 兼容的对象存储）
        /// </summary>
        protected FileUploaderHandler RecruitCloudHandler()
        {
            return new FileUploaderHandler();
        }

        /// <summary>
        /// 数据库连接（可开启事务）
        /// </summary>
        protected AppDataHandler RecruitDataHandler()
        {
            return new AppDataHandler();
        }

        /// <summary>
        /// 本站某页的地址格式，参数位置为 {0}（如 https://host/forms?p={0}）
        /// </summary>
        protected string GetCurrentLink(HttpContext httpContext, string page)
        {
            return $"{httpContext.Request.Scheme}://{httpContext.Request.Host.ToUriComponent()}{httpContext.Request.PathBase}/{page}?p={{0}}";
        }

        /// <summary>
        /// 处理程序之后：拒绝访问时以 403 作答，给出了文件时以文件作答，处理程序已自行写出回答时不再显示页面
        /// </summary>
        public override void OnPageHandlerExecuted(PageHandlerExecutedContext context)
        {
            // Checked first: once the handler has written to the response, no status or file can
            // follow, so page rendering is suppressed.
            if (this.Response.HasStarted)
            {
                context.Result = new EmptyResult();
            }
            else if (this.isFormDenied)
            {
                // Denial wins over a file that was also set.
                context.Result = new StatusCodeResult(StatusCodes.Status403Forbidden);
            }
            else if (this.FileResult.Value != null)
            {
                // With neither denial nor a file, the handler's own result stands.
                context.Result = this.FileResult.Value;
            }
        }

        /// <summary>
        /// 处理程序之后才生效的结果
        /// </summary>
        public class DeferredResult
        {
            /// <summary>
            /// 给出的结果（没有时为 null）
            /// </summary>
            public IActionResult Value { get; private set; }

            /// <summary>
            /// 给出结果；已有结果时不改，返回 false
            /// </summary>
            public bool TrySetValue(IActionResult result)
            {
                // The first result wins; later calls and null results are refused, so a chosen
                // file cannot be replaced.
                if (this.Value != null || result == null)
                {
                    return false;
                }
                this.Value = result;
                return true;
            }
        }
    }
}
