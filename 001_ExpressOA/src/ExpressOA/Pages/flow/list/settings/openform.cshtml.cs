/*
 * Supports the open-forms settings page. GET records the current request host as the activated URL
 * and sets up an empty table. The helper methods turn stored ids and options into display text:
 * user names, department paths, form names, form links and password-check messages.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using ExpressBase.Common;
using System.Data;
using System.Web;
using ExpressOA;
using ExpressOA.Pages.devs;
using ExpressOA.Pages.users;
using ExpressFlow.Data;
using ExpressFlow.Shared;

namespace ExpressOA.Pages.flow.list.settings
{
    [Authorize]
    public partial class openformsModel : FlowFormPageModel
    {
        private readonly IStringLocalizer<openformsModel> _stringLocalizer;

        public bool isWithESignature;

        public long TotalItems;

        public DataTable dtbCreate;

        public string strMessage;

        public openformsModel(IStringLocalizer<openformsModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
            this.strMessage = string.Empty;
            this.dtbCreate = new DataTable("History_Guide_Tbl");
            this.isWithESignature = this.IsFullFunction(AppConst.MODULE_ESIGN);
            var dbKeyValue = HttpContext.GetDBKeyValueFromKey(AppConst.KEY_ACTIVATED_URL);
            if (dbKeyValue != null)
            {
                // Overwrites the stored activated URL with the host of each GET request, port
                // included when present.
                dbKeyValue.KeyValue = Request.Host.ToUriComponent();
                this._mdDb.Update(dbKeyValue);
            }
        }

        public string GetUserNames(string userIds)
        {
            return this.FormService.Functions.GetUserNamesString(userIds, this._LocationId);
        }

        /// <summary>
        /// Builds a department path root-first by recursing up parent_id. A department whose parent
        /// is 1 yields a fixed string instead of its own name, and each lower level appends its
        /// localized name. For example, 5 under 3 under 1 gives the fixed string followed by /name
        /// of 5. An id not in the table sets deptName to empty.
        /// </summary>
        public void PrentDeptName(int deptId, ref string deptName, DataTable dtbDepartment)
        {
            EntityRow? entityRow = dtbDepartment.FirstOrDefault((EntityRow dr) => Convert.ToInt32(dr["dept_id"]) == deptId);
            if (entityRow == null)
            {
                deptName = string.Empty;
                return;
            }

            if (Convert.ToInt32(entityRow["parent_id"]) == 1)
            {
                deptName = "■■■■■■■■■■■■";
                return;
            }

            this.PrentDeptName(Convert.ToInt32(entityRow["parent_id"]), ref deptName, dtbDepartment);
            string strResult = AppUtils.Locate(entityRow["dept_options"], AppConst.CURRENT_CULTURE, AppConst.DEPT_NAME);
            deptName = deptName.Length == 0 ? strResult : $"{deptName}/{strResult}";
        }

        public string FormName(string strFlowId, string strFormId)
        {
            return AppUtils.Locate(this._mdDb.GetColumnBaseString("form_options", Domain.WFForm.Id, strFormId), AppConst.CURRENT_CULTURE, AppConst.FORM_NAME);
        }

        public string FormsUrl(string strFormsRandom)
        {
            // The random value is URL-encoded before being joined with the user id, and the whole
            // parameter string passes through RecruitSecurityParameter before it goes into the
            // link.
            string paramData = $"{AppConst.FORM_RANDOM}={HttpUtility.UrlEncode(strFormsRandom)}&{AppConst.OPEN_USER_ID}={this._user.UserId}";
            return string.Format($"{this.GetCurrentLink(HttpContext, "forms")}", this._mdDb.Config.RecruitSecurityParameter(paramData));
        }

        /// <summary>
        /// Checks run in order and the first failure wins: wrong verify type, then empty password,
        /// then weak password. An empty string means the settings pass.
        /// </summary>
        public string FormsVerify(string strFormsVerifyType, string strFormsPassword)
        {
            if (strFormsVerifyType != AppConst.VERIFY_PASSWORD)
            {
                return LocalizationService.btnW0007;
            }

            if (strFormsPassword.Length == 0)
            {
                return LocalizationService.btnW0008;
            }

            if (!AppUtils.CheckPasswordStrong(strFormsPassword))
            {
                return LocalizationService.btnW0009;
            }

            return string.Empty;
        }
    }
}
