using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace ExpressOA.Pages.flow.list
{
    /// <summary>
    /// Delegates a free-route task. ToId carries the chosen recipient and is bound on POST only.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class free_entrustModel : PageModel
    {
        private readonly IStringLocalizer<free_entrustModel> _stringLocalizer;

        public free_entrustModel(IStringLocalizer<free_entrustModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        private long longFlowId = 0;
        public string strRunName = "";
        public DataView dvwPassed;
        private string strUserId = "";
        public string strCurrentPrcsId = "";
        /// <summary>
        /// This property binds by its own name, "ToId", because it has no Name override.
        /// </summary>
        [BindProperty]
        public string ToId { get; set; }

        public string strMessage;

        public void OnGet()
        {
            
        }

        public void OnPost()
        {
           
        }
    }
}
