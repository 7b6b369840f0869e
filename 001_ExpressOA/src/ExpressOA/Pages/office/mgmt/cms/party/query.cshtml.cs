/*
 * Searches party CMS posts by title and date range. OnGet fills the default date range and loads
 * three vendor combo boxes for the current route page. OnPost turns the text dates into a range,
 * runs Sp_Get_CMS_Post twice with the same parameters (once for the total count and once for the
 * first page of rows), and sets isPost so the view shows the results.
 */
using Microsoft.Data.SqlClient;
using System.Data;
using ExpressBase.Common;
using ExpressOA.Base;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.mgmt.cms.party
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;

        public bool isPost = false;
        /// <summary>
        /// Total number of matching rows from the count call, used by the view as the overall
        /// result size.
        /// </summary>
        public long TotalItems;
        /// <summary>
        /// The first page of matching posts, at most the page size passed to the procedure.
        /// </summary>
        public DataTable dtbCmsPost;
        public string strMessage = "";

        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty]
        public string strPostTitle { get; set; }
        [BindProperty]
        public string strBeginTime { get; set; }
        [BindProperty]
        public string strEndTime { get; set; }

        public void OnGet()
        {
            try
            {
                string strUserId = ExpressOAUserInfo.UserId;
                string strCompanyId = ExpressOAUserInfo.CompanyId;
                string strDepartmentId = ExpressOAUserInfo.DepartmentId;
                // The default range ends two days after today and starts one month back plus one
                // day, both written as dd-MM-yyyy.
                strEndTime = DateTime.Now.AddDays(2).ToString("dd-MM-yyyy");
                strBeginTime = DateTime.Now.AddMonths(-1).AddDays(1).ToString("dd-MM-yyyy");

                // Each combo box loads public, active rows ordered as given. Errors are written
                // into strMessage by reference, and the current route "page" value is passed on.
                CommonClass.Initialize_ComboBox("<#,ven_vendortype.VendorTypeId,ven_vendortype.VendorTypeName,Select_VendorType#>",
                              "ven_vendortype", new string[] { "VendorTypeId", "VendorTypeName" }, "isPublic = 'Y' and Status='Y'",
                              "VendorTypeId desc", ref strMessage, Request, RouteData.Values["page"].ToString(), 1, null);

                CommonClass.Initialize_ComboBox("<#,ven_vendorspeciality.VendorSpecialityId,ven_vendorspeciality.VendorSpecialityName,Select_Speciality#>",
                                "ven_vendorspeciality", new string[] { "VendorSpecialityId", "VendorSpecialityName" }, "isPublic = 'Y' and Status='Y'",
                                "VendorSpecialityId desc", ref strMessage, Request, RouteData.Values["page"].ToString(), 1, null);

                // This vendor list is also limited to the user's company.
                CommonClass.Initialize_ComboBox("<#,v.ReportId,v.VendorName,Select_Vendor#>",
                                "v", new string[] { "ReportId", "VendorName" }, "isPublic = 'Y' and Status='Y'",
                                "ReportId,VendorName", ref strMessage, Request, RouteData.Values["page"].ToString(), 6, null, CompanyId: strCompanyId);
            }
            catch (Exception ex)
            {
                strMessage = _stringLocalizer["mes_launcherfailed"];
                CommonClass.OutError("0", "CompInterview/query.cshtml.cs Method - OnGet", ex.Message, ex.StackTrace, CommonClass.Get_Full_Path("Default.aspx"), enumlogSaveType.Internal_posting);
            }
        }

        public void OnPost()
        {
            try
            {
                string strUserId = ExpressOAUserInfo.UserId;
                string strCompanyId = ExpressOAUserInfo.CompanyId;
                string strDepartmentId = ExpressOAUserInfo.DepartmentId;

                SqlParameter[] sqlParameters = new SqlParameter[9];
                string[] spParams = "jobtitle,startTime,endTime,UserId,DeptId,CompanyId,TranType,PageIndex,PageSize".Split(",");

                // Used when a date field is left empty, so an empty start or end does not limit
                // the range.
                DateTime dtBeginTime = Convert.ToDateTime("1900-01-01");
                DateTime dtEndTime = Convert.ToDateTime("2900-12-31");

                // DateTime.Parse reads the text using the current culture's date order.
                if (!string.IsNullOrEmpty(strBeginTime))
                    dtBeginTime = DateTime.Parse(strBeginTime);

                if (!string.IsNullOrEmpty(strEndTime))
                    dtEndTime = DateTime.Parse(strEndTime);

                // Values in spParams order; TranType is "L", PageIndex is 0 and PageSize is 15, so
                // only the first 15 rows are returned.
                object[] strValues = { strPostTitle ?? "", dtBeginTime, dtEndTime, strUserId, strDepartmentId, strCompanyId, "L", "0", "15" };

                for (int i = 0; i < sqlParameters.Length; i++)
                    sqlParameters[i] = new SqlParameter(spParams[i], strValues[i]);

                // Both calls get the same parameter array, so the count and the rows come from the
                // same filter.
                TotalItems = CommonClass.ExecuteStoreProcedure_Count("Sp_Get_CMS_Post", sqlParameters);
                dtbCmsPost = CommonClass.ExecuteStoreProcedureToDataTable("Sp_Get_CMS_Post", sqlParameters);
            }
            catch (Exception ex)
            {
                // A parse or database error sets the generic failure text; isPost is still set
                // below.
                strMessage = _stringLocalizer["mes_launcherfailed"];
                CommonClass.OutError("0", "CompInterview/query.cshtml.cs Method - OnPost", ex.Message, ex.StackTrace, CommonClass.Get_Full_Path("Default.aspx"), enumlogSaveType.Internal_posting);
            }
            isPost = true;
        }
    }
}
