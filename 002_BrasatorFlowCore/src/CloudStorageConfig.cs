namespace Brasator.FlowCore
{
    /// <summary>
    /// 对象存储配置
    /// </summary>
    public class CloudStorageConfig
    {
    }
}
