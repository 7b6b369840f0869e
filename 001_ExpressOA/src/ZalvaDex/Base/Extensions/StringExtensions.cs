namespace ZalvaDex.Base.Extensions;

/// <summary>
/// 字符串判断扩展
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// 是否为 null
    /// </summary>
    public static bool IsNull(this string value)
    {
        return value == null;
    }

    /// <summary>
    /// 是否全为数字
    /// </summary>
    public static bool IsNumber(this string value)
    {
        return !string.IsNullOrEmpty(value) && value.All(char.IsAsciiDigit);
    }
}
