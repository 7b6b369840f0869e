namespace ExpressBase.Common.Data
{
    /// <summary>
    /// 管理页 SQL 参数的类型
    /// </summary>
    public enum EbDbTypes
    {
        Int32,
        String,
        Date,
        Boolean
    }
}
