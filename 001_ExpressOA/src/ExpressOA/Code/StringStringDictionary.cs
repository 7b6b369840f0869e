namespace ExpressOA.Code
{
    /// <summary>
    /// 列名与值（字符串）的字典，按加入的次序保存（Db 新增、修改时使用）
    /// </summary>
    public class StringStringDictionary : Dictionary<string, string>
    {
    }
}
