/*
 * Stores in strStorageError the post's attachment files that MissingInStorage reports as absent;
 * this method uploads nothing.
 */
namespace ExpressOA.Pages.office.mgmt.cms.party
{
    public partial class newModel
    {
        /// <summary>
        /// 文章的附件已在保存时写入对象存储；缺少的文件记入 strStorageError
        /// </summary>
        private void UploadCloudStorage(long lngPostId)
        {
            strStorageError = Models.CmsPosts.MissingInStorage(lngPostId);
        }
    }
}
