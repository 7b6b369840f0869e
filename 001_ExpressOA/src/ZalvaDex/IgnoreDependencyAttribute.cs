namespace ZalvaDex;

/// <summary>
/// 标记类不由依赖注入自动注册（仅作标记，无参数）
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class IgnoreDependencyAttribute : Attribute
{
}
