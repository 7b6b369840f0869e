using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using Microsoft.Data.SqlClient;
using ExpressOA.Base;

namespace ExpressOA.Pages.mobile.web.office.email
{
    [Authorize]
    public class indexModel : PageModel
    {
        #region " Construction Function "
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        public indexModel(IStringLocalizer<indexModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
        #endregion

        #region " Class Variable "
        public long TotalNew;
        public long TotalItems;
        public int PageSize;
        public string strPager;
        public DataTable dtbEmail;
        public string strMenu;
        public string strMessage;
        #endregion

        #region " Page Variable "
        [BindProperty(Name = "pager", SupportsGet = true)]
        public long CurrentPage { get; set; }
        public long TotalPages
        {
            get
            {
                return (int)Math.Ceiling(decimal.Divide(TotalItems, PageSize));
            }
        }

        #endregion

        #region " Object Variable "
        private long intUserId;
        #endregion

        #region " Page GET/POST 请求处理程序 "

        public void OnGet()
        {
            string connectionString = ExpressOA.Base.Common.InitConnectString();
            string sqlString;
            SqlDataAdapter sqlDataAdapter = new SqlDataAdapter();

            intUserId = ExpressOA.Base.Common.ConvertStrToInt(ExpressOA.Base.Common.getUserId(this.HttpContext),0);

            //  run sql get unread count
            //
            sqlString = "select count(0) from office_email " +
                    " where delete_flag = 'N' and (to_user_id = @to_user_id or charindex(','+convert(varchar(10),@to_user_id1)+',',cc_user_id)>0) and read_flag='N' ";

            SqlConnection connection = new SqlConnection(connectionString);

            try
            {
                connection.Open();

                SqlCommand sqlCommand = new SqlCommand(sqlString, connection)
                {
                    Parameters = {
                        new SqlParameter("@to_user_id", SqlDbType.BigInt)
                        {
                            Value = intUserId
                        },
                        new SqlParameter("@to_user_id1", SqlDbType.BigInt)
                        {
                            Value = intUserId
                        }
                    }
                };
                TotalNew = (int)sqlCommand.ExecuteScalar();
                sqlCommand.Dispose();

                connection.Close();

                //
                // statement to count emails
                //

                sqlString = " select Count(*) AS intCount " +
                    " from office_email where delete_flag = 'N' and (to_user_id = @to_user_id or charindex(','+convert(varchar(10),@to_user_id1)+',',cc_user_id)>0)";

                connection.Open();

                SqlCommand sqlCommandCount = new SqlCommand(sqlString, connection)
                {
                    Parameters = {
                        new SqlParameter("@to_user_id", SqlDbType.BigInt)
                        {
                            Value = intUserId
                        },
                        new SqlParameter("@to_user_id1", SqlDbType.BigInt)
                        {
                            Value = intUserId
                        }
                    }
                };

                var tmpCount = sqlCommandCount.ExecuteScalar();

                connection.Close();

                TotalItems = (Int32)tmpCount;

                PageSize = 15;

                strPager = Utilities.Pager.generatePagerHTML(CurrentPage, TotalPages, "/mobile/web/office/email/index", new string[,] { }, HttpContext);

                DataSet ds = new DataSet();

                //
                // sql statement to retrieve email
                //

                sqlString = " select (row_number() over (order by send_time desc)) rowno,a.id ,a.file_id,isnull(a.subject, '') as subject, b.name as from_name, a.send_time, a.read_flag, c.name as to_name, a.cc_user_id " +
                    " from office_email a, asset_user b, asset_user c " +
                    " where a.from_user_id = b.id and a.to_user_id = c.id and a.delete_flag = 'N' and (a.to_user_id = @to_user_id or charindex(','+convert(varchar(10),@to_user_id1)+',',cc_user_id)>0)";
                sqlString = "select top (@page_size) * from(" + sqlString + ")z where rowno>@row_offset order by rowno";

                sqlDataAdapter = new SqlDataAdapter(sqlString, connection);
                sqlDataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@to_user_id", SqlDbType.BigInt) { Value = intUserId });
                sqlDataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@to_user_id1", SqlDbType.BigInt) { Value = intUserId });
                sqlDataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@page_size", SqlDbType.Int) { Value = PageSize });
                sqlDataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@row_offset", SqlDbType.BigInt) { Value = (CurrentPage - 1) * PageSize });
                sqlDataAdapter.Fill(ds);
                connection.Close();

                dtbEmail = ds.Tables[0];
                ds.Dispose();
            }
            catch (Exception ex)
            {
                connection.Close();
                connection.Dispose();
            }
        }
        #endregion
    }
}
