// Stands in for the host application's translatable messages: an error whose message is a translation key, and
// the keys by name.
using System;

namespace Finkit.ManicTime.Shared
{
    /// <summary>An error shown to the user in the current language; the stand-in translator returns the key.</summary>
    public class TranslatableMessageException : Exception
    {
        public TranslatableMessageException(string key)
            : base(key)
        {
        }
    }

    public static class T
    {
        public const string XxxMissingDefaultCategory = nameof(XxxMissingDefaultCategory);
    }
}
