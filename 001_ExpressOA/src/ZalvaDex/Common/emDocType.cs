namespace ZalvaDex.Common
{
    /// <summary>
    /// 待阅信息类别
    /// </summary>
    public enum emDocType
    {
        insread = 1
    }
}
