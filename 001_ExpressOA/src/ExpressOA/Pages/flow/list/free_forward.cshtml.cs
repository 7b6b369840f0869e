using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;

namespace ExpressOA.Pages.flow.list
{
    /// <summary>
    /// Passes a free-route task on to the users given in ToId.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class free_forwardModel : PageModel
    {
        private readonly IStringLocalizer<free_forwardModel> _stringLocalizer;

        public free_forwardModel(IStringLocalizer<free_forwardModel> stringLocalizer)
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
        public string strCurrentUserName = "";
        /// <summary>
        /// Tells whether the next step is receiving or handling the task.
        /// </summary>
        public string strNextPrcsId = "";    //判断下一步是接收还是办理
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
