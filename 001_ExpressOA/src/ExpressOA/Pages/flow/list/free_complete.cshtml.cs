using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace ExpressOA.Pages.flow.list
{
    /// <summary>
    /// The class sits in the flow.list namespace even though its file is under workof, so the
    /// namespace does not follow the folder.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class free_completeModel : PageModel
    {
        private readonly IStringLocalizer<free_completeModel> _stringLocalizer;

        public free_completeModel(IStringLocalizer<free_completeModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        /// <summary>
        /// This is the only input on GET. The run name and passed steps are derived from it.
        /// </summary>
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }
        private long longFlowId = 0;
        public string strRunName = "";
        public DataView dvwPassed;

        public string strMessage;

        public void OnGet()
        {
           
        }

        public void OnPost()
        {
           
        }
    }
}
