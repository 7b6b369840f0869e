/*
 * Holds one attachment item deserialized from the edit page's JSON.
 */
namespace ZalvaDex.Models
{
    /// <summary>
    /// 编辑页提交的附件项（JSON）：临时文件与其附件编号
    /// </summary>
    public class typepost
    {
        public string TempFile { get; set; }
        public string AttachId { get; set; }
    }
}
