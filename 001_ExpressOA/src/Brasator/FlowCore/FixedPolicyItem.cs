/*
 * Plain settings holder: an enable flag defaulting to true, plus permit, window-seconds and queue
 * limits that default to zero; no validation or use happens here.
 */
namespace Brasator.FlowCore
{
    public class FixedPolicyItem
    {
        private bool _enable = true;
        private int _permitLimit;
        private int _windowSeconds;
        private int _queueLimit;
        public bool Enable { get => _enable; set => _enable = value; }

        public int PermitLimit { get => _permitLimit; set => _permitLimit = value; }

        public int WindowSeconds { get => _windowSeconds; set => _windowSeconds = value; }

        public int QueueLimit { get => _queueLimit; set => _queueLimit = value; }
    }
}
