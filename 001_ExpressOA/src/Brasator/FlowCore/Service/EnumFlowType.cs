/*
 * Alias categories of flow types, named by PublicFunc._DisplayAliasName.
 */
namespace Brasator.FlowCore.Service
{
    /// <summary>
    /// 流程类型的别名类别
    /// </summary>
    public enum EnumFlowType
    {
        Denoter,
        Reference,
        Nuclear,
        NewRow
    }
}
