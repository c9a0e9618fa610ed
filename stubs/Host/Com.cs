// Stands in for the host application's COM helpers, over a running-object table that a program fills.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;
using System.Runtime.InteropServices;
using CyveTor.Client.Tracker.Win;

namespace CyveTor.Client.Tracker.Win
{
    /// <summary>The applications that are running, by programmatic id.</summary>
    public static class RunningObjectTable
    {
        private static readonly Dictionary<string, object> objects = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public static void Register(string progId, object application) => objects[progId] = application;

        public static void Revoke(string progId) => objects.Remove(progId);

        internal static bool TryGet(string progId, out object application) => objects.TryGetValue(progId, out application);
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class Tools
    {
        private const int MkEUnavailable = unchecked((int)0x800401E3);

        /// <summary>The running application of that programmatic id; throws as COM does when none runs.</summary>
        public static object GetActiveObject(string progId) =>
            RunningObjectTable.TryGet(progId, out object application)
                ? application
                : throw new COMException($"Operation unavailable ({progId} is not running)", MkEUnavailable);

        /// <summary>Releases a COM object; an object that is not one holds nothing to release.</summary>
        public static void FinalReleaseComObject(object application)
        {
            if (Marshal.IsComObject(application))
                Marshal.FinalReleaseComObject(application);
        }
    }
}

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class ReflectionDynamicWrapperExtension
    {
        /// <summary>Reads the members of a late-bound object through reflection.</summary>
        public static dynamic ReflectionDynamicWrapper(object target) => new Wrapper(target);

        private class Wrapper : DynamicObject
        {
            private readonly object target;

            public Wrapper(object target) => this.target = target;

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                result = target.GetType().InvokeMember(binder.Name, BindingFlags.GetProperty, null, target, null);
                return true;
            }
        }
    }
}
