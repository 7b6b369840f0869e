/*
 * Shows one plan with its recent logs and accepts a new progress log with attachments. OnGet
 * builds the progress dropdown and loads the plan header and the creator's department and name. It
 * also loads the month of the single log fetched at offset 0, the total log count and the first
 * page of logs, and issues a fresh GUID as the key for staged uploads. OnPost validates progress
 * and content, HTML-encodes and writes the log, then handles two kinds of attachment. Files staged
 * under the GUID are moved through Attachment.MoveAttachment. Files posted with the form are
 * written to local disk, Amazon S3 or Azure Storage, according to the configured storage kind, and
 * recorded on the plan. It ends with a redirect back to the same plan, or to the default page when
 * the plan row is gone.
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
    /// 写日志页面逻辑类
    /// </summary>
    [ValidateAntiForgeryToken]
    [Authorize]
    public class logModel : PageModel
    {
        /// <summary>
        /// 本地化
        /// </summary>
        private readonly IStringLocalizer<logModel> _stringLocalizer;
        /// <summary>
        /// 计划标题
        /// </summary>
        public string strName;
        /// <summary>
        /// 进度
        /// </summary>
        public string strPercent;
        /// <summary>
        /// 创建者部门
        /// </summary>
        public string strDeptName;
        /// <summary>
        /// 创建者姓名
        /// </summary>
        public string strCreatorName;
        /// <summary>
        /// 计划创建时间
        /// </summary>
        public string strCreateDate;
        /// <summary>
        /// 最近进度时间
        /// </summary>
        public string strLastProgress;
        /// <summary>
        /// 总记录数
        /// </summary>
        public long TotalItems;
        /// <summary>
        /// 计划日志数据表
        /// </summary>
        public DataTable dtbLog;
        /// <summary>
        /// 计划状态下拉框项目集
        /// </summary>
        [BindProperty]
        public List<SelectListItem> listProgress { get; set; }
        /// <summary>
        /// 计划状态值
        /// </summary>
        [BindProperty]
        public string strProgress { get; set; }
        /// <summary>
        /// 日志内容
        /// </summary>
        [BindProperty]
        public string strLogContent { get; set; }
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
        /// 一条日志可以上传的附件最大Byte数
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
        public logModel(IStringLocalizer<logModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// 当前计划的标识号(隐藏控件)
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intPlanId { get; set; }

        /// <summary>
        /// 页加载事件过程
        /// </summary>
        public void OnGet()
        {
            // TempData carries messages from earlier redirects of OnPost back into this render.
            strMessage = TempData["Message"] as string;
            ExpressOA.Plan plan = new ExpressOA.Plan(long.Parse(User.Identity.Name));
            strProgress = "0";
            // Each value from GetProgress is used as both text and value, and the completion entry
            // with value 100 is inserted at the top. strProgress starts as "0".
            listProgress = [.. plan.GetProgress().Select(x => new SelectListItem { Text = x, Value = x })];
            listProgress.Insert(0, new SelectListItem { Text = "完成", Value = "100" });

            DataTable dtbPlan = plan.GetCurrent(intPlanId);

            // Everything below runs only when exactly one plan row is found. Otherwise the page
            // renders with empty header fields, no logs and no upload GUID.
            if (dtbPlan.Rows.Count == 1)
            {
                DataRow drPlan = dtbPlan.Rows[0];
                strName = drPlan["fname"].ToString().Trim();
                strPercent = drPlan["fcompletedpercent"].ToString();
                strCreateDate = drPlan["fcreatedate"].ToString();
                ExpressOA.Base.Dept dept = new ExpressOA.Base.Dept(long.Parse(User.Identity.Name));
                // fcreator_dept goes through int.Parse and fcreator through long.Parse, so null
                // values throw. A missing department or user row gives an empty name.
                DataTable dtbDept = dept.GetCurrent(int.Parse(drPlan["fcreator_dept"].ToString()));
                strDeptName = dtbDept.Rows.Count > 0 ? dtbDept.Rows[0]["fname"].ToString() : "";
                ExpressOA.Base.User user = new ExpressOA.Base.User(long.Parse(User.Identity.Name));
                DataTable dtbUser = user.GetCurrent(long.Parse(drPlan["fcreator"].ToString()));
                strCreatorName = dtbUser.Rows.Count > 0 ? dtbUser.Rows[0]["fname"].ToString() : "";

                // Requests one log at offset 0. When exactly one comes back, its creation date is
                // formatted as a four-digit year and a two-digit month with the 年 and 月 markers,
                // followed by 进度.
                DataTable dtbPlanLog = plan.GetPlanLog(intPlanId, 1, 0);

                if (dtbPlanLog.Rows.Count == 1)
                {
                    DataRow drLog = dtbPlanLog.Rows[0];
                    strLastProgress = Convert.ToDateTime(drLog["fcreatedate"]).ToString("yyyy年MM月") + "进度";
                }
                else
                {
                    strLastProgress = "";
                }

                // TotalItems comes from a separate count, while dtbLog holds only the first
                // InitPageSize logs at offset 0.
                TotalItems = plan.GetTotalLogs(intPlanId);
                dtbLog = plan.GetPlanLog(intPlanId, Global.InitPageSize, 0);
                // Under [Authorize] this is normally true. The upload GUID and the size limit are
                // prepared only when it is.
                isPost = HttpContext.User.Identity.IsAuthenticated;
                if (isPost == true)
                {
                    strTempGuid = Guid.NewGuid().ToString();
                    intMaxFileSize = ExpressOA.Base.Sys.GetSys().fattachmaxsize;
                    // Converts bytes to megabytes in floating point: 5242880 gives "5" and 1572864
                    // gives "1.5".
                    strAttachMaxSize = (intMaxFileSize / 1024.0 / 1024).ToString();
                }
            }
        }

        /// <summary>
        /// 页Post事件过程
        /// </summary>
        public void OnPost()
        {
            // Requires authentication and a positive plan id bound from "id". Otherwise the
            // handler does nothing and the page renders without data.
            isPost = HttpContext.User.Identity.IsAuthenticated;
            if (isPost && intPlanId > 0)
            {
                // The values are read again from the raw form, replacing what binding put into the
                // properties.
                strProgress = Request.Form["strProgress"];
                strLogContent = Request.Form["strLogContent"];
                strTempGuid = Request.Form["strTempGuid"];

                // An empty progress value or empty content stores a message and redirects back to
                // the same plan before anything is written.
                if (string.IsNullOrEmpty(strProgress) || string.IsNullOrEmpty(strLogContent))
                {
                    TempData["Message"] = "请输入进度或内容!";
                    Response.Redirect("log?id=" + intPlanId);
                    return;
                }

                strLogContent = global::System.Web.HttpUtility.HtmlEncode(strLogContent);
                ExpressOA.Plan plan = new ExpressOA.Plan(long.Parse(User.Identity.Name));
                // The content is stored HTML-encoded. int.Parse throws if the posted progress is
                // not an integer, and at that point the log has not been written yet.
                plan.Log(intPlanId, long.Parse(User.Identity.Name), int.Parse(strProgress), strLogContent);

                // The plan is reloaded after the log write so the attachment steps see its current
                // fattachment string. If the plan no longer exists, the user is sent to the
                // default page and no attachments are processed.
                DataTable dtbPlan = plan.GetCurrent(intPlanId);

                if (dtbPlan.Rows.Count == 0)
                {
                    Response.Redirect("default");
                    return;
                }

                DataRow drPlan = dtbPlan.Rows[0];

                //附件列表
                List<SelectListItem> listAttachment;
                //附件目录
                string attachDir;

                if (!string.IsNullOrEmpty(strTempGuid))
                {
                    //转储附件
                    listAttachment = new List<SelectListItem>();
                    attachDir = ExpressOA.Base.Sys.GetSys().fattachdir;
                    ExpressOA.Base.Attachment sysAttachment = new ExpressOA.Base.Attachment();
                    // MoveAttachment takes the files staged under the GUID, fills listAttachment
                    // and reports the outcome through its two out values. A null strError means
                    // success, and attachSize then carries the size recorded with the plan's
                    // attachment string. On a failed update or a non-null error, the listed
                    // attachments and the staging entries are cleared and a message is stored.
                    // Afterwards the staging entries for the GUID are cleared in every case.
                    sysAttachment.MoveAttachment("plan", strTempGuid, drPlan["fattachment"].ToString(), long.Parse(User.Identity.Name), listAttachment, out string strError, out string attachSize);
                    if (strError == null)
                    {
                        bool isRight = plan.UpdateAttachment(long.Parse(drPlan["fid"].ToString()), drPlan["fattachment"].ToString(), attachSize.ToString());

                        if (!isRight)
                        {
                            sysAttachment.Clear(listAttachment, attachDir);
                            sysAttachment.clear("plan/log", strTempGuid);
                            TempData["Message"] = "日志保存过程中发生系统错误,请管理员查日志!";
                            RedirectToPage("/office/plan/log");
                        }
                    }
                    else
                    {
                        sysAttachment.Clear(listAttachment, attachDir);
                        sysAttachment.clear("plan/log", strTempGuid);
                        TempData["Message"] = strError;
                        RedirectToPage("/office/plan/log");
                    }

                    //清除缓存
                    sysAttachment.clear("plan/log", strTempGuid);
                }

                //判断是否有附件
                if (Request.Form.Files != null && Request.Form.Files.Count > 0)
                {
                    //清空附件列列表
                    listAttachment = new List<SelectListItem>();

                    //附件目录
                    attachDir = ExpressOA.Base.Sys.GetSys().fattachdir;

                    // Each posted file is validated and stored in turn. fileExtension is the text
                    // after the last dot, lowercased, so "Report.PDF" gives "pdf". A name without
                    // a dot gives the whole prefixed path lowercased, because LastIndexOf returns
                    // -1 and Substring then starts at 0.
                    foreach (IFormFile file in Request.Form.Files)
                    {
                        //附件文件名
                        string fileName = attachDir + Global.FILE_DIR_SPLITE_STRING + file.FileName;
                        //附件后缀
                        string fileExtension = fileName.Substring(fileName.LastIndexOf(".") + 1).ToLower();

                        //一个附件的最大Byte数
                        intMaxFileSize = ExpressOA.Base.Sys.GetSys().fattachmaxsize; ;
                        // The limit is read again for every file, so the message below always
                        // reports the current configured limit in megabytes.
                        strAttachMaxSize = (intMaxFileSize / 1024.0 / 1024).ToString();

                        //文件储存类
                        strStorageError = ExpressOA.Base.Sys.GetStorage();

                        // A zero-length file, or one larger than fattachmaxsize bytes, stops the
                        // whole request with a message and a redirect. With a limit of 10485760
                        // bytes, an 11 MB file fails and the message says 10 M. The log written
                        // above remains.
                        if (file.Length == 0 || file.Length > intMaxFileSize || fileName == "")
                        {
                            TempData["Message"] = "您上传的文件" + file.Name + "不是有效文件,或文件大小不能超过" + strAttachMaxSize + "M!";
                            Response.Redirect("log?id=" + intPlanId);
                            return;
                        }

                        // The storage kind returned by Sys.GetStorage picks the branch. For any
                        // value other than the three constants, the file is neither stored nor
                        // listed.
                        switch (strStorageError)
                        {
                            case ExpressOA.Base.Sys.LOCAL_STORAGE:
                                {
                                    string uploadFilepath, physicalPath;

                                    // Local files go under the web root in attachDir/year/month/,
                                    // with the month unpadded: month 3 gives a "3/" segment, not
                                    // "03/". The value saved with each item is this web-relative
                                    // path plus the generated name, then ";", the extension, ";"
                                    // and the upload day as yyyyMMdd.
                                    uploadFilepath = "/" + attachDir + "/" + DateTime.Now.Year.ToString() + "/" + DateTime.Now.Month.ToString() + "/";
                                    physicalPath = ExpressOA.Base.Sys.GetSys().WebRootPath + uploadFilepath;

                                    //创建目录
                                    Directory.CreateDirectory(physicalPath);

                                    //文件名称
                                    string filename = Global.NewFullPath(Path.GetFileName(file.FileName));
                                    //完整路径名
                                    string fullPath = physicalPath + filename;

                                    //保存文件
                                    using (var stream = new FileStream(fullPath, FileMode.Create))
                                    {
                                        // FileMode.Create overwrites a file of the same name. The
                                        // name generated by Global.NewFullPath decides whether two
                                        // uploads can collide.
                                        file.CopyTo(stream);
                                    }

                                    //生成附近Item
                                    SelectListItem item = new SelectListItem(Path.GetFileName(file.FileName), uploadFilepath + filename + ";" + fileExtension + ";" + DateTime.Now.ToString("yyyyMMdd"));
                                    item.Selected = true;
                                    listAttachment.Add(item);
                                    break;
                                }
                            case ExpressOA.Base.Sys.AWSS3_STORAGE:
                                {
                                    string bucketName = ExpressOA.Base.Sys.GetSys().ActiveAWSS3Storage.Bucketname; 
                                    // This branch joins the object key with backslashes, while the
                                    // Azure branch below uses forward slashes. The key and value
                                    // layout is otherwise the same as for local files.
                                    string covertPath = attachDir + @"\" + DateTime.Now.Year.ToString() + @"\" + DateTime.Now.Month.ToString() + @"\";

                                    string filename = ExpressOA.Base.File.NewFileName(file.FileName);
                                    
                                    // The upload reads the form file's stream directly. Nothing is
                                    // written to local disk on this path.
                                    ExpressOA.Base.File.AmazonS3Upload(bucketName, covertPath + filename, file.OpenReadStream());

                                    //生成附近Item
                                    SelectListItem item = new SelectListItem(file.FileName,
                                        covertPath + filename + @";" + fileExtension + ";" + DateTime.Now.ToString("yyyyMMdd"));
                                    item.Selected = true;
                                    listAttachment.Add(item);
                                    break;
                                }
                            case ExpressOA.Base.Sys.AZURE_STORAGE:
                                {
                                    // The container name is trimmed before use. The stored value
                                    // packs the blob path, extension and day in the same
                                    // "path;ext;yyyyMMdd" form.
                                    string containerName = ExpressOA.Base.Sys.GetSys().ActiveAzureStorage.Containername.Trim();
                                    string filename = ExpressOA.Base.File.NewFileName(file.FileName);
                                    string covertPath = attachDir + @"/" + DateTime.Now.Year.ToString() + @"/" + DateTime.Now.Month.ToString() + @"/";
                                    string strSaveFilename = covertPath + filename;

                                    //上传到Azure Storage
                                    ExpressOA.Base.File.AzureStorageUpload(containerName, strSaveFilename, file.OpenReadStream());

                                    //生成附近Item
                                    SelectListItem item = new SelectListItem(file.FileName,
                                        covertPath + filename + @";" + fileExtension + ";" + DateTime.Now.ToString("yyyyMMdd"));
                                    item.Selected = true;
                                    listAttachment.Add(item);
                                    break;
                                }
                        }
                    }

                    if (listAttachment.Count > 0)
                    {
                        ExpressOA.Plan plan2 = new ExpressOA.Plan(long.Parse(User.Identity.Name));
                        DataTable dtbPlan2 = plan.GetCurrent(intPlanId);
                        DataRow drPlan2 = dtbPlan2.Rows[0];
                        // The plan row is reloaded to get its current attachment string.
                        // AddAttachment receives it together with the serialized new list from
                        // GetAttachmentSaveString, and reports success as a bool.
                        bool b = plan2.AddAttachment(long.Parse(drPlan2["fid"].ToString()), drPlan2["fattachment"].ToString(),
                            ExpressOA.Base.Attachment.GetAttachmentSaveString(listAttachment, long.Parse(User.Identity.Name)));

                        if (!b)
                        {
                            TempData["Message"] = "日志保存过程中发生系统错误,请管理员查日志!";
                            RedirectToPage("/office/plan/log");
                        }
                        else
                        {
                            foreach (SelectListItem item in listAttachment)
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
                        }
                    }
                }

                // Redirecting after the post returns the browser to this plan with a GET, so a
                // refresh does not send the log again.
                Response.Redirect("log?id=" + intPlanId);
            }
        }

        /// <summary>
        /// 查看标题中附件
        /// </summary>
        /// <param name="attachmentId">附件地址</param>
        /// <returns>附件html</returns>
        public string Display(string attachmentId)
        {
            // Prefixes the markup returned by Attachment.Display with a paperclip icon inside an
            // attach div.
            return "<div class=\"attach\"><i class=\"bx bx-paperclip\"></i> " + ExpressOA.Base.Attachment.Display(attachmentId);
        }
    }
}
