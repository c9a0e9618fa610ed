// Stands in for the host application's translator, clock and settings provider.
using System;

namespace Finkit.ManicTime.Plugins
{
    /// <summary>Turns a key into the current language; this stand-in has no languages and returns the key.</summary>
    public interface ITranslator
    {
        string Translate(string key);
    }

    public class Translator : ITranslator
    {
        public string Translate(string key) => key;
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public static class Clock
    {
        public static DateTimeOffset Now() => DateTimeOffset.Now;
    }
}

namespace Finkit.ManicTime.Shared.Settings
{
    /// <summary>Keeps settings per user and per timeline.</summary>
    public interface ISettingsProvider
    {
        object GetUserSettings(string id);
    }
}
