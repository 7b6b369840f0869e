/*
 * Stores signature images through FileUploaderHandler under a random name and reads a submitted
 * signature's image by its sign id.
 */
using Brasator.FlowCore;
using ExpressFlow.Shared.Objects;

namespace ExpressFlow.Data
{
    /// <summary>
    /// 表单附件：签章图片写入文件存储
    /// </summary>
    public partial class WFManager
    {
        /// <summary>
        /// 表单文件的存储
        /// </summary>
        public FileUploaderHandler FileUploaderHandler { get; } = new FileUploaderHandler();

        /// <summary>
        /// 把图片（PNG）写入文件存储，存为“{app}/{id}/{随机名}.png”；返回不带 .png 的文件名
        /// </summary>
        public string WriteFileToAttachment(string app, string id, string addition, byte[] data)
        {
            // A random GUID makes name clashes unlikely; SaveAttachment still adds a suffix if the
            // key exists.
            string strStem = $"{app}/{id}/{Guid.NewGuid():N}";
            using MemoryStream stream = new MemoryStream(data ?? Array.Empty<byte>());
            string strKey = this.FileUploaderHandler.SaveAttachment(stream, strStem + ".png", 0, CancellationToken.None);
            // SaveAttachment puts any suffix before the extension, so the key ends in ".png" and
            // "flow/7/abc.png" becomes "flow/7/abc".
            return strKey[..^".png".Length];
        }

        /// <summary>
        /// 签章的图片（已提交的签章）；没有时为 null
        /// </summary>
        public byte[] GetESignFile(string signId)
        {
            // A non-numeric id gives an empty table and so a null result.
            DataTable dtb = int.TryParse(signId, out int intSignId) ? FlowSignDao.SelectBySignId(intSignId) : new DataTable();
            return dtb.Rows.Count == 0 ? null : ESignDTO.ImageOf(dtb.Rows[0]["sign_data"]);
        }
    }
}
