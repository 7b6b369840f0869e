/*
 * Serves one stored e-signature image picked by id. For mobile clients whose run form loads, it
 * returns an HTML fragment instead of a file. The fragment holds the image as a PNG data URI, a
 * time caption, a signer caption, hidden inputs with the signer name and date, and an operation
 * log entry for the view. Other clients receive the raw PNG through FileResult. A missing image
 * invokes FormDeniedException and stops.
 */
using Microsoft.AspNetCore.Authorization;
using ExpressOA;
using ExpressOA.Pages.devs;
using ExpressOA.Pages.users;
using ExpressFlow.Data;
using ExpressFlow.Shared;
using ExpressFlow.Shared.Objects;

namespace ExpressOA.Pages.flow.list.esign
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public partial class fileModel : FlowFormPageModel
    {
        /// <summary>
        /// One-based position of the signature: the mobile branch reads SignData and Sign at
        /// intSignId - 1, so id 1 maps to element 0 and the id must be at least 1 on that path.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.BindProperty(Name = "id", SupportsGet = true)]
        public int intSignId { get; set; } = 0;
        [Microsoft.AspNetCore.Mvc.BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; } = 0L;

        /// <summary>
        /// Hash values from the query; they are copied only into the operation log's other_info.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.BindProperty(Name = "sha_hash", SupportsGet = true)]
        public string strShaHash { get; set; }
        [Microsoft.AspNetCore.Mvc.BindProperty(Name = "sm3_hash", SupportsGet = true)]
        public string strSm3Hash { get; set; }

        public string strResponseText { get; set; }

        public void OnGetAsync()
        {
            byte[] eSignFile = this.ESignService.GetESignFile(this.intSignId);
            if (eSignFile == null)
            {
                this.FormDeniedException?.Invoke();
                return;
            }

            // Since there is no width or height attribute, the CSS style should be specified as 100% in its place.
            string imageData = eSignFile == null ? string.Empty : $"data:image/png;base64,{Convert.ToBase64String(eSignFile)}";
            string width = string.Empty, height = string.Empty, top = string.Empty, clear = string.Empty;
            string imgTitleSignInfo = string.Empty, imgSignInfo = string.Empty;
            // Native app clients get a 100% size; both variables receive the width rule, and the
            // mobile branch overwrites them when tip size settings exist.
            if (AppUtils.GetUserAgent(Request.Headers).IsNative)
            {
                width = height = "width: 100%";
            }
            // Both checks are needed for the fragment path; a mobile request whose run cannot be
            // loaded falls through to the PNG file result.
            if (AppUtils.GetUserAgent(Request.Headers).IsMobile && GetForm(longRunId, out WFFormRecord wfFormRecord))
            {
                string strSignData = wfFormRecord.SignData[intSignId-1];
                ExpressFlow.Data.ESign eSignTipSize = this.ESignService.GetESignTipSize();
                if (eSignTipSize != null)
                {
                    int iTipSize = Convert.ToInt32(eSignTipSize.e_tip_size.ToString());
                    // Caption font is the configured tip size plus 4; for example, a tip size of
                    // 12 gives font-size:16px.
                    string fontsize = string.Format("font-size:{0}px", iTipSize+4);
                    // With an image, the picture is narrowed to 95% by 92% and followed by a
                    // clearing div; without one it fills 100%.
                    height = imageData.Length > 0 ? "height:92%" : "height:100%";
                    width = imageData.Length > 0 ? "width:95%" : "width:100%";
                    clear = imageData.Length > 0 ? "<div style=\"clear:both\"></div>" : "";
                    imgTitleSignInfo = $"<div class=\"item-info\" style=\"{fontsize}\">{_stringLocalizer["Time"]}：{strSignData.format()}</div>";
                    // When a signer entry exists, the caption shows the signer, and the delegate
                    // form is used only when on_behalf_name is set. Names pass through HtmlEncode
                    // before entering the markup.
                    if (wfFormRecord.Sign[intSignId - 1] != null)
                    {
                        ExpressFlow.Shared.Sign sign = wfFormRecord.Sign[intSignId - 1];
                        string approveInfo = string.Format("{0} （{1}：{2}）",
                            OutputHelper.FormatUserInfo(sign.user_name, sign.user_leader_title, sign.user_type),
                            _stringLocalizer["on_behalf_of"],
                            OutputHelper.FormatUserInfo(sign.on_behalf_name, sign.on_behalf_leader_title, sign.user_type)
                        );
                        if (sign.on_behalf_name != null)
                        {
                            imgSignInfo = $@"<div id=""jsImageSignInfo"" class=""item-user-sign"" style=""{fontsize}"">
                                                {imgTitleSignInfo}
                                                <img id=""jsImageImgInfo"" class=""item-user-sign-mark"" alt=""{_stringLocalizer["Time"]}"" src=""{imageData}"" style=""{width}; {height} {top}"" />
                                                <div class=""item-user-sign-style"" style=""{fontsize}"">{AppUtils.HtmlEncode(approveInfo)}</div>
                                            </div>
                                            {clear}";
                        }
                        else
                        {
                            imgSignInfo = $@"<div id=""jsImageSignInfo"" class=""item-user-sign"" style=""{fontsize}"">
                                                {imgTitleSignInfo}
                                                <img id=""jsImageImgInfo"" class=""item-user-sign-mark"" alt=""{_stringLocalizer["Time"]}"" src=""{imageData}"" style=""{width}; {height} {top}"" />
                                                <div class=""item-user-sign-style"" style=""{fontsize}"">
                                                    {AppUtils.HtmlEncode(OutputHelper.FormatUserInfo(sign.user_name, sign.user_leader_title, sign.user_type))}
                                                </div>
                                            </div>
                                            {clear}";
                        }

                        // Hidden fields carry the encoded signer name and the formatted sign date;
                        // the first assignment replaces any earlier OtherTips value.
                        OtherTips = string.Format("<input id=\"jsApprovalNameSign\" type=\"hidden\" value=\"{0}\"/>", AppUtils.HtmlEncode(OutputHelper.FormatUserInfo(sign.user_name, sign.user_leader_title, sign.user_type)));
                        OtherTips += string.Format("<input id=\"jsApprovalDateSign\" type=\"hidden\" value=\"{0}\"/>", strSignData.format());
                    }
                    else
                    {
                        imgSignInfo = $@"<div id=""jsImageSignInfo"" class=""item-user-sign"" style=""{fontsize}"">
                                                {imgTitleSignInfo}
                                                <img id=""jsImageImgInfo"" class=""item-user-sign-mark"" alt=""{_stringLocalizer["Time"]}"" src=""{imageData}"" style=""{width}; {height} {top}"" />
                                            </div>
                                            {clear}";
                    }

                    // The view is logged only when tip size settings exist; operation_id and
                    // node_id both carry the sign id.
                    MDOperationLogRecord operationLog = new MDOperationLogRecord()
                    {
                        actor_id = this._user.UserId,
                        actor_name = this._user.FullName,
                        actor_team = this._user.FullDeptPath,
                        role_name = this._user.RoleName,
                        operation_type = "view_sign",
                        operation_id = intSignId.ToString(),
                        change_info = "",
                        node_id = intSignId.ToString(),
                        operation_ip = HttpContext.GetRequestIPv4(),
                        browser_type = AppUtils.GetClientBrowserType(Request.Headers[AppConst.REQUEST_USER_AGENT]),
                        operation_version = "Express OA V" + AppConst.APP_VERSION,
                        other_info = AppDataHandler.ObjectToJson(new OtherInfo { sha_hash = strShaHash, sm3_hash = strSm3Hash }),
                        operation_time = AppUtils.GetDBNow(),
                    };
                    this._mdDb.Create(operationLog);
                }

                // If no tip size settings exist, the fragment stays empty and an empty response
                // text is returned.
                strResponseText = imgSignInfo;
                return;
            }

            // Non-mobile path: the PNG goes out as a download named unknown.png, and an exception
            // is thrown when TrySetValue does not accept it.
            FileContentResult fileResult = new FileContentResult(eSignFile, "image/png");
            fileResult.FileDownloadName = "unknown.png";
            if (!this.FileResult.TrySetValue(fileResult))
            {
                throw new Exception();
            }
        }
    }
}
