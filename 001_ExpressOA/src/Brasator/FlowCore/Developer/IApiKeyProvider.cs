namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// v1 接口的 apiKey 对应的用户
    /// </summary>
    public interface IApiKeyProvider
    {
        /// <summary>
        /// apiKey 对应的在职用户编号（org_user.id）；没有、已停用或 v1 接口关闭时为 0
        /// </summary>
        long GetUserIdForKey(string apiKey);
    }
}
