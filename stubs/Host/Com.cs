// Stands in for the host application's COM helpers, over a running-object table that a program fills, and its
// colour helpers (a colour is an int, 0xRRGGBB).
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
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

        public static int ColorToRgb(byte red, byte green, byte blue) => red << 16 | green << 8 | blue;

        /// <summary>A colour picked from the text's hash: the same text always gets the same colour.</summary>
        public static int GetColorFromString(string text)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(text));
            return ColorToRgb(hash[0], hash[1], hash[2]);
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
