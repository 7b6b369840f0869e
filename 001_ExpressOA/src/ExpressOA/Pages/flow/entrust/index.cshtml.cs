/*
 * Shows the delegation rules that involve the signed-in user in both directions, with a count for
 * each direction, and a note when both are empty. GetUserNames turns comma-separated user ids into
 * names in the current UI culture, so the page can show the people named in each rule.
 */
using System.Data;
using System.Globalization;
using Brasator.FlowCore;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ExpressOA.Pages.flow.entrust
{
    [ValidateAntiForgeryToken]
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        public DataTable dtbFrom;
        public DataTable dtbTo;
        public string strMessage;
        public string strFrom;
        public string strTo;

        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// 委托规则：我委托给别人的（dtbFrom）与别人委托给我的（dtbTo）
        /// </summary>
        public void OnGet()
        {
            dtbFrom = FlowRuleDao.SelectRuleFrom(User.Identity.Name);
            dtbTo = FlowRuleDao.SelectRuleTo(User.Identity.Name);
            // The counts are kept as strings so the page can print them directly.
            strFrom = dtbFrom.Rows.Count.ToString();
            strTo = dtbTo.Rows.Count.ToString();
            if (dtbFrom.Rows.Count == 0 && dtbTo.Rows.Count == 0)
                strMessage = "没有委托规则";
        }

        /// <summary>
        /// 人员编号（逗号分隔）的姓名，以逗号分隔
        /// </summary>
        public string GetUserNames(string userIds)
        {
            // Names follow the culture of the current request, for example "zh-CN".
            return StringHelper.GetUserNames(userIds, CultureInfo.CurrentUICulture.Name);
        }
    }
}
