/*
 * Names a submitted file and holds its content stream, which JSON serialization skips.
 */
namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 随请求提交的文件（名称与内容流；内容流不经 JSON 传递）
    /// </summary>
    public class FileData
    {
        public string FileName { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public Stream FileStream { get; set; }
    }
}
