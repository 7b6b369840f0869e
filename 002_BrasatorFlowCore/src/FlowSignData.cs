namespace Brasator.FlowCore
{
    /// <summary>
    /// 手写签章数据
    /// </summary>
    public class FlowSignData
    {
        /// <summary>
        /// 编号
        /// </summary>
        public int SignId { get; set; }

        /// <summary>
        /// 用户编号
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 签章类型
        /// </summary>
        public string SignType { get; set; }

        /// <summary>
        /// 签章密码
        /// </summary>
        public string SignPassword { get; set; }
    }
}
