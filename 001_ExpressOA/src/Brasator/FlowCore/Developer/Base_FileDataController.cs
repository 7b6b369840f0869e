/*
 * Saves an uploaded file in a folder named by a new file id and records it in the flow file table
 * under a pending attachment id. It then returns a description of the file; GetById builds the
 * same description from the stored row.
 */
namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建接口的文件存储：文件存入流程附件目录（WorkflowStorage.GetSavedPath(文件编号)/名称），登记于附件编号 "api_文件编号" 下，
    /// 创建工作时归入工作的附件（FlowHelper.DoNewActionV2）
    /// </summary>
    public class Base_FileDataController
    {
        /// <summary>
        /// Marks files not yet attached to a work item; "api_" plus the file id forms the
        /// attachment id.
        /// </summary>
        public const string PendingPrefix = "api_";

        public async Task<Base_FileDataResult> Post(Base_FileData fileData)
        {
            // Only the last part of the client's file name is kept, so "a/b.pdf" becomes "b.pdf".
            string name = Path.GetFileName(fileData.FileContent.FileName);
            // A missing uploader defaults to "0", and an unknown extension gets
            // application/octet-stream.
            FlowFilesData data = new FlowFilesData
            {
                FileGuid = Guid.NewGuid().ToString("N"), AttachType = "workflow", Name = name, UserId = fileData.UserId ?? "0", AddTime = DateTime.Now,
                ContentLength = fileData.FileContent.Length, ContentType = new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider().TryGetContentType(name, out string type) ? type : "application/octet-stream"
            };
            data.AttachmentId = PendingPrefix + data.FileGuid;
            string path = Path.Combine(Directory.CreateDirectory(WorkflowStorage.GetSavedPath(data.FileGuid)).FullName, name);
            // CreateNew throws if the file already exists instead of overwriting it.
            using (FileStream stream = new FileStream(path, FileMode.CreateNew))
            {
                await fileData.FileContent.CopyToAsync(stream);
            }
            // The row is inserted only after the content has been fully written.
            FlowFilesDao.Insert(data);
            return ToResult(data.FileGuid, name, path);
        }

        /// <summary>
        /// 已存的文件（没有时为 null）
        /// </summary>
        public Task<Base_FileDataResult> GetById(string guid)
        {
            DataTable dtb = FlowFilesDao.SelectByFileGuid(guid);
            // An id with no row gives a null result, not an error.
            if (dtb.Rows.Count == 0)
                return Task.FromResult<Base_FileDataResult>(null);
            string name = Convert.ToString(dtb.Rows[0]["name"]);
            return Task.FromResult(ToResult(guid, name, Path.Combine(Path.GetFullPath(WorkflowStorage.GetSavedPath(guid)), name)));
        }

        private static Base_FileDataResult ToResult(string guid, string name, string path)
        {
            // Id and Uuid both carry the file id; Url is a local path.
            return new Base_FileDataResult { Id = guid, Uuid = guid, Name = name, Extension = Path.GetExtension(name), Url = path };
        }
    }

    /// <summary>
    /// 存入的文件：Id/Uuid 为文件编号，Url 为文件的完整路径
    /// </summary>
    public class Base_FileDataResult
    {
        public string Id { get; set; }

        public string Uuid { get; set; }

        public string Name { get; set; }

        public string Extension { get; set; }

        public string Url { get; set; }
    }
}
