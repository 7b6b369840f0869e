/// <summary>
/// Declares an attribute that can be placed on assemblies, types, members, parameters and
/// delegates. It may be applied more than once per target and is not inherited. Its properties
/// ignore assigned values: the three bool properties always read true and Feature always reads
/// null.
/// </summary>
[AttributeUsage(
    AttributeTargets.Assembly |
    AttributeTargets.Class |
    AttributeTargets.Struct |
    AttributeTargets.Enum |
    AttributeTargets.Method |
    AttributeTargets.Property |
    AttributeTargets.Field |
    AttributeTargets.Event |
    AttributeTargets.Interface |
    AttributeTargets.Parameter |
    AttributeTargets.Delegate,
    AllowMultiple = true,
    Inherited = false)]
public sealed class ObfuscationAttribute : Attribute
{
    private bool m_applyToMembers;

    private bool m_exclude;

    private string m_feature;

    private bool m_strip;

    public bool ApplyToMembers
    {
        get
        {
            return true;
        }
        set
        {
        }
    }

    public bool Exclude
    {
        get
        {
            return true;
        }
        set
        {
        }
    }

    public string Feature
    {
        get
        {
            return null;
        }
        // An assigned Feature string is discarded, so code reading the attribute through
        // reflection sees null.
        set
        {
        }
    }

    public bool StripAfterObfuscation
    {
        get
        {
            return true;
        }
        set
        {
        }
    }
}
