/*
 * Carries one uploaded file and the uploader's id for the file-storage call.
 */
namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 要存入的文件与上传人（org_user.id；"0" 为接口）
    /// </summary>
    public class Base_FileData
    {
        public IFormFile FileContent { get; set; }

        public string UserId { get; set; }
    }
}
