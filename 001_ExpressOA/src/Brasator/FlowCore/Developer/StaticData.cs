/*
 * Exposes the FlowApi configuration section through a string indexer on one shared Settings
 * instance.
 */
namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建接口的设置（appsettings 节 FlowApi：Mis_Api 下载图片与文件的基址，TaskWF_Create_Format 允许的附件扩展名，
    /// RootCurrentPath 文件地址的前缀，TaskWF_System 代为发起的系统名，...）；没有的设置为空串
    /// </summary>
    public static class StaticData
    {
        public static Settings SystemConfig { get; } = new Settings();

        public class Settings
        {
            public string this[string key]
            {
                get
                {
                    // Each read prefixes the key with "FlowApi:"; a missing key or missing
                    // configuration gives "", never null.
                    return global::FlowCore.DbConfig.Configuration?["FlowApi:" + key] ?? "";
                }
            }
        }
    }
}
