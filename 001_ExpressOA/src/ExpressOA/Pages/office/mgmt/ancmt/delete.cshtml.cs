/*
 * Deletes one announcement on POST. It reads the id and return page from the request, checks the
 * delete privilege and confirms the row exists. It then deletes the row and leaves a result
 * message in strMessage for the view.
 */
using ZalvaDex.Code;
using ZalvaDex.Unrestricted;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System.Data;

namespace ZalvaDex.Pages.office.mgmt.ancmt
{
    [Authorize]
    public class deleteModel : PageModel
    {
        private readonly IStringLocalizer<deleteModel> _stringLocalizer;

        public deleteModel(IStringLocalizer<deleteModel> stringLocalizer) => _stringLocalizer = stringLocalizer;

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intAnnouncementId { get; set; }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long intPage { get; set; }

        private long lngAnnouncementId;
        private long lngPage;
        public string strMessage = "";

        public void OnPost()
        {
            lngAnnouncementId = Tools.Conv2Long(Tools.Request2Str("id"));
            // Both values are read with the Tools request helpers, not from the bound properties.
            lngPage = Tools.Conv2Int(Tools.Request2Str("pager"));

            // The privilege check comes before any database context is created.
            if (!ZalvaDex.OA.Fun.isUserPrivMgmt(OA.MyOfficeDefine.OFFICE_ANNT, OA.MyOfficeDefine.PRIV_DELETE))
            {
                strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_DEL_PERMISSION"], "", true);
                return;
            }

            using MyDbContext dbContext = Tools.GetDbContext();

            DataTable dtbOfficeAnnouncement = Tools.GetDataTable(dbContext, "SELECT SUBJECT, ATTACHMENT FROM OFFICE_ANNOUNCEMENT WHERE ANNOUNCEMENT_ID = " + lngAnnouncementId);
            if (dtbOfficeAnnouncement.Rows.Count == 0)
            {
                strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_NO_DATA"], "anls", true);
                return;
            }

            // ExecuteSqlRaw sends the {0} value as a parameter rather than splicing it into the
            // statement text.
            dbContext.Database.ExecuteSqlRaw("DELETE FROM OFFICE_ANNOUNCEMENT WHERE ANNOUNCEMENT_ID = {0}", lngAnnouncementId);

            // The return link keeps the page offset, so pager 3 leads to "anls?pager.offset=3".
            strMessage = OA.HtmlTools.Message(_stringLocalizer, _stringLocalizer["MSG_DEL_SUCCESS"], "anls?pager.offset=" + lngPage, true);
        }
    }
}
