/*
 * Shows and saves the one organization profile. OnGet copies the first row of the organization
 * table into the bound properties that the form displays. OnPost receives the posted values
 * through those same properties, writes them in a single update and puts a localized confirmation
 * in strMessage. Posts must carry a valid antiforgery token.
 */
using ExpressOA.Code;
using Brasator.FlowCore.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.system.org
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        private string strPageName;
        private string strPageAddress;
        private string strPagePostCode;
        private string strPageTelNo;
        private string strPageSiteUrl;
        private string strPageEmail;
        private string strPageMoreInfo;

        [BindProperty]
        public string strName { get; set; }
        [BindProperty]
        public string strAddress { get; set; }
        [BindProperty]
        public string strPostCode { get; set; }
        [BindProperty]
        public string strTelNo { get; set; }
        [BindProperty]
        public string strSiteUrl { get; set; }
        [BindProperty]
        public string strEmail { get; set; }
        [BindProperty]
        public string strMoreInfo { get; set; }

        public string strMessage;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer=stringLocalizer;
        }

        public void OnGet()
        {
            DataTable dtbOrg = SysOrgDao.SelectAll();
            // With no stored row the form stays empty, and only the first row is read even if the
            // table returns several.
            if (dtbOrg.Rows.Count == 0)
                return;
            DataRow dr = dtbOrg.Rows[0];
            // Convert.ToString turns a DBNull column into an empty string, so a null database
            // field shows as a blank input.
            strName = Convert.ToString(dr["name"]);
            strAddress = Convert.ToString(dr["address"]);
            strPostCode = Convert.ToString(dr["post_code"]);
            strTelNo = Convert.ToString(dr["tel_no"]);
            strSiteUrl = Convert.ToString(dr["site_url"]);
            strEmail = Convert.ToString(dr["email"]);
            strMoreInfo = Convert.ToString(dr["more_info"]);
        }

        public void OnPost()
        {
            // Every posted field, empty ones included, is passed to the update as is, replacing
            // the stored value.
            SysOrgDao.Update(new SysOrgData { Name = strName, Address = strAddress, PostCode = strPostCode, TelNo = strTelNo, SiteUrl = strSiteUrl, Email = strEmail, MoreInfo = strMoreInfo });
            strMessage = _stringLocalizer["保存成功"];
        }
    }
}
