namespace ExpressOA.Base
{
    /// <summary>
    /// 数据设置（IOptions&lt;MySqlData&gt;）：上传文件大小上限，单位 MB
    /// </summary>
    public class MySqlData
    {
        public long intMaxFileSize { get; set; } = 20;
    }
}
