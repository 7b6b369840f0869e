/*
 * Lets an administrator set a user's password. GET looks up the name and department for the
 * user_id given in the query, first by a direct USER query and then through UserDao, whose result
 * overwrites the first when found. POST uses the posted password or, when it is blank, a random
 * one. It writes the password by a SQL UPDATE and then through UserDao.AdminSetPassword with an
 * SM3 or SHA-512 digest chosen by LoginManager, and sets strMessage to "2" for the view.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using ExpressOA.Code;
using Belsalia.FlowCore;
using Brasator.FlowCore;
using Brasator.FlowCore.Data;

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

        /// <summary>
        /// SupportsGet lets the value bind from user_id in the GET query string as well as from the
        /// posted form.
        /// </summary>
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
                // PostgreSQL 中 FROM USER 是当前数据库用户，上句读不到人员；经用户表读取
                DataTable dtbUser = UserDao.SelectByUserId(strUserId);
                if (dtbUser.Rows.Count > 0)
                {
                    strUserName = Convert.ToString(dtbUser.Rows[0]["user_name"]);
                    intDeptId = Convert.ToInt32(dtbUser.Rows[0]["dept_id"]);
                }
            }
        }

        public void OnPost()
        {
            string strSql, strRandomPass;

            // Cleared on POST, so the view shows no user name after a password change.
            strUserName = "";
            if (!string.IsNullOrEmpty(strUserId))
            {
                // A blank posted password is replaced by the result of RandomPassword(10).
                strRandomPass = string.IsNullOrEmpty(strPassword) ? RandomPassword(10) : strPassword;
                strSql = "UPDATE `user` SET PASSWORD=PASSWORD('" + strRandomPass + "') WHERE USER_ID=" + Context.DBData.QMR(strUserId);
                Context.DBData.ExecuteSql(strSql, "0", "");
                // PostgreSQL 不能解析上句（反引号与 PASSWORD()）；按登录设置计算摘要后经用户表保存
                LoginManager loginManager = HttpContext.RequestServices.GetRequiredService<LoginManager>();
                UserDao.AdminSetPassword(strUserId, loginManager.SM3PasswordEnable ? WebCryptoHash.Sm3Hash(strRandomPass) : WebCryptoHash.Sha512Hash(strRandomPass));

                // "2" is the only value set here; strMessage stays empty when no user id was
                // posted.
                strMessage = "2";
            }
        }
    }
}
