/*
 * Empty type that CommonLocalizationService hands to the localizer factory to find resources.
 */
using ZalvaDex.Base;

namespace ZalvaDex;

[IgnoreDependency]
public class CommonResource
{
}
