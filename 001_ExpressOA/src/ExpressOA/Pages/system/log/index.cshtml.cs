/*
 * Reads the admin log table and hands a row count and a DataTable of entries to two pages' views.
 * indexModel on GET loads either the entries for the query value "loginid" or the 100 rows with
 * the highest id. queryModel does the same on GET. On POST it builds a WHERE clause from its bound
 * filter fields, adding each condition with a joiner that starts as " WHERE " and becomes " AND ",
 * and it runs the query only if at least one filter added a condition. Both classes offer
 * GetTypeName and GetRemark to turn stored log codes and remarks into display text.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using ExpressBase.Common.Data;
using ExpressBase.Common.Singletons;
using ExpressBase.Common;
using System;
using System.Collections.Generic;
using System.Data;
using ExpressOA.Code;
using ExpressBase.Common.Data.CoreMySqlDatabase;

namespace ExpressOA.Pages.system.log
{
    [Authorize]
    public class indexModel : PageModel
    {
        /// <summary>
        /// Typed to queryModel, so both page models read the same resource keys in GetRemark.
        /// </summary>
        private readonly IStringLocalizer<queryModel> _stringLocalizer;

        public long TotalItems = 0;

        public DataTable dtbLog;

        public indexModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
            if (!string.IsNullOrEmpty(this.Request.Query["loginid"]))
            {
                // A non-empty loginid selects the by-id query. The value is passed as the query
                // string with DbType Int32, and this scalar call gets only the id parameter, while
                // the data set call below also gets the locale.
                TotalItems = Convert.ToInt64(MySqlHelper.ExecuteScalar(DatabaseHelper.adminDBConStr, CommandType.Text, DatabaseHelper.LogById
                            , MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "id", DbType = EbDbTypes.Int32, Value = Request.Query["loginid"].ToString() })));
                // The locale goes in as local_id here but as localId in the else branch; each name
                // has to match the placeholder in the SQL text it is sent with.
                dtbLog = MySqlHelper.ExecuteDataSet(DatabaseHelper.adminDBConStr, CommandType.Text, DatabaseHelper.LogById
                            , MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "id", DbType = EbDbTypes.Int32, Value = Request.Query["loginid"].ToString() }
                            , new DbParameter { ParameterName = "local_id", DbType = EbDbTypes.String, Value = CoreUsers.LoggedInLocale })).Tables[0];
            }
            else
            {
                // The count comes from SqlAdminLogDetails on its own, without the ORDER BY and
                // LIMIT added below and without parameters.
                TotalItems = Convert.ToInt64(MySqlHelper.ExecuteScalar(DatabaseHelper.adminDBConStr, CommandType.Text, DatabaseHelper.SqlAdminLogDetails));
                // The entries are the first table of the result: at most 100 rows, highest id
                // first.
                dtbLog = MySqlHelper.ExecuteDataSet(DatabaseHelper.adminDBConStr, CommandType.Text, DatabaseHelper.SqlAdminLogDetails + " ORDER BY id DESC LIMIT @limit OFFSET @offset"
                            , MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "limit", DbType = EbDbTypes.Int32, Value = 100 }
                            , new DbParameter { ParameterName = "offset", DbType = EbDbTypes.Int32, Value = 0 }
                            , new DbParameter { ParameterName = "localId", DbType = EbDbTypes.String, Value = CoreUsers.LoggedInLocale })).Tables[0];
            }
        }

        /// <summary>
        /// Maps a stored log code to a display key: "1", "2" and "3" are the login outcomes and
        /// "P", "L" and "R" the other events; any other value, including null or "105", falls
        /// through to "OperationSuccess".
        /// </summary>
        public string GetTypeName(string logType)
        {
            if (logType == "1") return "LoginSuccess";
            else if (logType == "2") return "LoginFailed";
            else if (logType == "3") return "LoginError";
            else if (logType == "P") return "ProfileUpdate";
            else if (logType == "L") return "Logout";
            else if (logType == "R") return "SessionRefresh";
            else return "OperationSuccess";
        }

        /// <summary>
        /// A non-empty remark is itself used as the localization key; a null or empty remark shows
        /// the localized "ApplicationLogin" text in square brackets.
        /// </summary>
        public string GetRemark(string remark)
        {
            if (!string.IsNullOrEmpty(remark))
                return _stringLocalizer[remark];
            else
                return "[" + _stringLocalizer["ApplicationLogin"] + "]";
        }
    }

    [Authorize]
    public class queryModel : PageModel
    {

        private readonly IStringLocalizer<queryModel> _stringLocalizer;

        /// <summary>
        /// Set by OnPost when any filter adds a condition; if it stays false no query runs and
        /// TotalItems and dtbLog keep 0 and null.
        /// </summary>
        public bool isPost = false;

        public long TotalItems = 0;

        public DataTable dtbLog;

        public string strMessage;

        private string _strLogType;

        [BindProperty]
        public string strLogType
        {
            get
            {
                return _strLogType;
            }
            set
            {
                _strLogType = value;
            }
        }

        private List<SelectListItem> _listLogType;

        [BindProperty]
        public List<SelectListItem> listLogType
        {
            get
            {
                return _listLogType;
            }
            set
            {
                _listLogType = value;
            }
        }

        /// <summary>
        /// Site id filter; OnPost strips hyphens and upper-cases it before comparing it with
        /// site_id.
        /// </summary>
        private string _ToId;

        [BindProperty]
        public string ToId
        {
            get { return _ToId; }
            set { _ToId = value; }
        }

        private string _strBeginTime;

        [BindProperty]
        public string strBeginTime
        {
            get
            {
                return _strBeginTime;
            }
            set
            {
                _strBeginTime = value;
            }
        }

        /// <summary>
        /// Upper end of the date range; read only when strBeginTime is non-empty, and sent as it is
        /// even when empty.
        /// </summary>
        private string _strEndTime;

        [BindProperty]
        public string strEndTime
        {
            get
            {
                return _strEndTime;
            }
            set
            {
                _strEndTime = value;
            }
        }

        /// <summary>
        /// Tested for emptiness in OnPost, but the value sent is the raw form field strIp.
        /// </summary>
        private string _strIp;

        [BindProperty]
        public string strIp
        {
            get
            {
                return _strIp;
            }
            set
            {
                _strIp = value;
            }
        }

        public queryModel(IStringLocalizer<queryModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// Loads the same way as indexModel.OnGet, then fills the log type choices with "101"
        /// preselected, which OnPost treats as no log type filter.
        /// </summary>
        public void OnGet()
        {
            if (!string.IsNullOrEmpty(this.Request.Query["loginid"]))
            {
                TotalItems = Convert.ToInt64(MySqlHelper.ExecuteScalar(DatabaseHelper.adminDBConStr, CommandType.Text, DatabaseHelper.LogById
                            , MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "id", DbType = EbDbTypes.Int32, Value = Request.Query["loginid"].ToString() })));
                dtbLog = MySqlHelper.ExecuteDataSet(DatabaseHelper.adminDBConStr, CommandType.Text, DatabaseHelper.LogById
                            , MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "id", DbType = EbDbTypes.Int32, Value = Request.Query["loginid"].ToString() }
                            , new DbParameter { ParameterName = "local_id", DbType = EbDbTypes.String, Value = CoreUsers.LoggedInLocale })).Tables[0];
            }
            else
            {
                TotalItems = Convert.ToInt64(MySqlHelper.ExecuteScalar(DatabaseHelper.adminDBConStr, CommandType.Text, DatabaseHelper.SqlAdminLogDetails));
                dtbLog = MySqlHelper.ExecuteDataSet(DatabaseHelper.adminDBConStr, CommandType.Text, DatabaseHelper.SqlAdminLogDetails + " ORDER BY id DESC LIMIT @limit OFFSET @offset"
                            , MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "limit", DbType = EbDbTypes.Int32, Value = 100 }
                            , new DbParameter { ParameterName = "offset", DbType = EbDbTypes.Int32, Value = 0 }
                            , new DbParameter { ParameterName = "localId", DbType = EbDbTypes.String, Value = CoreUsers.LoggedInLocale })).Tables[0];
            }
            this.listLogType = new List<SelectListItem>
            {
                new SelectListItem { Text = "LoginSuccess", Value = "101", Selected = true},
                new SelectListItem {Text = "LoginFailed", Value = "102"},
                new SelectListItem{Text = "LoginError", Value = "103"},
                new SelectListItem{Text = "LogData", Value = "105"},
                new SelectListItem{Text = "ProfileUpdate", Value = "P"},
                new SelectListItem{Text = "Logout", Value = "L"},
                new SelectListItem{Text = "SessionRefresh", Value = "R"}
            };
        }

        public void OnPost()
        {
            // strwhere is the joiner for the next condition: " WHERE " before the first and " AND
            // " after it. For log type "L" and ToId "a-b", sql ends in " WHERE logtype = @logtype
            // AND site_id=@siteid" before the ORDER BY is added.
            string strsql, sql = DatabaseHelper.SqlAdminLogDetails, strwhere = " WHERE ";
            string strorderbysql = " ORDER BY id DESC LIMIT @limit OFFSET @offset";
            // limit and offset are always sent, so every POST query returns at most 100 rows from
            // the start.
            List<DbParameter> parameters = new List<DbParameter>(MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "limit", DbType = EbDbTypes.Int32, Value = 100 }
                    , new DbParameter { ParameterName = "offset", DbType = EbDbTypes.Int32, Value = 0 }));
            // Any log type other than "101" adds a condition: an empty value excludes codes "1",
            // "2" and "3", and any other value must equal logtype. The test reads the raw form
            // field, but the value sent is the bound strLogType.
            if (this.Request.Form["strLogType"] != "101")
            {
                isPost = true;
                sql += strwhere + (Request.Form["strLogType"] == "" ? "logtype != @log_type1 AND logtype != @log_type2 AND logtype != @log_type3 "
                            : "logtype = @logtype");
                strwhere = " AND ";
                // All four log type parameters are added whichever condition was chosen, so the
                // ones the SQL does not use are extra.
                parameters.AddRange(MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "log_type1", DbType = EbDbTypes.String, Value = "1" }
                    , new DbParameter { ParameterName = "log_type2", DbType = EbDbTypes.String, Value = "2" }
                    , new DbParameter { ParameterName = "log_type3", DbType = EbDbTypes.String, Value = "3" }
                    , new DbParameter { ParameterName = "logtype", DbType = EbDbTypes.String, Value = this.strLogType }));
            }
            if (!string.IsNullOrEmpty(this.ToId))
            {
                isPost = true;
                // For example "ab-12-cd" becomes "AB12CD" before the equality test.
                string toId = this.ToId.Replace("-", string.Empty);
                sql += strwhere + "site_id=@siteid";
                strwhere = " AND ";
                parameters.AddRange(MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "siteid", DbType = EbDbTypes.String, Value = toId.ToUpper() }));
            }
            // Only the begin time decides whether the range is applied; both bounds are sent as
            // the raw strings with DbType Date.
            if (!string.IsNullOrEmpty(this.strBeginTime))
            {
                isPost = true;
                sql += strwhere + "(date_created BETWEEN @begintime AND @endtime)";
                strwhere = " AND ";
                parameters.AddRange(MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "begintime", DbType = EbDbTypes.Date, Value = strBeginTime }
                    ,new DbParameter { ParameterName = "endtime", DbType = EbDbTypes.Date, Value = strEndTime }));
            }
            if (!string.IsNullOrEmpty(this.strIp))
            {
                isPost = true;
                // This condition does not set strwhere to " AND ", so it has to stay the last one
                // appended.
                sql += strwhere + "(ip like '%' || @ip || '%')";
                parameters.AddRange(MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "ip", DbType = EbDbTypes.String, Value = Request.Form["strIp"].ToString() }));
            }
            // Both calls run the same SQL text, including ORDER BY and LIMIT, so TotalItems is the
            // scalar of that limited query rather than of a separate count.
            if (isPost)
            {
                strsql = sql + strorderbysql;
                TotalItems = Convert.ToInt64(MySqlHelper.ExecuteScalar(DatabaseHelper.adminDBConStr, CommandType.Text, strsql, parameters.ToArray()));
                dtbLog = MySqlHelper.ExecuteDataSet(DatabaseHelper.adminDBConStr, CommandType.Text, strsql, parameters.ToArray()).Tables[0];
            }
            // Rebuilt for the redisplayed form; unlike in OnGet, "101" is labelled "Operation" and
            // nothing is preselected.
            this.listLogType = new List<SelectListItem>
            {
                new SelectListItem { Text = "Operation", Value = "101"},
                new SelectListItem {Text = "LoginFailed", Value = "102"},
                new SelectListItem{Text = "LoginError", Value = "103"},
                new SelectListItem{Text = "LogData", Value = "105"},
                new SelectListItem{Text = "ProfileUpdate", Value = "P"},
                new SelectListItem{Text = "Logout", Value = "L"},
                new SelectListItem{Text = "SessionRefresh", Value = "R"}
            };
        }

        /// <summary>
        /// Same mapping as indexModel.GetTypeName: for example "L" gives "Logout" and "102" gives
        /// "OperationSuccess".
        /// </summary>
        public string GetTypeName(string logType)
        {
            if (logType == "1") return "LoginSuccess";
            else if (logType == "2") return "LoginFailed";
            else if (logType == "3") return "LoginError";
            else if (logType == "P") return "ProfileUpdate";
            else if (logType == "L") return "Logout";
            else if (logType == "R") return "SessionRefresh";
            else return "OperationSuccess";
        }

        /// <summary>
        /// Same as indexModel.GetRemark: an empty remark gives the bracketed "ApplicationLogin"
        /// text, and any other remark is looked up as a key.
        /// </summary>
        public string GetRemark(string remark)
        {
            if (!string.IsNullOrEmpty(remark))
                return _stringLocalizer[remark];
            else
                return "[" + _stringLocalizer["ApplicationLogin"] + "]";
        }
    }
}
