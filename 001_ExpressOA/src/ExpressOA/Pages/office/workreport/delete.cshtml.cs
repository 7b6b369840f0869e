/*
 * Handles a GET that deletes one work report by the bound id, passing the signed-in user's name to
 * WorkReportDao.Delete, then redirects back to the report list at the same page number. The bound
 * query values are copied into private fields first, and the handler renders no page of its own
 * because it issues the redirect and then calls Response.End.
 */
using Brasator.FlowCore.Office;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.workreport
{
    /// <summary>
    /// 工作汇报小结 删除
    /// </summary>
    [Authorize]
    public class deleteModel : PageModel
    {
        private readonly IStringLocalizer<deleteModel> _stringLocalizer;

        /// <summary>
        /// 构造函数
        /// </summary>
        public deleteModel(IStringLocalizer<deleteModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        #region "变量声明"
        /// <summary>
        /// 查询参数 id
        /// </summary>
        [BindProperty(Name = "id", SupportsGet = true)]
        public long intReportId { get; set; }

        /// <summary>
        /// 查询参数 分页页数
        /// </summary>
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }

        /// <summary>
        /// 数值变量
        /// </summary>
        private long longReportIdValue;
        /// <summary>
        /// 数值变量
        /// </summary>
        private long longCurrentPageValue;
        #endregion

        /// <summary>
        /// 类页面 get 请求方式
        /// </summary>
        public void OnGet()
        {
            longReportIdValue = intReportId;
            longCurrentPageValue = CurrentPage;
            // A missing id binds as 0, so it skips the delete, as does any negative id, but the
            // redirect still happens.
            if (longReportIdValue > 0)
            {
                WorkReportDao.Delete(longReportIdValue, User.Identity.Name);
            }
            // The bound pager value is passed back so the list reopens on the page the user came
            // from, for example "./?pager=3".
            Response.Redirect("./?pager=" + longCurrentPageValue);
            Response.End();
        }

    }
}
