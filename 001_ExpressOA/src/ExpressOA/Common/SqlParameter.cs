/*
 * Holds the name, value, direction and size of one SQL parameter. The short constructor leaves
 * Direction at Input and Size at 0; the long one chains to it and then sets both.
 */
namespace ExpressOA.Common
{
    /// <summary>
    /// 旧版流程页面的 SQL 参数（名称带 @），由 ExpressOA.Data.FlowData 执行；输出参数执行后取回其值
    /// </summary>
    public class SqlParameter
    {
        public SqlParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public SqlParameter(string name, object value, ParameterDirection direction, int size) : this(name, value)
        {
            Direction = direction;
            Size = size;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }

        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public int Size { get; set; }
    }
}
