namespace ZalvaDex.Base.Data;

/// <summary>
/// 数字编号到本地化键的对照表；未登记的编号不翻译
/// </summary>
public static class NumberLocalization
{
    private static readonly Dictionary<string, string> numberKeys = new();

    public static bool TryGet(string key, out string local)
    {
        return numberKeys.TryGetValue(key, out local);
    }
}
