/*
 * Entity for one team file row. EbDbContext maps TeamId to tbl_id and the other properties to
 * snake_case columns such as file_path and create_time.
 */
namespace ExpressOA.Data
{
    /// <summary>
    /// 团队文件（视图 attach）
    /// </summary>
    public class Attach
    {
        public int Id { get; set; }
        public long TeamId { get; set; }
        public string TblName { get; set; }
        public string FileId { get; set; }
        public string FilePath { get; set; }
        public string DirPath { get; set; }
        public string FileType { get; set; }
        public long FileSize { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreateTime { get; set; }
        public string SignIn { get; set; }
        public string EbDel { get; set; }
    }
}
