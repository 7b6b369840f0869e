/*
 * Supplies the form designer page with its designer object, session-held keys, posted values and
 * an access gate. OnPageHandlerExecuting runs before each handler and redirects users that
 * Validation.Proving rejects, so handlers run only for allowed users. InitFormData fills the
 * page's display fields from a form record, setting the edition flags first so they exist even
 * when the form is missing. Posted values are read once into FormValues and cached for the
 * request.
 */
using System.Security.Claims;
using Brasator.FlowCore;
using ExpressFlow.Data;
using Microsoft.AspNetCore.Mvc.Filters;

namespace ExpressOA.Pages.flow.form
{
    /// <summary>
    /// 表单设计器（页面的另一半）：设计器、表单数据、会话中的授权键、提交的值与权限
    /// </summary>
    public partial class designerModel
    {
        /// <summary>
        /// Built on first use from strFlowModel, so strFlowModel must be bound before
        /// WFFlowDesigner or WorkFormData is first read; later changes to strFlowModel are not
        /// picked up.
        /// </summary>
        private WFFlowDesigner _wfFlowDesigner;

        /// <summary>
        /// 表单设计器（带上提交的表单模型 strFlowModel）
        /// </summary>
        private WFFlowDesigner WFFlowDesigner => this._wfFlowDesigner ??= new WFFlowDesigner(this.strFlowModel);

        /// <summary>
        /// 最近读出的表单
        /// </summary>
        private WFFormRecord WorkFormData => this.WFFlowDesigner.WorkFormData;

        private readonly MDDatabase _mdDb = new MDDatabase();

        private ISession Session => this.HttpContext.Session;

        /// <summary>
        /// 会话中的授权键（与 AppConst.KEY_AUTH_CODE 相同时，提交会把新键 KEY_NEW 存为授权到期的键值）
        /// </summary>
        private string KEY
        {
            // A missing session entry reads as empty text; each key is stored under its own
            // property name.
            get => this.Session.GetString(nameof(KEY)) ?? string.Empty;
            set => this.Session.SetString(nameof(KEY), value);
        }

        private string KEY_NEW
        {
            get => this.Session.GetString(nameof(KEY_NEW)) ?? string.Empty;
            set => this.Session.SetString(nameof(KEY_NEW), value);
        }

        /// <summary>
        /// 提交的表单值（Id、Data、Format、FileName）；没有的键为 null
        /// </summary>
        private FormValues _Values => this._formValues ??= new FormValues(this.Request.HasFormContentType ? this.Request.Form : null);

        /// <summary>
        /// Backing field for _Values, null until first read.
        /// </summary>
        private FormValues _formValues;

        /// <summary>
        /// Empty text when the user has no NameIdentifier claim.
        /// </summary>
        private string curUser => this.User.FindFirstValue(ClaimTypes.NameIdentifier) ?? string.Empty;

        /// <summary>
        /// Request.Path converts to the path alone, without PathBase or query string.
        /// </summary>
        private string langHref => this.Request.Path;

        /// <summary>
        /// 只有系统管理员可以设计表单，其他用户转到无权限页面
        /// </summary>
        public override void OnPageHandlerExecuting(PageHandlerExecutingContext context)
        {
            // Setting context.Result here stops the handler from running; a missing UserLib cookie
            // is passed as empty text.
            if (Validation.Proving(this.Request.Cookies["UserLib"] ?? "", this, "a/no_priv.aspx", false) == false)
            {
                context.Result = new RedirectResult("/errors/error403");
            }
        }

        /// <summary>
        /// 页面显示的表单：名称、模型、版本功能；没有该表单时显示提示
        /// </summary>
        private void InitFormData(FlowFormData formDesignRecord)
        {
            // Edition flags are set before the null check so the page has them even when the form
            // is missing.
            this.isWithESignature = ExpressOA.Utility.IsWithESignature();
            this.isBusinessOrEnterpriseEdition = ExpressOA.Utility.IsBusinessOrEnterpriseEdition();
            this.isPowerUltimate = ExpressOA.Utility.IsPowerUltimate();
            this.isExportToPdfSupported = ExpressOA.Utility.IsExportToPdfSupported();
            this.strExporttopdfHandler = "ExportToPdf";
            this.strPrintPreload = this._stringLocalizer["loading_data_from_the_current_designer"] + "...";
            if (formDesignRecord == null)
            {
                this.strMessage = this._stringLocalizer["form_does_not_exist"];
                return;
            }
            this.strFormName = formDesignRecord.FormName;
            this.strFormModel = formDesignRecord.FormModel ?? string.Empty;
            // The saved notice appears only on POST, that is, after a submit.
            this.strFormSaved = HttpMethods.IsPost(this.Request.Method) ? this._stringLocalizer["form_saved"] : string.Empty;
        }

        /// <summary>
        /// 提交的表单值，键不存在时索引为 null
        /// </summary>
        private class FormValues : Dictionary<string, string>
        {
            public FormValues(IFormCollection form)
            {
                // A null form becomes an empty sequence, so a request without form content gives
                // an empty dictionary.
                foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> item in form ?? (IEnumerable<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>>)Array.Empty<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>>())
                {
                    // StringValues.ToString joins several values for one key with commas.
                    this[item.Key] = item.Value.ToString();
                }
            }

            /// <summary>
            /// Hides the dictionary indexer so a missing key reads as null instead of throwing
            /// KeyNotFoundException; this works only where the object is typed as FormValues.
            /// </summary>
            public new string this[string key]
            {
                get => this.TryGetValue(key, out string value) ? value : null;
                set => base[key] = value;
            }
        }
    }
}
