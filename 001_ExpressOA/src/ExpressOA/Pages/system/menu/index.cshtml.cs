/*
 * Handles the menu-function screen: the GET handler renders the function list, and the other
 * handlers load, add, update or delete one function identified by intFuncId. Add and both updates
 * go through UpdateMenu, which sends the bound name, code, URL, menu id and open-target flag to
 * the insert or update SQL returned by DatabaseHelper.FunctionUpdate. Select, add and the first
 * update respond with the _MenuFunctionMasterPartial partial view; delete and the open-target
 * update reply 204 No Content.
 */
using ExpressBase;
using ExpressBase.Common;
using ExpressBase.Common.Data;
using ExpressBase.Common.Data.CoreMySqlDatabase;
using ExpressBase.Common.Singletons;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ZalvaDex;

namespace ExpressOA.Pages.system.menu
{
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly CommonLocalizationService _localization;

        private readonly IStringLocalizer<indexModel> _stringLocalizer;

        public DataTable dtbMenu;

        private string _strMenuId;

        /// <summary>
        /// Bound from menu_id on GET; after an add it holds, as text, the int that UpdateMenu
        /// returned.
        /// </summary>
        [BindProperty(Name = "menu_id", SupportsGet = true)]
        public string strMenuId
        {
            get { return _strMenuId; }
            set { _strMenuId = value; }
        }

        private int _intFuncId;

        /// <summary>
        /// Identifies the function for select, delete and the updates; the add path passes 0 to
        /// UpdateMenu instead.
        /// </summary>
        [BindProperty(SupportsGet = true)]
        public int intFuncId
        {
            get { return _intFuncId; }
            set { _intFuncId = value; }
        }

        private string _strFuncMenuId;

        /// <summary>
        /// The menu the function belongs to, bound as text but sent to SQL as an Int32 parameter.
        /// </summary>
        [BindProperty]
        public string strFuncMenuId
        {
            get { return _strFuncMenuId; }
            set { _strFuncMenuId = value; }
        }

        private string _strFuncName;

        [BindProperty]
        public string strFuncName
        {
            get { return _strFuncName; }
            set { _strFuncName = value; }
        }

        private string _strFuncCode;

        [BindProperty]
        public string strFuncCode
        {
            get { return _strFuncCode; }
            set { _strFuncCode = value; }
        }

        private string _strFuncUrl;

        [BindProperty]
        public string strFuncUrl
        {
            get { return _strFuncUrl; }
            set { _strFuncUrl = value; }
        }

        public int listWidth = 800;

        public string strMenuName;

        public string strFuncList;

        /// <summary>
        /// Starts as true, so a post that carries no IsNewTarget value keeps true.
        /// </summary>
        private bool _IsNewTarget = true;

        [BindProperty]
        public bool IsNewTarget
        {
            get { return this._IsNewTarget; }
            set { this._IsNewTarget = value; }
        }

        public indexModel(CommonLocalizationService localization, IStringLocalizer<indexModel> stringLocalizer)
        {
            _localization = localization;
            _stringLocalizer = stringLocalizer;
        }

        public void OnGet()
        {
            strFuncList = GetFuncList();
        }

        public string GetFuncList()
        {
            StringBuilder sbTemp = new StringBuilder();
            string strFunc = MySqlHelper.GetFunctionDetails().ToString();
            strFuncList = "<tr><td class=\"td_cont\" nowrap=\"nowrap\" align=\"right\"><img id=\"img@@@\" src=\"/images/plus.png\" onclick=\"onClickChild(this,##FUNCID##)\" style=\"cursor: pointer;padding-right: 10px\" />";
            strFunc = strFunc.Replace("@@FUNCLIST@@", strFuncList);
            sbTemp.Append(strFunc);
            return sbTemp.ToString();
        }

        /// <summary>
        /// Looks up the given text in the "Menu" group of the shared localization service.
        /// </summary>
        public string MenuLocalizer(string local)
        {
            return _localization.Localize("Menu", local);
        }

        /// <summary>
        /// When no function has that id, the three fields keep their bound values and the partial
        /// still renders.
        /// </summary>
        public ActionResult OnGetSelectFunc()
        {
            DataTable dtbFunc = MySqlHelper.ExecuteDataSet(DatabaseHelper.adminDBConStr, CommandType.Text, "SELECT name, code, url FROM eb_functions WHERE id = @id"
                , MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "id", DbType = EbDbTypes.Int32, Value = this.intFuncId })).Tables[0];
            if (dtbFunc.Rows.Count > 0)
            {
                this.strFuncName = dtbFunc.Rows[0]["name"].ToString();
                this.strFuncCode = dtbFunc.Rows[0]["code"].ToString();
                this.strFuncUrl = dtbFunc.Rows[0]["url"].ToString();
            }
            return new PartialViewResult { ViewName = "_MenuFunctionMasterPartial", ViewData = this.ViewData };
        }

        public ActionResult OnGetDeleteFunc()
        {
            // Deletes the menu entry whose own id equals the function id, only for menutype F or
            // FD, and every menu link to that function, in one call.
            int deletedRowsCount = MySqlHelper.ExecuteNonQuery(DatabaseHelper.adminDBConStr, CommandType.Text,
                @"DELETE FROM eb_menus WHERE id = @id AND menutype in ('F','FD');
                DELETE FROM eb_menu_function WHERE function_id = @id",
                MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "id", DbType = EbDbTypes.Int32, Value = this.intFuncId }));
            return new NoContentResult();
        }

        public ActionResult OnPostAddFunc()
        {
            // Refuses a second link between the same menu and function: when the check query
            // reports a row, it replies with a JSON message and writes nothing.
            if (DatabaseHelper.CheckorUpdateOrDeleteinTable(DatabaseHelper.adminDBConStr, @"SELECT id FROM eb_menu_function WHERE menu_id = @id 
                                 AND function_id = @fid LIMIT 1", MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "id", DbType = EbDbTypes.Int32, Value = this.strFuncMenuId }
            , new DbParameter { ParameterName = "fid", DbType = EbDbTypes.Int32, Value = this.intFuncId })))
            {
                return new JsonResult("Menu Function Already Exists");
            }
            // Inserts through UpdateMenu with IsEdit false, so no @id is sent, and keeps the
            // returned int as the new menu id.
            this.strMenuId = UpdateMenu(0, this.strFuncMenuId, IsNewTarget, false).ToString();
            // Clears the entry fields so the returned partial starts blank for the next function.
            this.strFuncCode = string.Empty;
            this.strFuncName = string.Empty;
            this.strFuncUrl = string.Empty;
            this.strFuncList = GetFuncList();
            // Builds the row-opening cell with the new menu id where GetFuncList leaves the
            // ##FUNCID## token, followed by the localized strMenuName.
            this.strMenuName = $@"<tr><td class=""td_cont"" nowrap=""nowrap"" align=""right""><img id=""img@@@"" src=""/images/plus.png""
			                    onclick=""onClickChild(this,{this.strMenuId})"" style=""cursor: pointer;padding-right: 10px""> {this.MenuLocalizer(this.strMenuName)}</td>";
            return new PartialViewResult { ViewName = "_MenuFunctionMasterPartial", ViewData = this.ViewData };
        }

        public ActionResult OnPostUpdateFunc()
        {
            UpdateMenu(this.intFuncId, this.strFuncMenuId, IsNewTarget, true);
            return new PartialViewResult { ViewName = "_MenuFunctionMasterPartial", ViewData = this.ViewData };
        }

        /// <summary>
        /// Runs the same update as OnPostUpdateFunc and differs only in replying 204 with no
        /// markup.
        /// </summary>
        public ActionResult OnPostUpdateOpen()
        {
            UpdateMenu(this.intFuncId, this.strFuncMenuId, IsNewTarget, true);
            return new NoContentResult();
        }

        private int UpdateMenu(int intFuncId, string strFuncMenuId, bool IsNewTarget, bool IsEdit)
        {
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.AddRange(MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "name", DbType = EbDbTypes.String, Value = this.strFuncName }
                                                         , new DbParameter { ParameterName = "code", DbType = EbDbTypes.String, Value = this.strFuncCode }
                                                         , new DbParameter { ParameterName = "url", DbType = EbDbTypes.String, Value = this.strFuncUrl }
                                                         , new DbParameter { ParameterName = "menu_id", DbType = EbDbTypes.Int32, Value = strFuncMenuId }
                                                         , new DbParameter { ParameterName = "new_target", DbType = EbDbTypes.Boolean, Value = IsNewTarget }
            ));
            if (IsEdit)
            {
                parameters.AddRange(MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "available_in_mobile", DbType = EbDbTypes.Boolean, Value = 1 }
                                                         , new DbParameter { ParameterName = "id", DbType = EbDbTypes.Int32, Value = intFuncId }));
            }
            else
            {
                parameters.AddRange(MysqlDatabaseHelper.MakeDbParam(new DbParameter { ParameterName = "available_in_mobile", DbType = EbDbTypes.Boolean, Value = 1 }));
            }
            return MySqlHelper.ExecuteScalarInt(DatabaseHelper.adminDBConStr, CommandType.Text, DatabaseHelper.FunctionUpdate(IsEdit), parameters.ToArray());
        }
    }
}
