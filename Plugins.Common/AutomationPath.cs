using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace Plugins.Common
{
    /// <summary>A path from a window down its automation tree, one rule a level.</summary>
    public class AutomationPath
    {
        private readonly IReadOnlyList<AutomationNodeRule> rules;
        private readonly ILogger logger;

        public AutomationPath(IReadOnlyList<AutomationNodeRule> rules, ILogger logger)
        {
            this.rules = rules;
            this.logger = logger;
        }

        /// <summary>The name of the node that the last rule reaches, or null where a step finds nothing.</summary>
        public string GetNodeName(IntPtr windowHandle)
        {
            try
            {
                AutomationElement node = AutomationElement.FromHandle(windowHandle);
                foreach (AutomationNodeRule rule in rules)
                {
                    node = node.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElement.ControlTypeProperty, rule.ControlType));
                    if (node == null)
                    {
                        logger.LogDebug("Window {WindowHandle} has no {ControlType} node on the path", windowHandle, rule.ControlType.ProgrammaticName);
                        return null;
                    }
                }
                return node.Current.Name;
            }
            catch (ElementNotAvailableException)
            {
                logger.LogDebug("Window {WindowHandle} has no automation element", windowHandle);
                return null;
            }
        }
    }
}
