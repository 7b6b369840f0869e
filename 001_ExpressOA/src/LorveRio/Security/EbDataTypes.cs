namespace LorveRio.Security
{
    /// <summary>
    /// 参数的数据类型
    /// </summary>
    public enum EbDataTypes
    {
        Text,
        Int32
    }
}
