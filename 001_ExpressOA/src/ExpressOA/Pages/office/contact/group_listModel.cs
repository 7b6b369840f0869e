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

        public void OnGet()
        {

        }
    }
}
