namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建流程时的一个变量：Key 为表单字段（嵌套列表中的项为 "字段#层#序"），Value 为其值
    /// </summary>
    public class KV
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
