using System.Data;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.ancmt
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class queryModel : PageModel
    {
        private readonly IStringLocalizer<queryModel> _stringLocalizer;
        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty]
        public string strSubject { get; set; } = null;

        [BindProperty]
        public string strBeginTime { get; set; } = null;

        [BindProperty]
        public string strEndTime { get; set; } = null;

        private string strText1;

        private string strText2;

        private string strText3;

        public bool isPost = false;

        public long TotalItems = 0L;

        public DataTable dtbAnnouncement;

        public string strMessage;
    }
}
