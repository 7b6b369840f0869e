using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using Npgsql;
using NpgsqlTypes;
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
            NpgsqlDataAdapter sqlDataAdapter = new NpgsqlDataAdapter();

            intUserId = ExpressOA.Base.Common.ConvertStrToInt(ExpressOA.Base.Common.getUserId(this.HttpContext),0);

            //  run sql get unread count
            //
            sqlString = "select count(0) from office_email " +
                    " where delete_flag = 'N' and (to_user_id = @to_user_id or charindex(concat(',',@to_user_id1,','),cc_user_id)>0) and read_flag='N' ";

            NpgsqlConnection connection = new NpgsqlConnection(connectionString);

            try
            {
                connection.Open();

                NpgsqlCommand sqlCommand = new NpgsqlCommand(sqlString, connection)
                {
                    Parameters = {
                        new NpgsqlParameter("@to_user_id", NpgsqlDbType.Bigint)
                        {
                            Value = intUserId
                        },
                        new NpgsqlParameter("@to_user_id1", NpgsqlDbType.Bigint)
                        {
                            Value = intUserId
                        }
                    }
                };
                TotalNew = (long)sqlCommand.ExecuteScalar();
                sqlCommand.Dispose();

                connection.Close();

                //
                // statement to count emails
                //

                sqlString = " select Count(*) AS intCount " +
                    " from office_email where delete_flag = 'N' and (to_user_id = @to_user_id or charindex(concat(',',@to_user_id1,','),cc_user_id)>0)";

                connection.Open();

                NpgsqlCommand sqlCommandCount = new NpgsqlCommand(sqlString, connection)
                {
                    Parameters = {
                        new NpgsqlParameter("@to_user_id", NpgsqlDbType.Bigint)
                        {
                            Value = intUserId
                        },
                        new NpgsqlParameter("@to_user_id1", NpgsqlDbType.Bigint)
                        {
                            Value = intUserId
                        }
                    }
                };

                var tmpCount = sqlCommandCount.ExecuteScalar();

                connection.Close();

                TotalItems = (Int64)tmpCount;

                PageSize = 15;

                strPager = Utilities.Pager.generatePagerHTML(CurrentPage, TotalPages, "/mobile/web/office/email/index", new string[,] { }, HttpContext);

                DataSet ds = new DataSet();

                //
                // sql statement to retrieve email
                //

                sqlString = " select (row_number() over (order by send_time desc)) rowno,a.id ,a.file_id,isnull(a.subject, '') as subject, b.name as from_name, a.send_time, a.read_flag, c.name as to_name, a.cc_user_id " +
                    " from office_email a, asset_user b, asset_user c " +
                    " where a.from_user_id = b.id and a.to_user_id = c.id and a.delete_flag = 'N' and (a.to_user_id = @to_user_id or charindex(concat(',',@to_user_id1,','),cc_user_id)>0)";
                sqlString = "select * from(" + sqlString + ")z where rowno>@row_offset order by rowno limit @page_size";

                sqlDataAdapter = new NpgsqlDataAdapter(sqlString, connection);
                sqlDataAdapter.SelectCommand.Parameters.Add(new NpgsqlParameter("@to_user_id", NpgsqlDbType.Bigint) { Value = intUserId });
                sqlDataAdapter.SelectCommand.Parameters.Add(new NpgsqlParameter("@to_user_id1", NpgsqlDbType.Bigint) { Value = intUserId });
                sqlDataAdapter.SelectCommand.Parameters.Add(new NpgsqlParameter("@page_size", NpgsqlDbType.Integer) { Value = PageSize });
                sqlDataAdapter.SelectCommand.Parameters.Add(new NpgsqlParameter("@row_offset", NpgsqlDbType.Bigint) { Value = (CurrentPage - 1) * PageSize });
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
