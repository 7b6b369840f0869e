/*
 * Lets form data be read and written by key over a plain list. Lookups scan the list in order and
 * use the first item whose Key matches exactly.
 */
namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建流程的局部变量（表单数据）：按 Key 取值或设值（设值时没有该项则添加）
    /// </summary>
    public class GlobalVariables : List<KV>
    {
        public string this[string key]
        {
            get
            {
                // A missing key reads as null.
                return this.FirstOrDefault(item => item.Key == key)?.Value;
            }
            set
            {
                KV item = this.FirstOrDefault(item => item.Key == key);
                // Setting an existing key changes only its first match, so duplicates added
                // through Add keep their values.
                if (item == null)
                    Add(new KV { Key = key, Value = value });
                else
                    item.Value = value;
            }
        }
    }
}
