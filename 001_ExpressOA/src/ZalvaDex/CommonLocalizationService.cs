using ZalvaDex.Base.Data;
using ZalvaDex.Base.Extensions;
using Microsoft.Extensions.Localization;
using System.Diagnostics.CodeAnalysis;

namespace ZalvaDex;

[IgnoreDependency]
public class CommonLocalizationService
{
    private readonly IStringLocalizer localizer;

    public CommonLocalizationService(IStringLocalizerFactory factory)
    {
        localizer = factory.Create(typeof(CommonResource));
    }

    [return: NotNullIfNotNull(nameof(key))]
    public string? Get(string? key)
    {
        // Null input returns null, matching the NotNullIfNotNull contract on the return value.
        if (key.IsNull()) return key;
        if (key.IsNumber())
        {
            // Numeric keys are only looked up through the mapping table; a number with no entry is
            // returned unchanged rather than localized.
            if (NumberLocalization.TryGet(key, out var local))
            {
                return localizer.GetString(local);
            }
            else
            {
                return key;
            }
        }
        else
        {
            return localizer.GetString(key);
        }
    }

    /// <summary>
    /// 按分组取文本：先找“分组.键”，没有时按键取
    /// </summary>
    [return: NotNullIfNotNull(nameof(key))]
    public string? Localize(string group, string? key)
    {
        if (key.IsNull()) return key;
        LocalizedString text = localizer.GetString(group + "." + key);
        return text.ResourceNotFound ? Get(key) : text.Value;
    }
}
