namespace ZalvaDex.Common
{
    /// <summary>
    /// 文章功能
    /// </summary>
    public enum emCmsType
    {
        post = 1
    }
}
