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

        public void OnGet()
        {

        }
    }
}
