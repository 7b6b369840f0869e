/*
 * Form page for publishing an announcement. OnGet only computes the attachment size limits, and
 * OnPost reruns it so a redisplayed form still has them. OnPost then checks update rights,
 * validates the fields, and writes the announcement and its recipient row inside one database
 * transaction. On success it logs the action, leaves a message in TempData for the index page and
 * redirects there. On any refusal it sets strMessage, and the same page renders again with the
 * posted values.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.ancmt
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class newModel : PageModel
    {
        private readonly IStringLocalizer<newModel> _stringLocalizer;

        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
        }

        [BindProperty]
        public string? ToId { get; set; }
        [BindProperty]
        public string? ToUser { get; set; }
        [BindProperty]
        public bool isImportant { get; set; } = true;
        [BindProperty]
        public string? strSubject { get; set; }
        [BindProperty]
        public string strBeginDate { get; set; } 
        [BindProperty]
        public string strEndDate { get; set; } 
        [BindProperty]
        public string? strAnnouncementContent { get; set; }
        [BindProperty]
        public string? strTempGuid { get; set; }

        private string? strUserId, strUserName;
        private bool isValid;
        private string? strFilePath;
        private string? strSaveFileName;
        private string? strMyPhotoPath;
        private string? strDeleteFile;
        private string? strDeptId;

        public long intMaxFileSize;
        public string strAttachMaxSize;
        public bool isPost = false;
        public string strMessage;
        public string strStorageError = "false";

        /// <summary>
        /// 附件大小上限
        /// </summary>
        public void OnGet()
        {
            strAttachMaxSize = ZalvaDex.Define.SYS_PARA.AttachSize;
            // AttachSize is read as a count of megabytes: "20" gives 20 × 1024 × 1024 = 20971520
            // bytes. A non-numeric value throws here.
            intMaxFileSize = long.Parse(strAttachMaxSize) * 1024 * 1024;
        }

        /// <summary>
        /// 发布公告（须有公告管理权限）：标题、阅读范围（部门 ToId、人员 ToUser）与起止日期必填，附件为上传的临时编号
        /// </summary>
        public void OnPost()
        {
            // Called first so that the size fields are filled on every return path below.
            OnGet();
            isPost = true;
            strUserId = User.Identity.Name;
            strUserName = User.GetTitle();
            strDeptId = User.FindFirst("DeptCode")?.Value;
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(ZalvaDex.OA.MyOfficeDefine.OFFICE_ANNT, ZalvaDex.OA.MyOfficeDefine.PRIV_UPDATE))
            {
                strMessage = "没有发布公告的权限!";
                return;
            }
            // Passes only with a non-blank subject, at least one of ToId or ToUser, two parseable
            // dates, and an end that is not before the begin. Equal dates pass, so a one-day
            // announcement is allowed. The && chain stops at the first failure, so a bad begin
            // date never reaches the end-date parse.
            isValid = !string.IsNullOrWhiteSpace(strSubject) && !(string.IsNullOrWhiteSpace(ToId) && string.IsNullOrWhiteSpace(ToUser))
                && DateTime.TryParse(strBeginDate, out DateTime beginDate) && DateTime.TryParse(strEndDate, out DateTime endDate) && endDate >= beginDate;
            if (!isValid)
            {
                strMessage = "请填写标题、阅读范围与有效的起止日期!";
                return;
            }

            using ZalvaDex.Unrestricted.MyDbContext dbContext = ZalvaDex.Code.Tools.GetDbContext();
            // Both inserts share this transaction. If the second SaveChanges throws, the
            // transaction is disposed without Commit, which also discards the announcement row.
            using var transaction = dbContext.Database.BeginTransaction();
            var officeAnnouncement = new ZalvaDex.Models.OfficeAnnouncement
            {
                UserId = long.Parse(strUserId),
                Subject = strSubject.Trim(),
                BeginDate = DateTime.Parse(strBeginDate),
                EndDate = DateTime.Parse(strEndDate),
                AnnouncementContent = strAnnouncementContent,
                IsComPriv = isImportant ? 1 : 0,
                Attachment = strTempGuid,
                SendTime = DateTime.Now,
                LastUpdateTime = DateTime.Now,
                UpdateUserId = long.Parse(strUserId)
            };
            dbContext.OfficeAnnouncement.Add(officeAnnouncement);
            // This first save has to happen before the recipient row is built, because that row
            // reads officeAnnouncement.AnnouncementId once the insert has been saved.
            dbContext.SaveChanges();
            dbContext.OfficeAnnouncementToId.Add(new ZalvaDex.Models.OfficeAnnouncementToId
            {
                AnnouncementId = officeAnnouncement.AnnouncementId,
                ToId = ToId?.Trim().TrimEnd(','),
                ToUser = ToUser?.Trim().TrimEnd(',')
            });
            dbContext.SaveChanges();
            transaction.Commit();

            // Logging runs after Commit, so a failure here does not undo the published
            // announcement.
            new ExpressOA.Log(long.Parse(strUserId)).Add("公告", "发布", "发布标题为" + officeAnnouncement.Subject + "的公告!");
            TempData["Message"] = "公告发布成功!";
            Response.Redirect("index");
        }
    }
}
