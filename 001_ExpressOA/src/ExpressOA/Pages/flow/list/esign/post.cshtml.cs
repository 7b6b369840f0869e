/*
 * Saves a newly drawn e-signature for one item of a workflow run and answers with an HTML fragment
 * showing it. The posted payload is decrypted first, and denied or empty payloads end early. With
 * a serial-number header and a loadable form, the database steps run inside one BMETrans. These
 * write the sign record and attachment and update the item's extended data, attachment formats and
 * flow attachments. DoAfterFormPost can stop the save before Commit. Afterwards the page may copy
 * files to the cloud drive, builds the response, and logs a save_sign operation.
 */
using ExpressOA;
using ExpressOA.Pages.devs;
using ExpressFlow.Data;
using ExpressFlow.Shared;
using ExpressFlow.Shared.Objects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.flow.list.esign
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public partial class postModel : FlowFormPageModel
    {
        [Microsoft.AspNetCore.Mvc.BindProperty(Name = "id", SupportsGet = true)]
        public long longRunId { get; set; } = 0L;

        [Microsoft.AspNetCore.Mvc.BindProperty(Name = "item_id", SupportsGet = true)]
        public string strItemId { get; set; }

        public string strResponseText { get; set; }

        public void OnPostAsync()
        {
            strResponseText = string.Empty;
            // A null result means the payload could not be decrypted, and the callback denies the
            // request. An empty image returns the no-content marker without touching the form.
            IESignDTO? eSignDTO = TryDecryptEsign();
            if (eSignDTO == null)
            {
                FormDeniedException?.Invoke();
                return;
            }
            else if (eSignDTO.ImageData.Length == 0)
            {
                strResponseText = AppConst.PAGE_NONE_CONTENT;
                return;
            }

            // Without the serial-number header or a readable form, nothing is saved and the
            // response stays empty.
            if (Request.Headers.TryGetValue(AppConst.REQUEST_SERIAL_NUMBER, out var strSerialNumber)
              && GetForm(longRunId, out WFFormRecord wfFormRecord))
            {
                int type = wfFormRecord.FormDesignRecord.ItemType(strItemId);
                // Signature, geo signature and geo tagging items get their reflection update
                // before the transaction is opened.
                if (type == EFormItemType.Signature || type == EFormItemType.GeoSignature || type == EFormItemType.GeoTagging)
                {
                    // esign_afterdatasaved
                    AppUtils.UpdateESignReflection(longRunId, strItemId, type, false);
                }


                // The preview id hashes page name, user id and login token, so each user session
                // gets its own preview image path: REPLY_PAGE_IMAGE with its file name replaced by
                // that hash.
                string strPreviewId = AppDataHandler.Md5Encode($"{AppConst.FORM_LIST_PAGE}{this._user.UserId}{this._user.LoginToken}");
                string strPreviewPageImagePath = AppConst.REPLY_PAGE_IMAGE.Replace(System.IO.Path.GetFileName(AppConst.REPLY_PAGE_IMAGE), strPreviewId);

                string strInitiatorName = _stringLocalizer["sponsor"].Value;
                // The name defaults to the sponsor label. Only signature and geo signature items
                // where the user is an approver in the item data switch to the approver label.
                if((type == EFormItemType.Signature || type == EFormItemType.GeoSignature) && AppUtils.IsApprover(wfFormRecord.ExtendedItemData, strItemId))
                {
                    strInitiatorName = _stringLocalizer["approver"].Value;
                }

                string strImageData;
                long longFlowId;

                // esign_afterinsertbinarydata
                using (BMETrans oTrans = new BMETrans(this._mdDb.Config))
                {
                    // RecruitData stores the sign data within the transaction and returns its id,
                    // which names the attachment written next.
                    int intESignId = DBUpdateApproveTable.RecruitData(oTrans, longRunId, strSerialNumber, strItemId, eSignDTO);

                    string strUniqueFileName = string.Format("{0}.png", this.WFManager.WriteFileToAttachment(AppConst.APP_ESIGN, intESignId.ToString(), eSignDTO.Addition, eSignDTO.ImageData));
                    // Any earlier preview image at the same path is deleted and replaced with the
                    // new bytes before its path is handed to the merge steps.
                    if (Path.Exists(strPreviewPageImagePath)) System.IO.File.Delete(strPreviewPageImagePath);
                    System.IO.File.WriteAllBytes(strPreviewPageImagePath, eSignDTO.ImageData);

                    strImageData = $"data:image/png;base64,{Convert.ToBase64String(eSignDTO.ImageData)}";

                    var wfFile = this.WFManager.GetESignFile(intESignId.ToString());
                    string downloadUrl = this.WFManager.FileUploaderHandler.GetFileDownloadUrl(strUniqueFileName);


                    eSignDTO.DisplayName = $@" / {_stringLocalizer["sign_title"] }{_stringLocalizer["sign_esign"]} / { _user.LoginName} / {longRunId}";

                    string strPreviewBodyContent;
                    AppSignData? appSignInfo;
                    string strBodyContent = FormDesign.GetItemFromRecord(wfFormRecord.FormDesignRecord, AppConst.EXPRESSFORM_BODY);
                    longFlowId = wfFormRecord.FlowRecord.flow_id;

                    // The quote-template merge is used when the form has a body and the item data
                    // lacks S_ExEd_MailTitle; otherwise the output-process merge runs. Both yield
                    // the sign info JSON and the preview body content.
                    if (strBodyContent != string.Empty && wfFormRecord.ExtendedItemData.IndexOf("S_ExEd_MailTitle") <= -1)
                    {
                        appSignInfo = DataHelper.JsonToSignInfo(QuoteTemplate.MergeExtendedData(this.WFManager, longFlowId
                            , strItemId, wfFormRecord.ExtendedItemData, downloadUrl, strPreviewPageImagePath, out strPreviewBodyContent));
                    }
                    else
                    {
                        appSignInfo = DataHelper.JsonToSignInfo(OutputProcess.MergeExtendedData(this.WFManager
                            , wfFormRecord.FlowRecord.flow_id, strItemId, wfFormRecord.ExtendedItemData, downloadUrl, strPreviewPageImagePath
                            , out strPreviewBodyContent));
                    }

                    // Extended item data is passed by ref, so the record holds the updated data
                    // for the attachment and flow steps that follow.
                    bool bUpdateExtendedData = AppUpdateFormPost.SaveExtendedData(oTrans, this.WFManager, longRunId, type, strItemId
                        , ref wfFormRecord.ExtendedItemData, new List<string> { downloadUrl }, intESignId);

                    ExtendedOperateData appEOD = new ExtendedOperateData()
                    {
                        longFormId = longRunId,
                        wfFormRecord = wfFormRecord,
                        initiatorName = strInitiatorName,
                        itemUniqueName = strItemId,
                        itemBodyContent = AppConst.ESIGN_SIGN_REMARK_FORMAT,
                    };
                    AppUpdateFormPost.OperateAttachmentFormat(oTrans, appEOD);

                    // esign_afterinserteachattach
                    string strWordPreviewPath = AppConst.REPLY_PAGE_IMAGE.Replace(System.IO.Path.GetFileName(AppConst.REPLY_PAGE_IMAGE), strPreviewId);
                    string strAttachName = $@"{_stringLocalizer["sign_title"].Value}{_stringLocalizer["sign_esign"].Value}";
                    AppUpdateFormPost.FlowAttachData(oTrans, this.WFManager, longFlowId, strAttachName
                        , wfFormRecord.ExtendedItemData, wfFormRecord.FormDesignRecord, AppConst.ESIGN_SIGN_REMARK_FORMAT, new object[]{ strWordPreviewPath, appEOD.itemBodyContent });

                    // A non-empty result from DoAfterFormPost stops the save. The preview image is
                    // removed and the message returned without Commit, which skips the cloud-drive
                    // step, the fragment and the log.
                    string strUpdateFormPost = AppUpdateFormPost.DoAfterFormPost(oTrans, this.WFManager, longRunId, _stringLocalizer);
                    if (strUpdateFormPost != string.Empty)
                    {
                        if (System.IO.Path.Exists(strPreviewPageImagePath)) System.IO.File.Delete(strPreviewPageImagePath);
                        strResponseText = strUpdateFormPost;
                        return;
                    }

                    // Commit is reached only after every step inside the transaction has returned
                    // without stopping the save.
                    oTrans.Commit();
                }

                //Auto save files to home directory
                if (AppConst.APP_MANAGEMENT.Find(p => p == AppConst.CLOUD_DRIVE) != null)
                {
                    this.LogicCloudDrive(longRunId, longFlowId, true, out _);
                }


                strResponseText = $@"
<div id=""jsESignCompleted"">
<img id=""jsImageImgInfo"" class=""item-user-sign-mark"" src=""{strImageData}"" style=""height: 100%;"" />
</div>
";
                // operation_id joins run and item, so run 42 and item Sign1 give 42_Sign1; the
                // hashes come from the decrypted payload.
                MDOperationLogRecord operationLog = new MDOperationLogRecord()
                {
                    actor_id = this._user.UserId,
                    actor_name = this._user.FullName,
                    actor_team = this._user.FullDeptPath,
                    role_name = this._user.RoleName,
                    operation_type = "save_sign",
                    operation_id = string.Concat(longRunId, "_", strItemId),
                    change_info = "",
                    node_id = strItemId,
                    operation_ip = HttpContext.GetRequestIPv4(),
                    browser_type = AppUtils.GetClientBrowserType(Request.Headers[AppConst.REQUEST_USER_AGENT]),
                    operation_version = "Express OA V" + AppConst.APP_VERSION,
                    other_info = AppDataHandler.ObjectToJson(new OtherInfo { sha_hash = eSignDTO.ShaHash, sm3_hash = eSignDTO.SM3Hash }),
                    operation_time = AppUtils.GetDBNow(),
                };
                this._mdDb.Create(operationLog);
            }
        }
    }
}
