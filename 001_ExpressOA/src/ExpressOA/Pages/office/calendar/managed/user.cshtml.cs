/*
 * Lets a manager view and add calendar events for another user, given by the user_id query value.
 * OnGet loads that user's name and sets a localized message when the user is outside the manager's
 * scope. OnGetEventsList returns the user's events as JSON. OnPostAddEvent stores a new event,
 * then redirects back to this page with user_id kept.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.calendar.@managed
{
    [Authorize]
    public partial class userModel : PageModel
    {
        private readonly IStringLocalizer<userModel> _stringLocalizer;

        public userModel(IStringLocalizer<userModel> stringLocalizer) => _stringLocalizer = stringLocalizer;

        [BindProperty(Name = "user_id", SupportsGet = true)]
        public string strUserId { get; set; }

        private string strText1;

        private string strText2;

        private string strText3;

        private string strText4;

        private string strText5;

        public string strUserName = "";

        private bool isEventAdded = false;

        /// <summary>
        /// These event fields bind on POST only, and IsAllDay stays true when the form omits it.
        /// </summary>
        [BindProperty]
        public string strInitialDate { get; set; } = null;

        [BindProperty]
        public string strEventTitle { get; set; } = null;

        [BindProperty]
        public string strStartTime { get; set; } = null;

        [BindProperty]
        public string strEndTime { get; set; } = null;

        [BindProperty]
        public bool IsAllDay { get; set; } = true;

        public string strMessage;

        public void OnGet()
        {
            CommonBuilder commonBuilder = new(this._HostConfig, GetModuleName(), GetConnectionName());
            strUserName = commonBuilder.GetUserName(strUserId);
            if (!commonBuilder.IsManagedUser(strUserId))
            {
                strMessage = _stringLocalizer["The user is not in your management scope."];
            }
        }

        /// <summary>
        /// en-US puts the month first and every other culture puts the day first, so the 5th of
        /// March reads 3/5 under en-US and 5/3 otherwise.
        /// </summary>
        public string MomentShortDatePattern() => GetCurrentCulture() switch { "en-US" => "M/D/YYYY", _ => "D/M/YYYY", };

        public ActionResult OnGetEventsList()
        {
            return new JsonResult(GetEventsList(strUserId));
        }

        public ActionResult OnPostAddEvent()
        {
            CommonBuilder commonBuilder = new(this._HostConfig, GetModuleName(), GetConnectionName());
            // The && short-circuits, so AddEvent runs only for a managed user. Success means it
            // returned a value above 0, and the flag is not carried through the redirect.
            isEventAdded = commonBuilder.IsManagedUser(strUserId) && commonBuilder.AddEvent(strUserId, strEventTitle, strStartTime, strEndTime, IsAllDay) > 0;
            return RedirectToPage("/office/calendar/managed/user", new { user_id = strUserId });
        }

        /// <summary>
        /// zh-Hans maps to zh-cn and a null culture maps to en-US; any other name passes through
        /// unchanged.
        /// </summary>
        public string FormatCulture(string strCulture) => strCulture switch { "zh-Hans" => "zh-cn", null => "en-US", _ => strCulture, };
    }
}
