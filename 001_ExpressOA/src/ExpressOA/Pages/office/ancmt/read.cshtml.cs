using System.Data;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.ancmt
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class readModel : PageModel
    {
        private readonly IStringLocalizer<readModel> _stringLocalizer;
        public readModel(IStringLocalizer<readModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "id", SupportsGet = true)]
        public long intAnnouncementId { get; set; }

        [BindProperty]
        public string strContent { get; set; } = null;

        private long lngValue;

        private string strText;

        public string strSubject;

        public string strDeptName;

        public string strUserName;

        public string strSendTime;

        public string strViewCount;

        public string strReadCount;

        public string strAnnouncementContent;

        public string strAttachment;

        public long TotalItems = 0L;

        public DataTable dtbAnnouncementComment;

        public string strMessage;
    }
}
