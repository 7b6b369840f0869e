/*
 * Empty class with no members, carrying only the IgnoreDependency attribute.
 */
using ZalvaDex.Base;

namespace ZalvaDex;
[IgnoreDependency]
public class WebApiResource
{
}
