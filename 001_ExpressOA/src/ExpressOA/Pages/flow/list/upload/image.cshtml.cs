/*
 * Handles image uploads and removals for a form item of a workflow run. OnPost stores an uploaded
 * file through the cloud handler, under the run's directories or the tenant's temp folder. It
 * registers the file with FormService and returns its id and URLs as JSON. OnGetRemoveAll and
 * OnGetRemove read the item's _AttachId and _FileName lists from the extended item data, delete
 * files through deleteSingleAttach, and write the shortened data back. E-ink devices get a
 * redirect to the item page instead of JSON.
 */
using Microsoft.AspNetCore.Authorization;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Globalization;
using System.Threading;
using System.Web;
using ExpressBase.Common;
using ExpressOA;
using ExpressOA.Pages.devs;
using ExpressOA.Pages.users;
using ExpressFlow.Data;
using ExpressFlow.Shared;
using ExpressFlow.Shared.Objects;

namespace ExpressOA.Pages.flow.list.upload
{
    [Microsoft.AspNetCore.Mvc.RequestFormLimits(MultipartBodyLengthLimit = 2147483648)]
    [Microsoft.AspNetCore.Mvc.RequestSizeLimit(2147483648)]
    [Microsoft.AspNetCore.Mvc.ValidateAntiForgeryToken]
    [Authorize]
    public partial class imageModel : FlowFormPageModel
    {
        [Microsoft.AspNetCore.Mvc.BindProperty(Name = "id", SupportsGet = true)]
        public long longRunId { get; set; } = 0L;
        [Microsoft.AspNetCore.Mvc.BindProperty(Name = "item_id", SupportsGet = true)]
        public string strItemId { get; set; }

        /// <summary>
        /// Only the first file with a name is processed, because the loop returns after it, so
        /// later files in the same request are not stored. Any exception, including a failed
        /// registration or a missing form, ends in Status = false.
        /// </summary>
        public ActionResult OnPost(IList<IFormFile> uploadFiles)
        {
            try
            {
                // Prepared location date
                WFFormRecord oFormRecord = new WFFormRecord();
                // For an existing run, the record comes from request services and only its
                // extended item data is filled by GetItemData, which throws when the run's form
                // cannot be loaded.
                if (longRunId > 0L)
                {
                    oFormRecord = (HttpContext.RequestServices.GetService(typeof(WFFormRecord)) as WFFormRecord);
                    this.GetItemData(longRunId, strItemId, ref oFormRecord.ExtendedItemData);
                }

                // Attachment directory
                string attachPath;
                if (longRunId > 0L)
                {
                    // With app dir 3, form dir 7 and file id 12 the path is 3/7/12/; without a
                    // run, the file goes to the tenant's temp folder.
                    attachPath = string.Format("{0}/{1}/{2}/", oFormRecord.WFAppDirId, oFormRecord.WFFormDirId, oFormRecord.WFFormFileId);
                }
                else
                    attachPath = $"{_user.TenantDirId}/temp/";
                                
                foreach (var file in uploadFiles)
                {
                    if (file.FileName != null)
                    {
                        string fileNamePoint;
                        string strFilePath;
                        var strFileName = file.FileName;
                        // PNG and JPEG uploads always get .png or .jpg appended, so photo.png
                        // becomes photo.png.png and splits into base photo.png with extension png.
                        if (file.ContentType == AppConst.MIME_PNG)
                        {
                            strFileName += ".png";
                        }
                        else if(file.ContentType == AppConst.MIME_JPEG)
                        {
                            strFileName += ".jpg";
                        }
                        int num2 = strFileName.LastIndexOf('.');
                        // The extension is the text after the last dot, accepted only if it has no
                        // invalid file-name characters or slashes. Otherwise the whole name is
                        // kept as the base with no extension, as for a.b/c.
                        if (num2 == -1
                            || strFileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars(), num2 + 1) >= 0
                            || strFileName.IndexOfAny(new[] { '/', '\\' }, num2 + 1) >= 0)
                        {
                            fileNamePoint = string.Empty;
                            strFilePath = strFileName;
                        }
                        else
                        {
                            fileNamePoint = strFileName[(num2 + 1)..];
                            strFilePath = strFileName[..num2].Trim();
                        }

                        // Form fields are not allowed to store Chinese characters. Here, store in Base64 format.
                        var strFileNameBase64 = AppDataHandler.UnicodeStringToBase64(strFilePath);
                        // Only the base is Base64-encoded and the extension stays readable, so
                        // base photo with extension jpg becomes the Base64 of photo followed by
                        // .jpg.
                        strFilePath = fileNamePoint.Length > 0 ? $"{strFileNameBase64}.{fileNamePoint}" : $"{strFileNameBase64}";


                        // Binary data to file
                        var pCloudHandler = this.RecruitCloudHandler();

                        // The name returned by SaveAttachment, not the requested path, is used for
                        // the download URL and the stored properties.
                        var fileName = pCloudHandler.SaveAttachment(file.OpenReadStream(), attachPath + strFilePath, this._LocationId, CancellationToken.None);
                        string downloadUrl = pCloudHandler.GetFileDownloadUrl(fileName);

                        // A fresh GUID identifies the attachment and is also nested under
                        // after.attach_id in the properties.
                        string attachId = AppUtils.CreateGuid();
                        StringDictionary openProperties = AppDataHandler.ToStringDictionary(new {
                            display_name = file.FileName,
                            unique_file_name = fileName,
                            sha_hash = "",
                            sm3_hash = "",
                            file_size = file.Length,
                            content_type = file.ContentType,
                            upload_time = PDataTimeHelper.ConvertDateTimeSqlServerToSqlite(DateTime.Now.ToString("o", CultureInfo.InvariantCulture)),
                            upload_by_id = _user.UserId,
                            upload_by_name = _user.FullName,
                            upload_by_team = _user.GroupIds,
                            upload_by_l1 = _user.FullDeptPath,
                            after = new {
                                attach_id = attachId
                            }
                        });


                        // Connect to OSS service and upload files
                        Response<AppOpenFile> fileDTO = this.FormService.SaveUploadFile(attachId, downloadUrl, openProperties);
                        // A failed registration throws, and the catch below turns it into Status =
                        // false.
                        if (!fileDTO.Status)
                        {
                            throw new Exception(fileDTO.Message);
                        }

                        // Eink page refresh.
                        if (Request.Headers.TryGetValue(AppConst.REQUEST_DEVICE_TYPE, out var deviceType) && deviceType == "eink")
                        {
                            // E-ink clients are redirected to the item page after the first saved
                            // file instead of receiving JSON.
                            return RedirectToPage("/flow/list/get", new { id = longRunId.ToString(), item_id = strItemId });
                        }

                        return new JsonResult(new {
                            Status = true,
                            Id = attachId,
                            DisplayName = file.FileName,
                            UniqueName = fileName,
                            SHAHash = fileDTO.Result.FormFile.SHAHash,
                            SM3Hash = fileDTO.Result.FormFile.SM3Hash,
                            DownloadUrl = downloadUrl,
                            Length = file.Length,
                            ContentType = file.ContentType
                        });
                    }
                }
                // Reached when the list is empty or every file has a null name.
                return new JsonResult(new { Status = false });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in uploading file in {nameof(imageModel)}", ex);
                return new JsonResult(new { Status = false });
            }
        }

        /// <summary>
        /// Removes every attachment of the item and both list keys from the item data. Status is
        /// false when the run id is not positive, the form cannot be loaded, or the item has no
        /// attachment list.
        /// </summary>
        public ActionResult OnGetRemoveAll()
        {
            if (longRunId > 0L)
            {
                if (GetForm(longRunId, out WFFormRecord wfFormRecord))
                {
                    string strJsonAttachId = string.Concat(strItemId, "_AttachId"), strJsonFileName = string.Concat(strItemId, "_FileName");
                    if (!(DataHelper.JsonGetValue(wfFormRecord.ExtendedItemData, strJsonAttachId) == null))
                    {
                        string strNewItemData;

                        // Each key holds JSON with a comma-separated arr. Ids and file names are
                        // paired by position, so the file-name list needs at least as many entries
                        // as the id list.
                        string[] array = DataHelper.JsonGetValue(DataHelper.JsonGetValue(wfFormRecord.ExtendedItemData, strJsonAttachId), "arr").Split(',', StringSplitOptions.RemoveEmptyEntries);
                        string[] array2 = DataHelper.JsonGetValue(DataHelper.JsonGetValue(wfFormRecord.ExtendedItemData, strJsonFileName), "arr").Split(',', StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < array.Length; i++)
                        {
                            this.deleteSingleAttach(array[i], array2[i]);
                        }

                        // Delete file information from form item data
                        strNewItemData = DataHelper.JsonDelete(wfFormRecord.ExtendedItemData, strJsonAttachId);
                        strNewItemData = DataHelper.JsonDelete(strNewItemData, strJsonFileName);
                        this.FormService.UpdateItemData(longRunId, strNewItemData);

                        // Eink page refresh.
                        if (Request.Headers.TryGetValue(AppConst.REQUEST_DEVICE_TYPE, out var deviceType) && deviceType == "eink")
                        {
                            return RedirectToPage("/flow/list/get", new { id = longRunId.ToString(), item_id = strItemId });
                        }
                        return new JsonResult(new { Status = true });
                    }
                }
                    
            }
            return new JsonResult(new { Status = false });
        }

        /// <summary>
        /// Removes one attachment whose id equals item_id. If the item has no attachment list yet,
        /// it stores extended_data holding arr set to item_id followed by a comma and reports
        /// success.
        /// </summary>
        public ActionResult OnGetRemove()
        {
            if (longRunId > 0L)
            {
                if (GetForm(longRunId, out WFFormRecord wfFormRecord))
                {
                    string strJsonAttachId = string.Concat(strItemId, "_AttachId"), strJsonFileName = string.Concat(strItemId, "_FileName");
                    string jsonValue = DataHelper.JsonGetValue(wfFormRecord.ExtendedItemData, strJsonAttachId);
                    string strNewItemData;

                    if (jsonValue == null)
                    {
                        strNewItemData = AppDataHandler.ObjectToJson(new { arr = string.Concat(strItemId, ",") });
                        strNewItemData = AppDataHandler.ObjectToJson(AppDataHandler.ToDictionary(new {
                            extended_data = strNewItemData
                        }));
                        this.FormService.UpdateExtendedData(longRunId, strNewItemData);

                        return new JsonResult(new { Status = true });
                    }

                    string[] array = DataHelper.JsonGetValue(DataHelper.JsonGetValue(wfFormRecord.ExtendedItemData, strJsonAttachId), "arr").Split(',', StringSplitOptions.RemoveEmptyEntries);
                    string[] array2 = DataHelper.JsonGetValue(DataHelper.JsonGetValue(wfFormRecord.ExtendedItemData, strJsonFileName), "arr").Split(',', StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < array.Length; i++)
                    {
                        // Only the first matching position deletes a file, while the rewritten arr
                        // drops every entry equal to item_id. When nothing matches, no data
                        // changes, yet Status true is still returned.
                        if (array[i] == strItemId)
                        {
                            this.deleteSingleAttach(array[i], array2[i]);
                            // Delete file information from the form
                            strNewItemData = DataHelper.JsonReplace(jsonValue, "arr", string.Join(',', array.Where((string arr) => arr != strItemId)));
                            strNewItemData = DataHelper.JsonReplace(wfFormRecord.ExtendedItemData, strJsonAttachId, strNewItemData);

                            // Delete file information from form item data
                            this.FormService.UpdateExtendedData(longRunId, strNewItemData);
                            break;
                        }
                    }

                    // Eink page refresh.
                    if (Request.Headers.TryGetValue(AppConst.REQUEST_DEVICE_TYPE, out var deviceType) && deviceType == "eink")
                    {
                        return RedirectToPage("/flow/list/get", new { id = longRunId.ToString(), item_id = strItemId });
                    }

                    return new JsonResult(new { Status = true });
                }
            }
            return new JsonResult(new { Status = false });
        }


        // Delete the file - Delete binary and database information
        private void deleteSingleAttach(string attachmentId,string fileName)
        {
            // Connect to OSS service and delete file
            var pCloudHandler = this.RecruitCloudHandler();
            // Deletes the stored file first, and the FlowAttach record only if that succeeded.
            // Failures on either step are only written to the console.
            if (pCloudHandler.DeleteAttachment(fileName, this._LocationId, CancellationToken.None))
            {
                // Delete database
                string errMessage;
                using (AppDataHandler dbHandler = this.RecruitDataHandler())
                {
                    // FormService is handed the handler and transaction before the delete call.
                    DbTransaction transaction = dbHandler.CreateTransaction();
                    this.FormService.IncludeAdditionObject(dbHandler, transaction);

                    // Delete FlowAttach table
                    if(!this.FormService.DeleteUploadedFile(attachmentId, out errMessage))
                    {
                        Console.WriteLine($"Error deleting FlowAttach database of {attachmentId} {nameof(imageModel)} {errMessage}");
                    }
                }
            }
            else
            {
                Console.WriteLine($"Error deleting file of {nameof(imageModel)}");
            }
        }

        // Get item data
        private void GetItemData(long runId, string itemId, ref string itemData)
        {
            // Cleared first, so the caller's ref string stays empty unless the form loads. A
            // missing form throws UnauthorizedAccessException, which OnPost's catch turns into
            // Status = false.
            itemData = string.Empty;
            if (GetForm(runId, out WFFormRecord formRecord))
            {
                int type = FormDesign.GetFormItemType(formRecord.FormDesignRecord, itemId);
                string jsonKey = FormDesign.GetItemDataName(type, itemId);
                itemData = DataHelper.JsonGetValue(formRecord.ExtendedItemData, jsonKey);
            }
            else throw new UnauthorizedAccessException($"No form of run {runId} for this user");
        }
    }
}
