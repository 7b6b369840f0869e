namespace ZalvaDex.Code
{
    /// <summary>
    /// Tools.GetDataTable 的查询参数（名称不带前缀，SQL 中写作 :名称）
    /// </summary>
    public class DataParameter
    {
        public string ParameterName { get; set; }
        public int Size { get; set; }
        public DbType DbType { get; set; } = DbType.String;
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public object Value { get; set; }
        public string SourceColumn { get; set; }
        public DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
    }
}
