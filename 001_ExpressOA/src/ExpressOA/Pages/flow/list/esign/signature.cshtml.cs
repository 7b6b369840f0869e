/*
 * Prepares the signing pad page from a localized title and the tip size and ink colour configured
 * in ESignService. The pad's background and height styles are derived from that colour.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using ExpressOA.Pages.devs;
using ExpressOA.Pages.users;
using ExpressFlow.Data;

namespace ExpressOA.Pages.flow.list.esign
{
    [Authorize]
    public partial class signatureModel : FlowFormPageModel
    {
        private readonly IStringLocalizer<signatureModel> _stringLocalizer;

        [Microsoft.AspNetCore.Mvc.BindProperty(Name = "sign_id", SupportsGet = true)]
        public string strSignId { get; set; }

        public string strTitle, EsignColor, eSignRealColor, EsignTipSize, eSignHeight;

        public signatureModel(IStringLocalizer<signatureModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
            this.strTitle = this._stringLocalizer["esignature"] + " / " + this._stringLocalizer["sign_esign"];
            ExpressFlow.Data.ESign eSignTipSize = this.ESignService.GetESignTipSize();
            if (eSignTipSize != null)
            {
                this.EsignTipSize = eSignTipSize.e_tip_size.ToString();
            }
            ExpressFlow.Data.ESign eSignColor = this.ESignService.GetESignColor();
            if (eSignColor != null)
            {
                this.EsignColor = eSignColor.e_color.ToString();
            }
            this.eSignHeight = "height:100%";
            // Only an exact #000000 ink selects a black background; any other value, including a
            // missing colour, gives white. An exact #FFFFFF ink also adds a 1px black border.
            this.eSignRealColor = this.EsignColor == "#000000" ? "background-color:black;" : "background-color:#FFFFFF;";
            if (this.EsignColor == "#FFFFFF")
            {
                this.eSignHeight = "height:100%; border:1px solid #000;";
            }
        }
    }
}
