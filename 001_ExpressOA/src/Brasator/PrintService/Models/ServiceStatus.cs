/*
 * Holds a print service status report: return code, health status and error text as strings, the
 * endpoints and preload URLs as lists, and counts of print items in total, pending and printing.
 * The three counts default to zero, and nothing here checks that pending plus printing stays
 * within the total.
 */
using System.Collections.Generic;
using System.Web;

namespace Brasator.PrintService.Models
{
    public class ServiceStatus
    {
        private string _returnCode;
        private string _healthStatus;
        private List<ServiceEndpoint> _serviceEndpoints;
        private List<string> _preloadURLs;
        private string _errorMessage;
        private int _totalCount;
        private int _pendingCount;
        private int _printingCount;
        public string ReturnCode { get => _returnCode; set => _returnCode = value; }
        public string HealthStatus { get => _healthStatus; set => _healthStatus = value; }
        /// <summary>
        /// Both lists start null rather than empty, so readers must check before iterating.
        /// </summary>
        public List<ServiceEndpoint> ServiceEndpoints { get => _serviceEndpoints; set => _serviceEndpoints = value; }
        public List<string> PreloadURLs { get => _preloadURLs; set => _preloadURLs = value; }
        public string ErrorMessage { get => _errorMessage; set => _errorMessage = value; }
        /// <summary>
        /// 打印项目总数
        /// </summary>
        public int TotalCount { get => _totalCount; set => _totalCount = value; }
        /// <summary>
        /// 等待中的打印项目数
        /// </summary>
        public int PendingCount { get => _pendingCount; set => _pendingCount = value; }
        /// <summary>
        /// 打印中的打印项目数
        /// </summary>
        public int PrintingCount { get => _printingCount; set => _printingCount = value; }
    }
}
