// Stands in for the host application's settings and its subscription helper.
using System;
using Finkit.ManicTime.Shared.Logging;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        string GetDataFolder();

        T Get<T>(string key);
    }

    /// <summary>
    /// The application's settings, observed for changes. Nothing edits them in the stand-in: every key reads as
    /// unset, every snapshot is the current one, and no change is ever published.
    /// </summary>
    public class GlobalAppSettings : IObservable<IGlobalAppSettingsSnapshot>, IGlobalAppSettingsSnapshot
    {
        public IGlobalAppSettingsSnapshot GetPluginSettings(bool refresh) => this;

        public string GetDataFolder() => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public T Get<T>(string key) => default;

        /// <summary>The time zone of the user's home location: unset here, so the machine's own. The callers leave both options empty.</summary>
        public TimeZoneInfo GetHomeLocation(object unset, bool unsetFlag) => TimeZoneInfo.Local;

        public TimelineUtilities TimelineUtilities { get; } = new TimelineUtilities();

        public IDisposable Subscribe(IObserver<IGlobalAppSettingsSnapshot> observer) => new NoChanges();

        private sealed class NoChanges : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }

    /// <summary>Converts between the timeline's day numbers and the local times that they start at.</summary>
    public class TimelineUtilities
    {
        public DateTime ConvertFromLocalDate(int localDate) => DateOnly.FromDayNumber(localDate).ToDateTime(TimeOnly.MinValue, DateTimeKind.Local);

        public int GetDate(DateTime time) => DateOnly.FromDateTime(time).DayNumber;
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class ObservableExtensions
    {
        /// <summary>Subscribes a handler whose exceptions are logged rather than ending the subscription.</summary>
        public static IDisposable SafeSubscribe<T>(this IObservable<T> source, Action<T> onNext) =>
            source.Subscribe(new SafeObserver<T>(onNext));

        private sealed class SafeObserver<T>(Action<T> onNext) : IObserver<T>
        {
            public void OnNext(T value)
            {
                try
                {
                    onNext(value);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }

            public void OnError(Exception error) => Log.Error(error);

            public void OnCompleted()
            {
            }
        }
    }
}
