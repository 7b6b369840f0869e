/*
 * Returns an HTML fragment showing the signature stored in one item of a workflow run. OnGet loads
 * the run's form, finds the item's type and data key, and reads the stored sign time from the
 * extended item data. SignData then assembles the image, time caption and signer caption. The
 * fragment is written straight to the response body as UTF-8 and also kept in strResponseText.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using ExpressOA;
using ExpressOA.Pages.devs;
using ExpressOA.Pages.users;
using ExpressFlow.Data;
using ExpressFlow.Shared;
using ExpressFlow.Shared.Objects;

namespace ExpressOA.Pages.flow.list.esign
{
    [Microsoft.AspNetCore.Mvc.ValidateAntiForgeryToken]
    [Authorize]
    public partial class getModel : FlowFormPageModel
    {
        private readonly IStringLocalizer<getModel> _stringLocalizer;

        /// <summary>
        /// Run id from the id query value; 0 when absent, and OnGet rejects anything below 1 with
        /// ArgumentException.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.BindProperty(Name = "id", SupportsGet = true)]
        public long longRunId { get; set; } = 0L;

        [Microsoft.AspNetCore.Mvc.BindProperty(Name = "item_id", SupportsGet = true)]
        public string strItemId { get; set; }

        public string strResponseText { get; set; }


        public getModel(IStringLocalizer<getModel> stringLocalizer)
        {
            this._stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
            if (longRunId < 1)
            {
                throw new ArgumentException();
            }

            // The service-provided instance is replaced by GetForm's out argument; if GetForm
            // fails, no fragment is written.
            WFFormRecord wfFormRecord = (HttpContext.RequestServices.GetService(typeof(WFFormRecord)) as WFFormRecord)!;
            if (GetForm(longRunId, out wfFormRecord))
            {
                // The item type decides the JSON key name, so the same item id can map to
                // different keys for different item types.
                int type = FormDesign.GetFormItemType(wfFormRecord.FormDesignRecord, strItemId);
                string jsonKey = FormDesign.GetItemDataName(type, strItemId);
                string strSignData = DataHelper.JsonGetValue(wfFormRecord.ExtendedItemData, jsonKey);
                string imageData = string.Empty, imgTitleSignInfo = string.Empty, imgSignInfo = string.Empty;

                // Only strSignInfo is used afterwards; the other two ref strings are filled along
                // the way.
                SignData(strSignData, ref imageData, ref imgTitleSignInfo, ref imgSignInfo);

                Response.ContentType = "text/html; charset=utf-8";
                // Headers are added before the body is written, because ASP.NET Core rejects
                // header changes once the response has started.
                Response.Headers.Add("anti-cache", "1");
                Response.Headers.Add("no-cache", "1");


                strResponseText = imgSignInfo;
                // The write is waited on synchronously, so the fragment is in the body before
                // OnGet returns.
                Response.Body.WriteAsync(System.Text.Encoding.UTF8.GetBytes(imgSignInfo)).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Builds the signature markup into the three ref strings. The image bytes and Sign[0] come
        /// from the WFFormRecord resolved from request services, while the time text comes from
        /// strSignData.
        /// </summary>
        private void SignData(string strSignData, ref string strImageData, ref string strImgTitleSignInfo, ref string strSignInfo)
        {
            WFFormRecord wfFormRecord = (HttpContext.RequestServices.GetService(typeof(WFFormRecord)) as WFFormRecord)!;
            // Since there is no width or height attribute, the CSS style should be specified as 100% in its place.
            strImageData = wfFormRecord.SignImageData == null ? string.Empty : $"data:image/png;base64,{Convert.ToBase64String(wfFormRecord.SignImageData)}";
            string width = string.Empty, height = string.Empty, top = string.Empty, clear = string.Empty;
            // Native clients start at 100% width for both variables; a configured tip size
            // overrides them.
            if (AppUtils.GetUserAgent(Request.Headers).IsNative)
            {
                width = height = "width: 100%";
            }
            ExpressFlow.Data.ESign eSignTipSize = this.ESignService.GetESignTipSize();
            if (eSignTipSize != null)
            {
                // Same sizing as the file page: tip size 14 gives font-size:18px, and an image
                // narrows the picture to 95% by 92% and adds a clearing div.
                int iTipSize = Convert.ToInt32(eSignTipSize.e_tip_size.ToString());
                string fontsize = string.Format("font-size:{0}px", iTipSize + 4);
                height = strImageData.Length > 0 ? "height:92%" : "height:100%";
                width = strImageData.Length > 0 ? "width:95%" : "width:100%";
                clear = strImageData.Length > 0 ? "<div style=\"clear:both\"></div>" : "";
                strImgTitleSignInfo = $"<div class=\"item-info\"  style=\"{fontsize}\">{_stringLocalizer["Time"]}：{strSignData.format()}</div>";
                // Only the first signer entry is used. The delegate caption appears only when
                // on_behalf_name is set, and all names pass through HtmlEncode.
                if (wfFormRecord.Sign[0] != null)
                {
                    ExpressFlow.Shared.Sign sign = wfFormRecord.Sign[0];
                    string approveInfo = string.Format("{0} （{1}：{2}）",
                        OutputHelper.FormatUserInfo(sign.user_name, sign.user_leader_title, sign.user_type),
                        _stringLocalizer["on_behalf_of"],
                        OutputHelper.FormatUserInfo(sign.on_behalf_name, sign.on_behalf_leader_title, sign.user_type)
                    );
                    if (sign.on_behalf_name != null)
                    {
                        strSignInfo = $@"<div id=""jsImageSignInfo"" class=""item-user-sign"" style=""{fontsize}"">
                                                {strImgTitleSignInfo}
                                                <img id=""jsImageImgInfo"" class=""item-user-sign-mark"" alt=""{_stringLocalizer["Time"]}"" src=""{strImageData}"" style=""{width}; {height}; {top}"" />
                                                <div class=""item-user-sign-style"" style=""{fontsize}"">{AppUtils.HtmlEncode(approveInfo)}</div>
                                            </div>
                                            {clear}";
                    } else { 
                        strSignInfo = $@"<div id=""jsImageSignInfo"" class=""item-user-sign"" style=""{fontsize}"">
                                                {strImgTitleSignInfo}
                                                <img id=""jsImageImgInfo"" class=""item-user-sign-mark"" alt=""{_stringLocalizer["Time"]}"" src=""{strImageData}"" style=""{width}; {height}; {top}"" />
                                                <div class=""item-user-sign-style"" style=""{fontsize}"">{AppUtils.HtmlEncode(OutputHelper.FormatUserInfo(sign.user_name, sign.user_leader_title, sign.user_type))}</div>
                                            </div>
                                            {clear}";
                    }
                } else
                {
                    strSignInfo = $@"<div id=""jsImageSignInfo"" class=""item-user-sign"" style=""{fontsize}"">
                                                {strImgTitleSignInfo}
                                                <img id=""jsImageImgInfo"" class=""item-user-sign-mark"" alt=""{_stringLocalizer["Time"]}"" src=""{strImageData}"" style=""{width}; {height}; {top}"" />
                                            </div>
                                            {clear}";
                }
            }
            else
            {
                // Without tip size settings, the fragment uses a fixed 16px font, has no signer
                // caption and no clearing div, and keeps the native or empty width and height
                // values.
                strImgTitleSignInfo = $"<div class=\"item-info\">{_stringLocalizer["Time"]}：{strSignData.format()}</div>";
                strSignInfo = $@"<div id=""jsImageSignInfo"" class=""item-user-sign"" style=""font-size:16px;"">
                                                {strImgTitleSignInfo}
                                                <img id=""jsImageImgInfo"" class=""item-user-sign-mark"" alt=""{_stringLocalizer["Time"]}"" src=""{strImageData}"" style=""{width}; {height}; {top}"" />
                                            </div>
                                            {clear}";
            }
        }
    }
}
