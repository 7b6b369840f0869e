namespace ExpressBase.Common.Extensions
{
    /// <summary>
    /// 打印服务请求中 "data" 部分的编码：模型先存为 JSON 的 UTF-8 字节，再写成 Base64 文本（只含 ASCII 字符）
    /// </summary>
    public static class SerializeExtensions
    {
        /// <summary>
        /// 对象存为 JSON（属性名照原样）的 UTF-8 字节
        /// </summary>
        public static byte[] SaveAsBytes(this object obj)
        {
            return System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(obj, obj?.GetType() ?? typeof(object));
        }

        /// <summary>
        /// 字节写成 Base64 文本
        /// </summary>
        public static string Serialize(this byte[] bytes)
        {
            return Convert.ToBase64String(bytes ?? Array.Empty<byte>());
        }
    }
}
