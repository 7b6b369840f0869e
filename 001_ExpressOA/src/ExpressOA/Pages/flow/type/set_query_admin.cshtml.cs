using ExpressOA.Base;
using ExpressOA.Code;
using ExpressOA.Models;
using ExpressOA.Utils;
using ExpressOA.Entity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Dapper;
using ExpressOA.Ext;

namespace ExpressOA.Pages.flow.type
{
    /// <summary>
    /// Signed-in users only; decides who may query the flow's records.
    /// </summary>
    [Authorize]
    public class type_set_query_adminModel : PageModel
    {
        private readonly IStringLocalizer<type_set_query_adminModel> _stringLocalizer;

        #region OnGet
        /// <summary>
        /// Binds from "flow_id" on GET and POST.
        /// </summary>
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { set; get; }
        
        public string strSortId { get; set; }
        public string strFlowName;
        /// <summary>
        /// The user ids and names are posted together and must keep the same order.
        /// </summary>
        [BindProperty]
        public string strToUser { get; set; }

        [BindProperty]
        public string strToUserName { get; set; }
        public string strMessage;

        public void OnGet()
        {
            

        }
        #endregion

        #region OnPost

        public void OnPost()
        {
           
        }

        #endregion

        public type_set_query_adminModel(Microsoft.Extensions.Localization.IStringLocalizer<type_set_query_adminModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
    }
}
