using System.Data;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.ancmt
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; } = 1;

        private long lngValue;

        public long TotalItems = 0L;

        public long TotalPages
        {
            get
            {
                return TotalItems / PageSize + (TotalItems % PageSize != 0L ? 1L : 0L);
            }
        }

        public int PageSize;

        public string strPager;

        public DataTable dtbAnnouncement;

        public string strMessage;
    }
}
