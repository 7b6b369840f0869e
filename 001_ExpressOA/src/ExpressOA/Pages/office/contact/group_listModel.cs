/*
 * Lists contact groups: either every public group, or only the current user's private groups,
 * depending on the is_public query value.
 */
using ExpressOA.Business;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.office.contact
{
    [Authorize]
    public class group_listModel : PageModel
    {
        private bool isPublicValue = false;//是否公共联系人组

        [BindProperty(Name = "is_public", SupportsGet = true)]
        public bool isPublic
        {
            get { return isPublicValue; }
            set { isPublicValue = value; }
        }

        public DataTable dtbGroup = new DataTable();//联系人组清单

        /// <summary>
        /// 公共联系人组，或当前用户自己的联系人组
        /// </summary>
        public void OnGet()
        {
            // Falls back to "" when the NameIdentifier claim is missing.
            string strUserId = HttpContext.User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value ?? "";
            // The public branch selects is_public = 1 regardless of owner; otherwise it selects
            // is_public <> 1 rows owned by the user. Results are sorted by sort_no, then group_id.
            dtbGroup = new doContactGroup().getDataTable("select group_id, group_name, is_public from contact_group where " +
                (isPublic ? "is_public = 1" : "is_public <> 1 and user_id = @user_id") + " order by sort_no, group_id",
                new Microsoft.Data.SqlClient.SqlParameter("@user_id", strUserId));
        }
    }
}
