/*
 * Holds an organisation's name and contact details as seven settable string properties with no
 * validation or behaviour; none is initialised, so any may be null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brasator.FlowCore.Data
{
    public class SysOrgData
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string PostCode { get; set; }
        public string TelNo { get; set; }
        public string SiteUrl { get; set; }
        public string Email { get; set; }
        public string MoreInfo { get; set; }
    }
}
