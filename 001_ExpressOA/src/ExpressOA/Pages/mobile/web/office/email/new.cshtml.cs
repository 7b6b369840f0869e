/*
 * Backs the mobile new-email page. GET works out the upload limits shown on the page, issues a
 * fresh temporary GUID for the form, calls initFile for the user and runs the top-level department
 * query. POST packs the bound recipients, subject and content into an EmailData and passes it,
 * with the temporary GUID, to EmailService.Send. It redirects to the sent list when Send returns a
 * positive result. ChildDepartment and GetUserNames together build a nested HTML list of
 * departments and their members.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Npgsql;
using NpgsqlTypes;
using Microsoft.Extensions.Localization;
using System.Data;
using System.Text;
using ExpressOA.Base;
using Brasator.FlowCore.Office;

namespace ExpressOA.Pages.mobile.web.office.email
{
    /// <summary>
    /// Requires an authenticated user, and posts must carry a valid anti-forgery token.
    /// </summary>
    [Authorize]
    [ValidateAntiForgeryToken]
    public class newModel : PageModel
    {
        #region " Construction Function "

        private readonly IStringLocalizer<newModel> _stringLocalizer;
        public newModel(IStringLocalizer<newModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        #endregion

        #region " Object Variable "
        private string strSql;
        private string strWhere;
        private string strToName;
        private string strFileIds;
        #endregion

        #region " Page Variable "

        [BindProperty]
        public string ToId { get; set; }
        [BindProperty]
        public string strSubject { get; set; }
        [BindProperty]
        public string strEmailContent { get; set; }
        [BindProperty]
        public string strTempGuid { get; set; }

        #endregion

        #region " Class Variable "
        public long intMaxFileSize;
        public string strAttachMaxSize;
        public bool isPost;
        public string strMenu;
        public string strMessage;
        public string strStorageError;
        #endregion

        private StringBuilder sbDept;
        public string strDeptText;

        #region " Page GET/POST 请求处理程序 "
        public void OnGet()
        {
            intMaxFileSize = ExpressOA.Base.Common.MaxRequestBodySize;
            // The body limit is divided by 1000000 before the subtraction and the result is
            // divided by 1.36. With a limit of 100000000 that gives (255000 - 500 - 100) / 1.36 =
            // 187058.82, which the next line turns into "187059".
            double intPackFileSize = (255000 - 500 - ExpressOA.Base.Common.MaxRequestBodySize / 1000000) / 1.36;
            strAttachMaxSize = ExpressOA.Base.Common.ConvertStrToInt(intPackFileSize.ToString("0"), 0).ToString();
            // The "N" format gives 32 hex digits without hyphens. The value is bound back on POST
            // and handed to Send with the email.
            strTempGuid = Guid.NewGuid().ToString("N");
            isPost = (Request.Method == "POST");
            isPost = false;
            if (!isPost)
            {
                Base.Common.initFile(Base.Common.getUserId(HttpContext));
            }

            string strDBConn = ExpressOA.Base.Common.InitConnectString();

            string strSQL;

            strSQL = " select dept_id, dept_name from asset_dept where parent_id = 0";

            NpgsqlConnection conn = new NpgsqlConnection(strDBConn);

            try
            {
                conn.Open();

                NpgsqlCommand cmd = new NpgsqlCommand(strSQL, conn);

                NpgsqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                }

                dr.Close();

                conn.Close();
            }
            catch (Exception ex)
            {
                conn.Close();
                conn.Dispose();
                throw ex;
            }
        }

        public void OnPost()
        {
            isPost = true;
            strMenu = _stringLocalizer["邮件"];
            // Uid uses 0 as the conversion fallback, and a null ToId becomes an empty string.
            // Subject and content go through Left with limits of 1000 and 50000.
            EmailData emailData = new()
            {
                Uid = ExpressOA.Base.Common.ConvertStrToLong(Base.Common.getUserId(HttpContext), 0),
                ToId = ToId ?? "",
                Title = ExpressOA.Common.MyValue.Left(strSubject, 1000),
                Content = ExpressOA.Common.MyValue.Left(strEmailContent, 50000),
                CreateTime = DateTime.Now,
                UpdateTime = DateTime.Now
            };
            // A result greater than 0 counts as sent and redirects away; anything else stays on
            // the page with the localized prompt to choose a recipient.
            if (new EmailService().Send(emailData, strTempGuid) > 0)
                Response.Redirect("/mobile/web/office/email/sent");
            else
                strMessage = _stringLocalizer["请选择收件人"];
        }

        #endregion

        #region " Object Method "
        /// <summary>
        /// Appends one &lt;ol&gt; line to sbDept for each direct child of deptId that has users,
        /// holding the department name and the names from GetUserNames. It then recurses into that
        /// child, so departments come out depth-first with each parent before its children. The
        /// rows must form a tree, because the recursion stops only at departments with no children.
        /// Each call opens its own connection, so the recursive call can query while this reader is
        /// still open.
        /// </summary>
        private void ChildDepartment(ref StringBuilder sbDept,int deptId)
        {
            string strDBConn = ExpressOA.Base.Common.InitConnectString();

            string strSQL;

            strSQL = " select dept_id, dept_name from asset_dept where parent_id = @parent_id";

            NpgsqlConnection conn = new NpgsqlConnection(strDBConn);

            try
            {
                conn.Open();

                NpgsqlCommand cmd = new NpgsqlCommand(strSQL, conn)
                {
                    Parameters = {
                    new NpgsqlParameter("@parent_id", NpgsqlDbType.Bigint)
                    {
                        Value = deptId
                    }
                }
                };

                NpgsqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {

                    string strUserName = this.GetUserNames(ExpressOA.Base.Common.ConvertToInt32(dr["dept_id"], 0));

                    if (strUserName != "")
                    {
                        sbDept.Append("<ol><font color=\"#1C4DFF\"><b>" + dr["dept_name"].ToString() + "：</b></font>" + strUserName + "</ol>");
                    }

                    ChildDepartment(ref sbDept, ExpressOA.Base.Common.ConvertToInt32(dr["dept_id"], 0)); 
                }

                dr.Close();

                conn.Close();
            }
            catch(Exception ex)
            {
                conn.Close() ;
                conn.Dispose();
                throw ex;
            }
        }

        /// <summary>
        /// Joins the names of all users in the department, each followed by a full-width comma, and
        /// then cuts the last comma. Users A and B give "A，B", and a department with no users gives
        /// an empty string.
        /// </summary>
        private string GetUserNames(int deptId)
        {
            string strDBConn = ExpressOA.Base.Common.InitConnectString();

            string strSQL;

            strSQL = " select dept_id,name from asset_user where dept_id = @dept_id";

            NpgsqlConnection conn = new NpgsqlConnection(strDBConn);

            try
            {
                conn.Open();

                NpgsqlCommand cmd = new NpgsqlCommand(strSQL, conn)
                {
                    Parameters = {
                new NpgsqlParameter("@dept_id", NpgsqlDbType.Bigint)
                {
                    Value = deptId
                }
            }
                };

                NpgsqlDataReader dr = cmd.ExecuteReader();

                string result = "";
                while (dr.Read())
                {
                    result+=dr["name"]+"，";
                }
                dr.Close();
                conn.Close();

                if (!String.IsNullOrEmpty(result))
                {
                    // Drops the trailing separator; the check above keeps Substring from getting a
                    // length of -1 on an empty result.
                    result = result.Substring(0, result.Length - 1);
                }
                return result;
            }
            catch(Exception ex)
            {
                conn.Close();
                conn.Dispose();
                throw ex;
            }
        }
        #endregion
    }
}
