/*
 * Loads and saves the signed-in user's e-signature color and tip size, stored on their asset_user
 * row. GET reads both columns by the user id taken from the request context. POST first runs the
 * shared request check and goes on only when it reports "200". It then either clears both settings
 * through SetESignConfig or saves the posted values, keyed by the NameIdentifier claim.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using Npgsql;
using System.Security.Claims;
using ExpressOA.Base;

namespace ExpressOA.Pages.mobile.web
{
    /// <summary>
    /// Posts to this page must carry a valid anti-forgery token, and both handlers require an
    /// authenticated user.
    /// </summary>
    [ValidateAntiForgeryToken]
    [Authorize]
    public class esign_configModel : PageModel
    {
        #region " Construction Function "
        private readonly IStringLocalizer<esign_configModel> _stringLocalizer;
        public esign_configModel(IStringLocalizer<esign_configModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        #endregion

        #region " Object Variable "
        private string strSql;
        private string strWhere;
        #endregion

        #region " Class Variable "
        public string strTitle;
        public string strMenu;
        public string strMessage;
        #endregion

        #region " Page Variable "
        [BindProperty]
        public string strESignColor { get; set; }
        [BindProperty]
        public string strESignTipSize { get; set; }
        #endregion

        #region " Page GET/POST 请求处理程序 "
        public void OnGet()
        {
            string connectionString = ExpressOA.Base.Common.InitConnectString();
            string sqlString = "select esign_color,esign_tipsize from asset_user where id=@id";
            NpgsqlConnection connection = new NpgsqlConnection(connectionString);

            try
            {
                connection.Open();
                NpgsqlCommand sqlCommand = new NpgsqlCommand(sqlString, connection)
                {
                    Parameters = {
                        new NpgsqlParameter("@id", DbType.Int64)
                        {
                            Value = ExpressOA.Base.Common.ConvertStrToInt(ExpressOA.Base.Common.getUserId(this.HttpContext),0)
                        }
                    }
                };
                NpgsqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                // Only the first matching row is used; with no row both properties keep their
                // unset values.
                if (sqlDataReader.Read())
                {
                    // Empty columns are skipped, so an unset setting leaves the property untouched
                    // instead of filling it with an empty string.
                    if (!String.IsNullOrEmpty(sqlDataReader["esign_color"].ToString())) { strESignColor = sqlDataReader["esign_color"].ToString(); };
                    if (!String.IsNullOrEmpty(sqlDataReader["esign_tipsize"].ToString())) { strESignTipSize = sqlDataReader["esign_tipsize"].ToString(); };
                }

                sqlDataReader.Close();
                sqlDataReader.Dispose();
                connection.Close();
            }
            catch (Exception ex)
            {
                connection.Close();
                connection.Dispose();
                throw ex;
            }
        }

        public void OnPost()
        {
            strSql = string.Empty;
            strWhere = string.Empty;

            string rawPostData = string.Empty;
            // requestParam fills strMessage, and everything below runs only when it comes back as
            // "200".
            Base.Common.requestParam(HttpContext, ref strSql, ref strWhere, ref rawPostData, ref strMessage);

            if (strMessage == "200")
            {
                strTitle = _stringLocalizer["个人设置列表"];
                strMenu = _stringLocalizer["个人设置"];

                if (Base.Common.getHtmlParam(HttpContext, "action") == "delete")
                {
                    //删除个人签名设置，恢复缺省
                    strESignColor = null;
                    strESignTipSize = null;
                    // Passing null for both values stores the defaults for this user, and nulling
                    // the properties first keeps the page from showing the old values.
                    Brasator.FlowCore.Data.UserDao.SetESignConfig(User.FindFirstValue(ClaimTypes.NameIdentifier), null, null);
                }
                else
                {
                    // The posted values are saved exactly as bound from the form and may be null
                    // when a field was not posted.
                    Brasator.FlowCore.Data.UserDao.SetESignConfig(User.FindFirstValue(ClaimTypes.NameIdentifier), strESignColor, strESignTipSize);
                    return;
                }
            }
        }
        #endregion
    }
}
