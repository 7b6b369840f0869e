using System.Collections.Generic;
using System.Web;

namespace Brasator.PrintService.Models
{
    /// <summary>
    /// Health response of the print service. The two lists start null, not empty, so readers must
    /// null-check them before iterating.
    /// </summary>
    public class ServiceStatus
    {
        private string _returnCode;
        private string _healthStatus;
        private List<ServiceEndpoint> _serviceEndpoints;
        private List<string> _preloadURLs;
        private string _errorMessage;
        public string ReturnCode { get => _returnCode; set => _returnCode = value; }
        public string HealthStatus { get => _healthStatus; set => _healthStatus = value; }
        public List<ServiceEndpoint> ServiceEndpoints { get => _serviceEndpoints; set => _serviceEndpoints = value; }
        public List<string> PreloadURLs { get => _preloadURLs; set => _preloadURLs = value; }
        public string ErrorMessage { get => _errorMessage; set => _errorMessage = value; }
    }
}
