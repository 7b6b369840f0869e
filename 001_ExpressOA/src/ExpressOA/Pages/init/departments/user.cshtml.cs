/*
 * Shows one user's profile card for the user_id query value. The name, department name, localized
 * sex label, avatar, desk phone, mobile, email, messenger handles and remark are each copied from
 * the user row into a public string. An unknown user sets only strMessage.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using ExpressOA.Code;
using Brasator.FlowCore.Data;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.init.departments
{
    [Authorize]
    public class userModel : PageModel
    {
        private readonly IStringLocalizer<userModel> _stringLocalizer;
       [BindProperty(Name="user_id",SupportsGet=true)]
        public string strUserId{get;set;}
    	private string userId;
	public string strUserName;
	public string strDeptName;
	public string strSex;
	public string strPhotoAvatar;
	public string strTelDept;
	public string strMobile;
	public string strEmail;
	public string strLinkedIn;
	public string strWhatsApp;
	public string strMessenger;
	public string strTeams;
	public string strWeChat;
	public string strRemark;
	public string strMessage;

		public userModel(IStringLocalizer<userModel> stringLocalizer)
    		{
        		_stringLocalizer = stringLocalizer;
        	}
        public void OnGet()
        {
            DataTable dtbUser = UserDao.SelectByUserId(strUserId);
            if (dtbUser.Rows.Count == 0)
            {
                strMessage = _stringLocalizer["用户不存在"];
                return;
            }
            DataRow dr = dtbUser.Rows[0];
            // The department is looked up separately; a dept_id that matches no department gives
            // an empty department name.
            DataTable dtbDept = DepartmentDao.SelectByDeptId(Convert.ToInt32(dr["dept_id"]));
            strUserName = Convert.ToString(dr["user_name"]);
            strDeptName = dtbDept.Rows.Count > 0 ? Convert.ToString(dtbDept.Rows[0]["dept_name"]) : "";
            // A sex value of 1 picks the 女 label and any other value picks 男; both go through the
            // localizer.
            strSex = _stringLocalizer[Convert.ToInt32(dr["sex"]) == 1 ? "女" : "男"];
            strPhotoAvatar = Convert.ToString(dr["photo_avatar"]);
            strTelDept = Convert.ToString(dr["tel_dept"]);
            // A hidden mobile is blanked here, so the view receives an empty string instead of the
            // number.
            strMobile = Convert.ToBoolean(dr["is_hide_mobile"]) ? "" : Convert.ToString(dr["mobile"]);
            strEmail = Convert.ToString(dr["email"]);
            // Convert.ToString turns NULL columns into empty strings, so unset handles render as
            // blank.
            strLinkedIn = Convert.ToString(dr["linkedin"]);
            strWhatsApp = Convert.ToString(dr["whatsapp"]);
            strMessenger = Convert.ToString(dr["messenger"]);
            strTeams = Convert.ToString(dr["teams"]);
            strWeChat = Convert.ToString(dr["wechat"]);
            strRemark = Convert.ToString(dr["remark"]);
        }
    }
}
