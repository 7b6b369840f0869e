/*
 * Plain settings holder with an enable flag defaulting to true and host and path strings that stay
 * null until set.
 */
namespace Brasator.FlowCore
{
    public class HealthChecksItem
    {
        private bool _enable = true;
        private string _requireHost;
        private string _checkPath;
        public bool Enable { get => _enable; set => _enable = value; }
        public string RequireHost { get => _requireHost; set => _requireHost = value; }
        public string CheckPath { get => _checkPath; set => _checkPath = value; }
    }
}
