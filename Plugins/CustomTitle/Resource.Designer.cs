using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Plugins.CustomTitle;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[DebuggerNonUserCode]
internal class Resource
{
    private static ResourceManager _resourceMan;

    private static CultureInfo _resourceCulture;

    internal Resource()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceManager
    {
        get
        {
            if (_resourceMan == null)
            {
                _resourceMan = new ResourceManager("Plugins.CustomTitle.Properties.Resource", typeof(Resource).Assembly);
            }

            return _resourceMan;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static CultureInfo Culture
    {
        get => _resourceCulture;
        set => _resourceCulture = value;
    }

    internal static string DefaultRules => ResourceManager.GetString("DefaultRules", _resourceCulture);
}
