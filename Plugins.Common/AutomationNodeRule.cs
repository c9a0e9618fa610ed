using UIAComWrapper;

namespace Plugins.Common
{
    /// <summary>A step down a window's automation tree: the child of this control type.</summary>
    public class AutomationNodeRule
    {
        public AutomationNodeRule(ControlType controlType) => ControlType = controlType;

        public ControlType ControlType { get; }
    }
}
