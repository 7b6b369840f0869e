/*
 * String-only description of one service endpoint: service name, region, service URL, endpoint and
 * protocol, each null until set.
 */
using System.Web;

namespace Brasator.PrintService.Models
{
    public class ServiceEndpoint
    {
        private string _serviceName;
        private string _region;
        private string _serviceURL;
        private string _endpoint;
        private string _protocol;
        public string ServiceName { get => _serviceName; set => _serviceName = value; }
        public string Region { get => _region; set => _region = value; }
        public string ServiceURL { get => _serviceURL; set => _serviceURL = value; }
        public string Endpoint { get => _endpoint; set => _endpoint = value; }
        /// <summary>
        /// Nothing here ties Protocol or Endpoint to ServiceURL; they are set independently.
        /// </summary>
        public string Protocol { get => _protocol; set => _protocol = value; }
    }
}
