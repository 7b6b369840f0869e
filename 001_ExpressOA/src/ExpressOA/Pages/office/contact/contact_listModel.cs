/*
 * Loads the contacts of one contact group for the signed-in user, taken either from the public
 * groups or from the user's own groups. group_id and is_public both come from the query string.
 * OnGet picks the SQL clause from isPublic and passes the group and user values as parameters.
 */
using ExpressOA.Business;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.office.contact
{
    [Authorize]
    public class contact_listModel : PageModel
    {
        private int intGroupIdValue = 0;//联系人组ID
        private bool isPublicValue = false;//是否公共联系人组

        /// <summary>
        /// Bound from "group_id" on GET; if the value is absent it stays 0.
        /// </summary>
        [BindProperty(Name = "group_id", SupportsGet = true)]
        public int intGroupId
        {
            get { return intGroupIdValue; }
            set { intGroupIdValue = value; }
        }
        [BindProperty(Name = "is_public", SupportsGet = true)]
        public bool isPublic
        {
            get { return isPublicValue; }
            set { isPublicValue = value; }
        }

        public DataTable dtbContact = new DataTable();//联系人清单

        /// <summary>
        /// 联系人组的联系人：公共联系人，或当前用户自己的联系人
        /// </summary>
        public void OnGet()
        {
            // Falls back to "" when the NameIdentifier claim is missing, so the private branch
            // then matches only rows whose user_id is empty.
            string strUserId = HttpContext.User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value ?? "";
            // The public branch ignores user_id. The private branch needs both a non-public row
            // and the matching owner. Rows are sorted by name, then id, so contacts with equal
            // names keep a fixed order.
            dtbContact = new doContactGroup().getDataTable("select contact_id, contact_name, department, job_title, company_name, mobile_phone, landline, email from contact" +
                " where group_id = @group_id and " + (isPublic ? "is_public" : "not is_public and user_id = @user_id") + " order by contact_name, contact_id",
                new Microsoft.Data.SqlClient.SqlParameter("@group_id", intGroupId), new Microsoft.Data.SqlClient.SqlParameter("@user_id", strUserId));
        }
    }
}
