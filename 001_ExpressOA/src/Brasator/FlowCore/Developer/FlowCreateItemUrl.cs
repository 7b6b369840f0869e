namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建流程时一个字段的图片或文件：name 为字段（GOLs/GFLs 的 Key），url 为下载地址（相对地址以设置 Mis_Api 为基址）
    /// </summary>
    public class FlowCreateItemUrl
    {
        public string name { get; set; }

        public string url { get; set; }
    }
}
