/*
 * Shows and saves the e-signature ink colour and tip size. GET fills both fields only when the
 * e-sign module is fully enabled and NoContentException is true. POST sends the bound values with
 * the current user to FormService and sets a success alert.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using ExpressOA;
using ExpressOA.Pages.devs;
using ExpressOA.Pages.users;
using ExpressFlow.Data;

namespace ExpressOA.Pages.flow.list.settings
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public partial class esign_configModel : FlowFormPageModel
    {
        private readonly IStringLocalizer<esign_configModel> _stringLocalizer;

        public bool isWithESignature;

        public string strMessage;

        /// <summary>
        /// Bound from the posted form; OnGet also fills it from the stored setting.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.BindProperty]
        public string strESignColor { get; set; }

        [Microsoft.AspNetCore.Mvc.BindProperty]
        public string strESignTipSize { get; set; }
        public esign_configModel(IStringLocalizer<esign_configModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
            this.isWithESignature = this.IsFullFunction(AppConst.MODULE_ESIGN);
            if (this.isWithESignature && this.NoContentException)
            {
                ExpressFlow.Data.ESign eSignColor = this.ESignService.GetESignColor();
                if (eSignColor != null)
                {
                    this.strESignColor = eSignColor.e_color;
                }

                ExpressFlow.Data.ESign eSignTipSize = this.ESignService.GetESignTipSize();
                if (eSignTipSize != null)
                {
                    this.strESignTipSize = eSignTipSize.e_tip_size.ToString();
                }
            }
        }

        public void OnPost()
        {
            ESignPostData eSignPostData = new ESignPostData();
            // The values become an ESignPostData by serializing an anonymous object to JSON and
            // reading it back, so the anonymous property names are what ToDataObject receives.
            eSignPostData = AppDataHandler.ToDataObject(AppDataHandler.ObjectToJson(new
            {
                esign_color = this.strESignColor,
                esign_tip_size = this.strESignTipSize,
                esign_actor_id = this._user.UserId,
                esign_actor_name = this._user.FullName
            }));
            // The bound strings are passed as posted, null when a field was missing, and the
            // success alert is set after the call returns.
            this.FormService.UpdateESignWritingColor(eSignPostData.esign_color, eSignPostData.esign_tip_size, eSignPostData.esign_actor_id, eSignPostData.esign_actor_name);
            this.strMessage = $"<div class=\"alert alert-success py-1 mb-4\" role=\"alert\" id=\"jsAlertOkCtr\">{this._stringLocalizer[AppConst.SD_CURRENT_DATA_UPDATE_IS_COMPLETE]}</div>";
        }
    }
}
