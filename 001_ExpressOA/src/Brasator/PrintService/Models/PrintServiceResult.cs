/*
 * Data holder for the outcome of a print request: return code, returned file name, error message,
 * download method and URL, and elapsed time. Each is a string that stays null until set.
 */
using System.Web;

namespace Brasator.PrintService.Models
{
    public class PrintServiceResult
    {
        private string _returnCode;
        private string _returnFileName;
        private string _errorMessage;
        private string _downloadMethod;
        private string _downloadURL;
        private string _totalMilliseconds;
        public string ReturnCode { get => _returnCode; set => _returnCode = value; }
        public string ReturnFileName { get => _returnFileName; set => _returnFileName = value; }
        public string ErrorMessage { get => _errorMessage; set => _errorMessage = value; }
        public string DownloadMethod { get => _downloadMethod; set => _downloadMethod = value; }
        public string DownloadURL { get => _downloadURL; set => _downloadURL = value; }
        /// <summary>
        /// Elapsed time is kept as a string, so numeric use must parse it first.
        /// </summary>
        public string TotalMilliseconds { get => _totalMilliseconds; set => _totalMilliseconds = value; }
    }
}
