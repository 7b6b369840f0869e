namespace ExpressFlow.Shared.Objects
{
    /// <summary>
    /// 服务调用的结果
    /// </summary>
    public class Response<T>
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Status { get; set; }

        /// <summary>
        /// 失败的原因
        /// </summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// 结果
        /// </summary>
        public T Result { get; set; }
    }
}
