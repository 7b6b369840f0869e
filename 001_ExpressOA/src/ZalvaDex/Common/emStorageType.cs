namespace ZalvaDex.Common
{
    /// <summary>
    /// 文件存储方式
    /// </summary>
    public enum emStorageType
    {
        Aliyun = 1,
        Local = 2
    }
}
