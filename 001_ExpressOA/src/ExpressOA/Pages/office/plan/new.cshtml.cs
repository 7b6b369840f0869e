/*
 * Creates a plan, with optional attachments. OnGet fills the defaults: an empty title, status 0, 0
 * percent, and the current user as responsible person, participant and manager. It also issues a
 * GUID that keys staged uploads and computes the size limit shown in the view. OnPost calls OnGet
 * again to repopulate the page after a validation or storage failure. OnPost checks the four
 * required fields, HTML-encodes title and content, adds the plan and keeps its new id. It then
 * attaches the files staged under the GUID and the files posted with the form, and redirects to
 * the plan list. Directly posted files go to local disk, Amazon S3 or Azure Storage by the
 * configured kind. When saving them fails or throws, the stored objects are deleted from that same
 * store.
 */
using ExpressOA.Base;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace ExpressOA.Pages.office.plan
{
    /// <summary>
    /// 新建计划页面逻辑类
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class newModel : PageModel
    {
        /// <summary>
        /// 本地化
        /// </summary>
        private readonly IStringLocalizer<newModel> _stringLocalizer;
        /// <summary>
        /// 计划标题
        /// </summary>
        [BindProperty]
        public string strName { get; set; }
        /// <summary>
        /// 计划负责人
        /// </summary>
        [BindProperty]
        public string ToId { get; set; }
        /// <summary>
        /// 计划实施人
        /// </summary>
        [BindProperty]
        public string ParticipatorId { get; set; }
        /// <summary>
        /// 计划主管
        /// </summary>
        [BindProperty]
        public string ManagerId { get; set; }
        /// <summary>
        /// 计划状态
        /// </summary>
        [BindProperty]
        public string strStatus { get; set; }
        /// <summary>
        /// 完成进度
        /// </summary>
        [BindProperty]
        public string strCompletedPercent { get; set; }
        /// <summary>
        /// 计划内容
        /// </summary>
        [BindProperty]
        public string strPlanContent { get; set; }
        /// <summary>
        /// 附件临时对应GUID
        /// </summary>
        [BindProperty]
        public string strTempGuid { get; set; }
        /// <summary>
        /// 一个附件的最大Byte数
        /// </summary>
        public long intMaxFileSize;
        /// <summary>
        /// 一条计划可以上传的附件最大Byte数
        /// </summary>
        public string strAttachMaxSize;
        /// <summary>
        /// 是否登录
        /// </summary>
        public bool isPost;
        /// <summary>
        /// 临时信息(成功、错误信息)
        /// </summary>
        public string strMessage;
        /// <summary>
        /// 文件储存类
        /// </summary>
        public string strStorageError;

        /// <summary>
        /// 构造函数,初始化本地化实例
        /// </summary>
        /// <param name="stringLocalizer">本地化</param>
        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// 页加载事件过程
        /// </summary>
        public void OnGet()
        {
            // Reading the message here also serves OnPost, which sets TempData["Message"] and then
            // calls this method in the same request.
            strMessage = TempData["Message"] as string;

            DataRow dr = User.GetCurrentUser();

            strName = "";
            strStatus = "0";
            
            strCompletedPercent = "0";

            // The same fid from the current user row is used for all three role fields, so a new
            // plan starts with the creator in every role.
            ToId = dr["fid"].ToString();
            
            ParticipatorId = dr["fid"].ToString();
            
            ManagerId = dr["fid"].ToString();

            isPost = HttpContext.User.Identity.IsAuthenticated;
            // A new GUID is issued for each render. The view posts it back as strTempGuid, and
            // OnPost uses it to find the files staged for this form.
            strTempGuid = Guid.NewGuid().ToString();

            intMaxFileSize = ExpressOA.Base.Sys.GetSys().fattachmaxsize;
            // Converts bytes to megabytes in floating point: 2097152 gives "2" and 3145728 gives
            // "3".
            strAttachMaxSize = (intMaxFileSize / 1024.0 / 1024).ToString();
        }

        /// <summary>
        /// 页Post事件过程
        /// </summary>
        public void OnPost()
        {
            // isPost holds the authentication state. An unauthenticated post only stores the login
            // message, and no plan is saved.
            isPost = User.Identity.IsAuthenticated;
            if (isPost == true)
            {
                // Every field is read from the raw form. A missing field reads as an empty string
                // through StringValues.ToString, not as null.
                strName = Request.Form["strName"].ToString();
                ToId = Request.Form["ToId"].ToString();
                ParticipatorId = Request.Form["ParticipatorId"].ToString();
                ManagerId = Request.Form["ManagerId"].ToString();
                strStatus = Request.Form["strStatus"].ToString();
                strCompletedPercent = Request.Form["strCompletedPercent"].ToString();
                strPlanContent = Request.Form["strPlanContent"].ToString();
                strTempGuid = Request.Form["strTempGuid"].ToString();

                // Only title, responsible person, participant and manager are required. On failure
                // OnGet runs again, which resets these fields to their defaults, issues a new GUID
                // and picks up the message just stored.
                if (string.IsNullOrEmpty(strName) || string.IsNullOrEmpty(ToId) || string.IsNullOrEmpty(ParticipatorId) || string.IsNullOrEmpty(ManagerId))
                {
                    TempData["Message"] = "计划标题,负责人,参与人,主管都不能为空!";
                    this.OnGet();
                    return;
                }

                // Title and content are stored HTML-encoded, so typed markup shows as text. Status
                // and percent go through int.Parse below, so a non-numeric value throws before the
                // plan is added.
                strName = global::System.Web.HttpUtility.HtmlEncode(strName);
                strPlanContent = global::System.Web.HttpUtility.HtmlEncode(strPlanContent);
                ExpressOA.Plan plan = new ExpressOA.Plan(long.Parse(User.Identity.Name));

                // The returned id ties every attachment record below to the new plan.
                long lngPlanId = plan.Add(strName, int.Parse(strStatus), int.Parse(strCompletedPercent), ToId,
                    ParticipatorId, ManagerId, strPlanContent, "", Guid.NewGuid());

                //附件
                string strAttachment = null;

                // strAttachment stays null when no GUID was posted, and is passed as null to
                // AddAttachment further down.
                if (!string.IsNullOrEmpty(strTempGuid))
                {
                    strAttachment = Request.Form["attachment"].ToString();

                    //转储附件
                    List<SelectListItem> listAttachment = new List<SelectListItem>();
                    //附件目录
                    string attachDir = ExpressOA.Base.Sys.GetSys().fattachdir;

                    ExpressOA.Base.Attachment sysAttachment = new ExpressOA.Base.Attachment();
                    // Moves the files staged under the GUID and fills listAttachment. A null
                    // strError means success, and attachSize carries the size stored through
                    // UpdateAttachment.
                    sysAttachment.MoveAttachment("plan", strTempGuid, strAttachment, long.Parse(User.Identity.Name), listAttachment, out string strError, out string attachSize);
                    if (strError == null)
                    {
                        bool isSuccess = plan.UpdateAttachment(lngPlanId, strAttachment, attachSize.ToString());

                        if (isSuccess == false)
                        {
                            // Clears the listed attachments and the staging entries, then re-runs
                            // OnGet to show the message. The staging entries for the GUID are
                            // cleared again after both outcomes.
                            sysAttachment.Clear(listAttachment, attachDir);
                            sysAttachment.clear("plan", strTempGuid);
                            TempData["Message"] = "计划保存过程中发生系统错误,请管理员查日志!";
                            this.OnGet();
                        }
                    }
                    else
                    {
                        sysAttachment.Clear(listAttachment, attachDir);
                        sysAttachment.clear("plan", strTempGuid);
                        TempData["Message"] = strError;
                        this.OnGet();
                    }

                    //清除缓存
                    sysAttachment.clear("plan", strTempGuid);
                }

                //判断是否有附件
                if (Request.Form.Files != null && Request.Form.Files.Count > 0)
                {
                    //清空附件列列表
                    SelectListItem[] attachments = [];

                    //附件目录
                    string attachDir = ExpressOA.Base.Sys.GetSys().fattachdir;

                    //存储桶名
                    string bucketName = null;
                    //容器名
                    string containerName = null;

                    //文件储存类
                    strStorageError = ExpressOA.Base.Sys.GetStorage();

                    //上传附件
                    foreach (IFormFile file in Request.Form.Files)
                    {
                        //附件文件名
                        string fileName = attachDir + Global.FILE_DIR_SPLITE_STRING + file.FileName;
                        //附件后缀
                        string fileExtension = fileName.Substring(fileName.LastIndexOf(".") + 1).ToLower();
                        

                        //一个附件的最大Byte数
                        intMaxFileSize = ExpressOA.Base.Sys.GetSys().fattachmaxsize;
                        // The limit is read again for each file, so the message below reports the
                        // configured value in megabytes.
                        strAttachMaxSize = (intMaxFileSize / 1024.0 / 1024).ToString();

                        // An empty or oversized file stores a message, re-runs OnGet and returns
                        // at once. The plan itself is already saved at this point.
                        if (file.Length == 0 || file.Length > intMaxFileSize || fileName == "")
                        {
                            TempData["Message"] = "您上传的文件" + file.Name + "不是有效文件,或文件大小不能超过" + strAttachMaxSize + "M!";
                            this.OnGet();
                            return;
                        }

                        // strStorageError holds the storage kind, not an error. The same value
                        // later chooses how stored files are deleted.
                        switch (strStorageError)
                        {
                            case ExpressOA.Base.Sys.LOCAL_STORAGE:
                                {
                                    string uploadFilepath, physicalPath;
                                    string webRootPath = ExpressOA.Base.Sys.GetSys().WebRootPath;

                                    // Local files go to attachDir/year/month/ under the web root,
                                    // with the month unpadded. The directory is created on demand,
                                    // and CreateDirectory does nothing when it already exists.
                                    uploadFilepath = "/" + attachDir + "/" + DateTime.Now.Year.ToString() + "/" + DateTime.Now.Month.ToString() + "/";
                                    physicalPath = webRootPath + uploadFilepath;

                                    //创建目录
                                    Directory.CreateDirectory(physicalPath);

                                    //文件名称
                                    string filename = Global.NewFullPath(Path.GetFileName(file.FileName));
                                    //完整路径名
                                    string fullPath = physicalPath + filename;

                                    //保存文件
                                    using (var stream = new FileStream(fullPath, FileMode.Create))
                                    {
                                        // FileMode.Create overwrites any existing file, so
                                        // uniqueness depends on the name from Global.NewFullPath.
                                        file.CopyTo(stream);
                                    }

                                    //生成附近Item
                                    Array.Resize(ref attachments, attachments.Length + 1);
                                    // The array grows by one for each stored file, so after three
                                    // files it holds three entries in upload order. Each value
                                    // packs "path;extension;yyyyMMdd", with the path relative to
                                    // the web root.
                                    attachments[attachments.Length - 1] = new SelectListItem(Path.GetFileName(file.FileName), uploadFilepath + filename + ";"
                                        + fileExtension + ";" + DateTime.Now.ToString("yyyyMMdd"));
                                    break;
                                }
                            case ExpressOA.Base.Sys.AWSS3_STORAGE:
                                {
                                    // bucketName, and containerName below, are declared outside
                                    // the loop because the delete code after the loop needs them
                                    // to remove the same objects.
                                    bucketName = ExpressOA.Base.Sys.GetSys().ActiveAWSS3Storage.Bucketname;

                                    // The object key is attachDir/year/month/ followed by the name
                                    // from File.NewFileName.
                                    string covertPath = attachDir + @"/" + DateTime.Now.Year.ToString() + @"/" + DateTime.Now.Month.ToString() + @"/";

                                    //文件名称
                                    string filename = ExpressOA.Base.File.NewFileName(file.FileName);

                                    //上传到Amazon S3
                                    ExpressOA.Base.File.AmazonS3Upload(bucketName, covertPath + filename, file.OpenReadStream());

                                    //生成附近Item
                                    Array.Resize(ref attachments, attachments.Length + 1);
                                    attachments[attachments.Length - 1] = new SelectListItem(file.FileName, covertPath + filename + @";"
                                        + fileExtension + @";" + DateTime.Now.ToString("yyyyMMdd"));
                                    break;
                                }
                            case ExpressOA.Base.Sys.AZURE_STORAGE:
                                {
                                    // The container name is trimmed, and the blob path is built
                                    // the same way as the S3 key.
                                    containerName = ExpressOA.Base.Sys.GetSys().ActiveAzureStorage.Containername.Trim();
                                    string filename = ExpressOA.Base.File.NewFileName(file.FileName);
                                    string covertPath = attachDir + @"/" + DateTime.Now.Year.ToString() + @"/" + DateTime.Now.Month.ToString() + @"/";
                                    string strSaveFilename = covertPath + filename;

                                    //上传到Azure Storage
                                    ExpressOA.Base.File.AzureStorageUpload(containerName, strSaveFilename, file.OpenReadStream());

                                    //生成附近Item
                                    Array.Resize(ref attachments, attachments.Length + 1);
                                    attachments[attachments.Length - 1] = new SelectListItem(file.FileName, covertPath + filename + @";"
                                        + fileExtension + @";" + DateTime.Now.ToString("yyyyMMdd"));
                                    break;
                                }
                        }// end_of switch
                    }// end_of foreach

                    if (attachments.Count() > 0)
                    {
                        try
                        {
                            // Records every stored file on the new plan in one call. An exception
                            // from this call or from the cleanup loop goes to the catch block
                            // below.
                            bool b = plan.AddAttachment(lngPlanId, strAttachment, ExpressOA.Base.Attachment.GetAttachmentSaveString(attachments, long.Parse(User.Identity.Name)));

                            foreach (SelectListItem item in attachments)
                            {
                                // The stored path is the text before the first ';': the value
                                // "dir/x.pdf;pdf;d" gives "dir/x.pdf". This is the S3 key or blob
                                // path used for deletion.
                                string fsaveFilename = item.Value.Substring(0, item.Value.IndexOf(";"));

                                // When the plan did not accept the attachments, each entry is
                                // removed from its store and the error message is stored. OnGet
                                // re-runs for each entry.
                                if (b == false)
                                {
                                    //保存不成功删除文件
                                    switch (strStorageError)
                                    {
                                        case ExpressOA.Base.Sys.LOCAL_STORAGE:
                                            {
                                                fsaveFilename = ExpressOA.Base.Sys.GetSys().WebRootPath + fsaveFilename;

                                                if (global::System.IO.File.Exists(item.Value.Substring(0, item.Value.IndexOf(";"))))
                                                {
                                                    global::System.IO.File.Delete(item.Value.Substring(0, item.Value.IndexOf(";")));
                                                }
                                                else
                                                {
                                                    TempData["Message"] = "计划保存过程中发生系统错误,请管理员查日志!";
                                                    this.OnGet();
                                                }
                                                break;
                                            }
                                        case ExpressOA.Base.Sys.AWSS3_STORAGE:
                                            {
                                                ExpressOA.Base.File afile = new ExpressOA.Base.File();
                                                // Deletes the S3 object by the same key it was
                                                // uploaded under, in the bucket captured during the
                                                // upload loop.
                                                afile.DeleteS3Object(bucketName, fsaveFilename);

                                                break;
                                            }
                                        case ExpressOA.Base.Sys.AZURE_STORAGE:
                                            {
                                                // Deletes the blob by the path it was uploaded
                                                // under, in the container captured during the upload
                                                // loop.
                                                ExpressOA.Base.File.AzureStorageDelete(containerName, fsaveFilename);
                                                break;
                                            }
                                    }// end_of switch

                                    TempData["Message"] = "计划保存过程中发生系统错误,请管理员查日志!";
                                    this.OnGet();
                                }
                                else
                                {
                                    //保存成功后删除物理路径该次的附件
                                    switch (strStorageError)
                                    {
                                        case ExpressOA.Base.Sys.LOCAL_STORAGE:
                                            {
                                                if (global::System.IO.File.Exists(item.Value.Substring(0, item.Value.IndexOf(";"))))
                                                {
                                                    global::System.IO.File.Delete(item.Value.Substring(0, item.Value.IndexOf(";")));
                                                }
                                                break;
                                            }
                                        case ExpressOA.Base.Sys.AWSS3_STORAGE:
                                            { break; }
                                        case ExpressOA.Base.Sys.AZURE_STORAGE:
                                            { break; }
                                    }
                                }
                            }// end_of foreach

                        }
                        catch (Exception)
                        {
                            // On any exception, every stored entry is deleted from the store that
                            // strStorageError names, and the error message is set for each one.
                            foreach (SelectListItem item in attachments)
                            {
                                string fsaveFilename = item.Value.Substring(0, item.Value.IndexOf(";"));

                                //保存不成功删除文件
                                switch (strStorageError)
                                {
                                    case ExpressOA.Base.Sys.LOCAL_STORAGE:
                                        {
                                            fsaveFilename = ExpressOA.Base.Sys.GetSys().WebRootPath + fsaveFilename;

                                            if (global::System.IO.File.Exists(item.Value.Substring(0, item.Value.IndexOf(";"))))
                                            {
                                                global::System.IO.File.Delete(item.Value.Substring(0, item.Value.IndexOf(";")));
                                            }
                                            else
                                            {
                                                TempData["Message"] = "计划保存过程中发生系统错误,请管理员查日志!";
                                                this.OnGet();
                                            }
                                            break;
                                        }
                                    case ExpressOA.Base.Sys.AWSS3_STORAGE:
                                        {
                                            ExpressOA.Base.File afile = new ExpressOA.Base.File();
                                            afile.DeleteS3Object(bucketName, fsaveFilename.Substring(fsaveFilename.IndexOf("/") + 1));
                                            break;
                                        }
                                    case ExpressOA.Base.Sys.AZURE_STORAGE:
                                        {
                                            ExpressOA.Base.File.AzureStorageDelete(containerName, fsaveFilename);
                                            break;
                                        }
                                }// end_of switch

                                TempData["Message"] = "计划保存过程中发生系统错误,请管理员查日志!";
                                this.OnGet();
                            }
                        }// end_of try
                    }// end_of if
                }// end_of if

                // Every authenticated post that got past the field check and the size check ends
                // with this redirect to the plan list.
                Response.Redirect("index");
            }
            else
            {
                // The login prompt, with its link, is stored in TempData for a later page. This
                // request renders with no data.
                TempData["Message"] = "请先登录! " + "<a href=\"" + "login?redirectUrl=PostLoginRedirectUrl" + "\">" + "如果您未注册,请先点击此处注册后登录.</a>";
            }
        }
    }
}
