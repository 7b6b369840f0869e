/*
 * String-only holder for a check's region, timestamp and sequence number; all three stay null
 * until set, and no format is checked here.
 */
using System.Web;

namespace Brasator.PrintService.Models
{
    public class ServiceCheck
    {
        private string _checkRegion;
        private string _checkTimestamp;
        private string _checkSequenceNumber;
        public string CheckRegion { get => _checkRegion; set => _checkRegion = value; }
        public string CheckTimestamp { get => _checkTimestamp; set => _checkTimestamp = value; }
        public string CheckSequenceNumber { get => _checkSequenceNumber; set => _checkSequenceNumber = value; }
    }
}
