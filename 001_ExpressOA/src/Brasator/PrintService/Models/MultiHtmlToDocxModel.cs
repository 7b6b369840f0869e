/*
 * Holds an output file name together with a list of HtmlToDocxModel entries, exposed as
 * auto-properties.
 */
namespace Brasator.PrintService.Models
{
    public class MultiHtmlToDocxModel
    {
        private string fileName;
        private List<HtmlToDocxModel> multiHtmlToDocxList;
        public string FileName { get; set; }
        public List<HtmlToDocxModel> MultiHtmlToDocxList { get; set; }
    }
}
