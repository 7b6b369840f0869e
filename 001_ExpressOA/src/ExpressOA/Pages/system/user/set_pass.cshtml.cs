using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using ExpressOA.Code;

namespace ExpressOA.Pages.system.user
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public partial class set_passModel : PageModel
    {
        private readonly IStringLocalizer<set_passModel> _stringLocalizer;

        public set_passModel(IStringLocalizer<set_passModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public int listWidth = 0;
        public int intDeptId = 0;
        public string strUserName = "";
        public string strMessage = "";

        [BindProperty(Name = "user_id", SupportsGet = true)]
        public string strUserId { get; set; }

        [BindProperty]
        public string strPassword { get; set; }

        public void OnGet()
        {
            if (!string.IsNullOrEmpty(strUserId))
            {
                IDataReader dr = Context.DBData.ReadData("SELECT USER_NAME FROM USER WHERE USER_ID=" + Context.DBData.QMR(strUserId));
                if (dr.Read())
                    strUserName = Convert.ToString(dr.GetValue(0));
                dr.Close();
            }
        }

        public void OnPost()
        {
            string strSql, strRandomPass;

            strUserName = "";
            if (!string.IsNullOrEmpty(strUserId))
            {
                strRandomPass = RandomPassword(10);
                strSql = "UPDATE `user` SET PASSWORD=PASSWORD('" + strRandomPass + "') WHERE USER_ID=" + Context.DBData.QMR(strUserId);
                Context.DBData.ExecuteSql(strSql, "0", "");

                strMessage = "2";
            }
        }
    }
}
