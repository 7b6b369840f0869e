/*
 * Authorized page that deletes the user named by the user_id value. OnGet looks the user up and
 * either sets a localized not-found message or fills in the department id and the "name (id)"
 * display text. OnPost reruns that lookup and calls UserDao.Delete only when no message was set.
 * Every handler needs a valid antiforgery token.
 */
using ExpressOA.Base;
using ExpressOA.Code;
using Brasator.FlowCore.Data;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Primitives;

using System.ComponentModel.DataAnnotations;

namespace ExpressOA.Pages.system.user
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [ValidateAntiForgeryToken]
    public class deleteModel : PageModel
    {
        /// <summary>
        /// Lookup keys are the Chinese source strings and are resolved for this page type.
        /// </summary>
        private readonly IStringLocalizer<deleteModel> _stringLocalizer;
        public deleteModel(IStringLocalizer<deleteModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        /// <summary>
        /// SupportsGet lets user_id bind on GET as well as POST.
        /// </summary>
        [BindProperty(Name = "user_id", SupportsGet = true)]
        public string strUserId { get; set; }
        string strTemp;
        public int listWidth;
        public int intDeptId;
        public string strUserInfo;
        public string strMessage;
        public void OnGet()
        {
            DataTable dtbUser = UserDao.SelectByUserId(strUserId);
            if (dtbUser.Rows.Count == 0)
            {
                strMessage = _stringLocalizer["用户不存在"];
                return;
            }
            // Expects dept_id to be present. Convert.ToInt32 cannot convert a DBNull value.
            intDeptId = Convert.ToInt32(dtbUser.Rows[0]["dept_id"]);
            strUserInfo = dtbUser.Rows[0]["user_name"] + " (" + strUserId + ")";
        }
        public void OnPost()
        {
            // Reusing OnGet makes the existence check guard the delete. strMessage stays null only
            // when the user was found.
            OnGet();
            if (strMessage == null)
            {
                // 标记为离职，保留其历史数据
                UserDao.Delete(strUserId);
                strMessage = _stringLocalizer["删除成功"];
            }
        }
    }
}
