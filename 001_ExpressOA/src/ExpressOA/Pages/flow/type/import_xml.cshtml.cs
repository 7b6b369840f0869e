/*
 * Imports an uploaded XML file into an existing flow. Both GET and POST first run ShowFlow, which
 * fills the flow name and sort for the page or sets the not-found message. POST then checks for a
 * non-empty upload and passes its stream, together with the posted isUserOn flag, to
 * FlowTypeService.ImportXml. The true or false result of that call becomes the success or the
 * invalid message.
 */
using ExpressOA.Base;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Http;
using static System.Net.Mime.MediaTypeNames;

namespace ExpressOA.Pages.flow.type
{
    [Authorize]
    public class type_import_xmlModel : PageModel
    {
        private readonly IStringLocalizer<type_import_xmlModel> _stringLocalizer;

        #region OnGet

        [BindProperty(Name = "flow_id", SupportsGet = true)]
        public int intFlowId { set; get; }
        /// <summary>
        /// Sort of the target flow, filled by ShowFlow so the page can show it or link back to it.
        /// </summary>
        public string strSortId { get; set; }
        public string strFlowName;
        [BindProperty]
        public IFormFile fileXml { get; set; }

        [BindProperty]
        public bool isUserOn { get; set; }
        public string strMessage;


       

        
        public void OnGet()
        {
            ShowFlow();
        }

        /// <summary>
        /// 导入到的流程的名称与分类；没有该流程时给出提示并返回 false
        /// </summary>
        private bool ShowFlow()
        {
            System.Data.DataRow drow = FlowTypeFactory.GetFlowTypeRow(intFlowId);
            if (drow == null)
            {
                strMessage = _stringLocalizer["be.be_type_not_exist"];
                return false;
            }
            strFlowName = drow["flow_name"].ToString();
            strSortId = drow["sort_id"].ToString();
            return true;
        }
        #endregion

        #region OnPost

        public void OnPost()
        {
            // A missing flow stops the post before the file is checked, and the not-found message
            // stays in place.
            if (!ShowFlow())
            {
                return;
            }
            // This catches both a post with no file and a zero-byte file.
            if (fileXml == null || fileXml.Length == 0)
            {
                strMessage = _stringLocalizer["flow.import.nofile"];
                return;
            }
            // The stream is disposed when the try block ends. Only XmlException is turned into the
            // invalid message; other exceptions go up to the caller.
            try
            {
                using Stream stream = fileXml.OpenReadStream();
                strMessage = FlowTypeService.ImportXml(intFlowId, stream, isUserOn) ? _stringLocalizer["flow.import.success"] : _stringLocalizer["flow.import.invalid"];
            }
            catch (System.Xml.XmlException)
            {
                strMessage = _stringLocalizer["flow.import.invalid"];
            }
        }

        #endregion

        public type_import_xmlModel(Microsoft.Extensions.Localization.IStringLocalizer<type_import_xmlModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }
    }
}
