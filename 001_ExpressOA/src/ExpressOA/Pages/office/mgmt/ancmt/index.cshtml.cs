/*
 * Manager view that lists all announcements in pages of 10. OnGet restores a message that the
 * publish page left in TempData, then stops with a permission message when isUserPrivMgmt refuses
 * update rights on announcements. Otherwise it counts with empty filters, clamps the page number,
 * fetches that page and builds the pager bar. The remaining methods are per-row view helpers: a
 * date-based status label, the reader count, name lookups and attachment names.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.ancmt
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
        }

        private long intId;

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }
        public long TotalItems;
        /// <summary>
        /// Whole pages of PageSize items.
        /// </summary>
        public long TotalPages => PageSize > 0 ? (TotalItems + PageSize - 1) / PageSize : 0;

        public int PageSize;
        public string strPager;

        public System.Data.DataTable dtbAnnouncement;
        public string strMessage;

        /// <summary>
        /// 全部公告（每页 10 条）
        /// </summary>
        public void OnGet()
        {
            strMessage = TempData["Message"] as string;
            // Must be set before TotalPages is read in the clamp below; otherwise the page count
            // would be 0.
            PageSize = 10;
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(ZalvaDex.OA.MyOfficeDefine.OFFICE_ANNT, ZalvaDex.OA.MyOfficeDefine.PRIV_UPDATE))
            {
                strMessage = "没有管理公告的权限!";
                return;
            }
            // The signed-in name is treated as a numeric user id, so a non-numeric name throws
            // FormatException here.
            intId = long.Parse(User.Identity.Name);
            var announcement = new ExpressOA.Base.Announcement(intId, true);
            TotalItems = announcement.GetTotalItem("", "", "");
            CurrentPage = Math.Clamp(CurrentPage, 1, Math.Max(TotalPages, 1));
            dtbAnnouncement = announcement.GetAnnouncements(CurrentPage, PageSize, "", "", "");
            strPager = new Brasator.FlowCore.AppPager(TotalItems, CurrentPage, PageSize).GetPagerBar("index");
        }

        /// <summary>
        /// 发布状态：未开始、发布中、已过期（按日）
        /// </summary>
        public string GetAnnouncementStatus(string strBeginDate, string strEndDate)
        {
            // A failed parse leaves DateTime.MinValue. A bad begin date therefore never yields
            // 未开始, and a bad end date makes every day count as 已过期. The comparison is by calendar
            // day, so the begin and end days themselves both count as 发布中.
            DateTime.TryParse(strBeginDate, out DateTime beginDate);
            DateTime.TryParse(strEndDate, out DateTime endDate);
            return DateTime.Today < beginDate.Date ? "未开始" : DateTime.Today > endDate.Date ? "已过期" : "发布中";
        }

        public string GetCount(string readers)
        {
            return ExpressOA.Base.Announcement.CountReaders(readers).ToString();
        }

        public string GetUserNames(string userIds)
        {
            return ExpressOA.Base.Announcement.GetUserNames(userIds);
        }

        public string GetDeptNames(string deptIds)
        {
            return ExpressOA.Base.Announcement.GetDeptNames(deptIds);
        }

        public string DisplayAttachment(string attachmentId)
        {
            return ExpressOA.Base.Attachment.DisplayNameOnly(attachmentId);
        }
    }
}
