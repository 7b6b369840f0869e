/*
 * Lists the current company's CMS posts one page at a time for the index view. OnGet runs the
 * stored procedure Sp_Get_All_Cms_Post twice with the same parameter array, once for the total
 * count and once for the page's rows. TotalPages derives the page count from that total and
 * PageSize.
 */
using Microsoft.Data.SqlClient;
using System.Data;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using ExpressBase.Common;

namespace ExpressOA.Pages.office.mgmt.cms.learning
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public long TotalItems;
        public int PageSize = 0;
        public string strPager;
        public DataTable dtbCmsPost;
        public string strMessage = "";

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; } = 0;

        /// <summary>
        /// This only works after OnGet sets PageSize, because decimal.Divide throws while PageSize
        /// is still 0. For example, 45 items at 10 per page gives 4.5, which rounds up to 5.
        /// </summary>
        public long TotalPages => (long)Math.Ceiling(decimal.Divide(TotalItems, Convert.ToInt16(PageSize)));
        public void OnGet()
        {
            try
            {
                string strCompanyId = ExpressOAUserInfo.CompanyId;

                SqlParameter[] sqlParameters = new SqlParameter[5];
                string[] spParams = "startTime,endTime,CompanyId,PageSize,PageIndex".Split(",");
                DateTime beginTime = Convert.ToDateTime("1900-01-01");
                DateTime endTime = Convert.ToDateTime("2900-12-12");
                PageSize = AppConstant.pageSize;
                // The values are joined with commas and split again below, so each reaches SQL as
                // a string and none may contain a comma.
                string strValues = beginTime + "," + endTime + "," + strCompanyId + "," + PageSize + "," + CurrentPage;

                for (int i = 0; i < 5; i++)
                    sqlParameters[i] = new SqlParameter(spParams[i], strValues.Split(",")[i]);
                TotalItems = CommonClass.ExecuteStoreProcedure_Count("Sp_Get_All_Cms_Post", sqlParameters);
                dtbCmsPost = CommonClass.ExecuteStoreProcedureToDataTable("Sp_Get_All_Cms_Post", sqlParameters);
            }
            catch (Exception ex)
            {
                // On failure the error is only logged, and dtbCmsPost can stay null for the view.
                CommonClass.OutError("0", "CIM/report.cs Method - OnGet", ex.Message, ex.StackTrace, CommonClass.Get_Full_Path("Default.aspx"), enumlogSaveType.Internal_posting);
            }
        }
    }
}
