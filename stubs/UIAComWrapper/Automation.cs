// Stands in for the UI Automation wrapper library (not served): only the members that Plugins.Common's
// AutomationPath calls, over an in-memory automation tree for each window handle that a program loads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UIAComWrapper
{
    public class ControlType
    {
        public static readonly ControlType Window = new ControlType(nameof(Window));
        public static readonly ControlType Pane = new ControlType(nameof(Pane));
        public static readonly ControlType Custom = new ControlType(nameof(Custom));
        public static readonly ControlType Group = new ControlType(nameof(Group));
        public static readonly ControlType ToolBar = new ControlType(nameof(ToolBar));
        public static readonly ControlType Edit = new ControlType(nameof(Edit));

        private ControlType(string programmaticName) => ProgrammaticName = programmaticName;

        public string ProgrammaticName { get; }
    }

    public enum TreeScope
    {
        Children
    }

    public class AutomationProperty
    {
        internal AutomationProperty(Func<AutomationElement, object> read) => Read = read;

        internal Func<AutomationElement, object> Read { get; }
    }

    public class PropertyCondition
    {
        private readonly AutomationProperty property;
        private readonly object value;

        public PropertyCondition(AutomationProperty property, object value)
        {
            this.property = property;
            this.value = value;
        }

        internal bool Matches(AutomationElement element) => Equals(property.Read(element), value);
    }

    public struct AutomationElementInformation
    {
        public ControlType ControlType { get; internal set; }

        public string Name { get; internal set; }
    }

    public class ElementNotAvailableException : Exception
    {
    }

    public class AutomationElement
    {
        public static readonly AutomationProperty ControlTypeProperty = new AutomationProperty(e => e.Current.ControlType);

        internal readonly List<AutomationElement> Children = new List<AutomationElement>();

        internal AutomationElement(ControlType controlType, string name) =>
            Current = new AutomationElementInformation { ControlType = controlType, Name = name };

        public AutomationElementInformation Current { get; }

        /// <summary>The window's element; throws as the library does for a window that is not there.</summary>
        public static AutomationElement FromHandle(IntPtr windowHandle) =>
            AutomationTree.TryGet(windowHandle, out AutomationElement window) ? window : throw new ElementNotAvailableException();

        /// <summary>The first child that meets the condition (the one scope the callers use), or null.</summary>
        public AutomationElement FindFirst(TreeScope scope, PropertyCondition condition) => Children.FirstOrDefault(condition.Matches);
    }

    /// <summary>The automation trees of the windows that are open, by window handle.</summary>
    public static class AutomationTree
    {
        private static readonly ConcurrentDictionary<IntPtr, AutomationElement> windows = new ConcurrentDictionary<IntPtr, AutomationElement>();

        /// <summary>
        /// Opens a window whose tree is read from a file: one node a line, its depth given by two leading
        /// spaces a level, its control type, then its name.
        /// </summary>
        public static void Load(IntPtr windowHandle, string file)
        {
            List<AutomationElement> parents = new List<AutomationElement> { new AutomationElement(ControlType.Window, "") };
            foreach (string line in File.ReadAllLines(file).Where(l => l.Trim().Length > 0))
            {
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] fields = line.Trim().Split(' ', 2);
                ControlType controlType = (ControlType)typeof(ControlType).GetField(fields[0]).GetValue(null);
                AutomationElement node = new AutomationElement(controlType, fields.Length > 1 ? fields[1] : "");
                parents[depth].Children.Add(node);
                parents.RemoveRange(depth + 1, parents.Count - depth - 1);
                parents.Add(node);
            }
            windows[windowHandle] = parents[0];
        }

        internal static bool TryGet(IntPtr windowHandle, out AutomationElement window) => windows.TryGetValue(windowHandle, out window);
    }
}
