/*
 * Holds one system log entry as six settable properties with no behaviour; LOG_RESULT stays false
 * until set.
 */
namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 系统日志：数据、消息、方法名、关联编号、附加消息、结果
    /// </summary>
    public class SYS_Logs
    {
        public string LOG_DATA { get; set; }

        public string LOG_MESSAGE { get; set; }

        public string LOG_METHOD_NAME { get; set; }

        public string ORIGINALREFID { get; set; }

        public string ADDITIONAL_MESSAGE { get; set; }

        public bool LOG_RESULT { get; set; }
    }
}
