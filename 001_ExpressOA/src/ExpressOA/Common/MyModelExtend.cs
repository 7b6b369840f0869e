/*
 * Adds one column per public property, named after it, with Nullable<T> unwrapped to T because
 * DataColumn rejects nullable types; for example, int? becomes int.
 */
namespace ExpressOA.Common
{
    /// <summary>
    /// 数据类扩展
    /// </summary>
    public static class MyModelExtend
    {
        /// <summary>
        /// 按数据类的公共属性建立空表结构
        /// </summary>
        public static DataTable GetStructure<T>()
        {
            DataTable dtb = new(typeof(T).Name);
            foreach (System.Reflection.PropertyInfo property in typeof(T).GetProperties())
                dtb.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
            return dtb;
        }
    }
}
