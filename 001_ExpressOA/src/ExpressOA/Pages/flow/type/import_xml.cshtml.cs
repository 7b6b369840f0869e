using ExpressOA.Base;
using ExpressOA.Code;
using ExpressOA.Dao;
using ExpressOA.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using ExpressOA.Ext;
using Microsoft.AspNetCore.Http;
using static System.Net.Mime.MediaTypeNames;

namespace ExpressOA.Pages.flow.type
{
    /// <summary>
    /// Signed-in users only; any rights check for importing sits outside this attribute.
    /// </summary>
    [Authorize]
    public class type_import_xmlModel : PageModel
    {
        private readonly IStringLocalizer<type_import_xmlModel> _stringLocalizer;

        #region OnGet

        /// <summary>
        /// Bound from "flow_id" on GET and POST, so the posting form must keep sending it.
        /// </summary>
        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { set; get; }
        /// <summary>
        /// Not bound, so it must be set on each request before the page uses it.
        /// </summary>
        public string strSortId { get; set; }
        public string strFlowName;
        /// <summary>
        /// The posted form needs multipart/form-data encoding, or this stays null.
        /// </summary>
        [BindProperty]
        public IFormFile fileXml { get; set; }

        /// <summary>
        /// A checkbox that is left unticked posts nothing, and the value then binds as false.
        /// </summary>
        [BindProperty]
        public bool isUserOn { get; set; }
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

        /// <summary>
        /// Resource keys are looked up under this page type.
        /// </summary>
        public type_import_xmlModel(Microsoft.Extensions.Localization.IStringLocalizer<type_import_xmlModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
    }
}
