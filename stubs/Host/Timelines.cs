// Stands in for the host application's timelines: the timeline and its type, the registries that keep what
// plug-ins register for a timeline type, the entity factory and the timelines client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
        private readonly Func<string> getTitle;

        public TimelineType(PluginContext pluginContext, string typeName, Func<string> getTitle)
        {
            TypeName = typeName;
            this.getTitle = getTitle;
        }

        public string TypeName { get; }

        public string Title => getTitle();

        /// <summary>Whether the host lets the user edit the timeline's activities by hand; nothing here reads it.</summary>
        public TimelineType WithHandsOnControl(bool handsOnControl) => this;
    }

    /// <summary>A timeline of a registered type; what a plug-in stores on it is kept in its properties.</summary>
    public class Timeline
    {
        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
        }

        public TimelineType TimelineType { get; }

        public string TypeName { get; set; }

        public string Id { get; set; }

        public string Title { get; set; }

        public Group Group { get; set; }

        public TimeSpan UpdateInterval { get; set; }

        public string ImageFile { get; set; }

        public string UniqueTimelineKey { get; set; }

        public DateTime UpdateDate { get; set; }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public T GetPropertyValueOrDefault<T>(string key) => Properties.TryGetValue(key, out object value) ? (T)value : default;

        public void SetProperty(string key, object value) => Properties[key] = value;
    }
}

namespace Finkit.ManicTime.Plugins
{
    /// <summary>Creates a timeline's groups and activities, as its type registered them.</summary>
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline);
    }
}

namespace Finkit.ManicTime.Client.Views
{
    public interface ITimelineFactory
    {
        Timeline CreateTimeline(string typeName, string title = null);
    }
}

namespace Finkit.ManicTime.Plugins.Queries
{
    /// <summary>The start of a day (a day number) on the timeline, as a local time.</summary>
    public class TimelinePosition
    {
        private readonly DateTime time;

        public TimelinePosition(int date, Shared.AppSettings.GlobalAppSettings settings) => time = settings.TimelineUtilities.ConvertFromLocalDate(date);

        public static implicit operator DateTime(TimelinePosition position) => position.time;
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    /// <summary>A host service that the calendar loaders take and never call.</summary>
    public class IPE
    {
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    /// <summary>Saves a changed timeline in the host and returns it as saved.</summary>
    public class TimelinesMessageClient
    {
        public Task<Timeline> UpdateTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            timeline.UpdateDate = DateTime.Now;
            return Task.FromResult(timeline);
        }
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    public interface ITimelineTypeRegistry
    {
        void RegisterTimelineType(TimelineType timelineType);

        void RegisterTimelineFactory(string typeName, Func<Timeline> createTimeline);

        void RegisterTimelineEntityFactory<T>(string typeName, Func<T> createEntity);
    }

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);

        void RegisterSourceFetcher(string typeName, IActivityFetcher fetcher);

        void RegisterTimelineDayViewActivityLoader(string typeName, IDayViewLoader dayViewLoader);

        void RegisterSetupStep(string typeName, Func<WizardModel<TimelineEditorWizardState>> createStep);
    }

    /// <summary>Keeps, in order, what plug-ins register for each timeline type, and hands it out by type name.</summary>
    public class TimelineRegistry : ITimelineTypeRegistry, ISourceTypeRegistry, ITimelineEntityFactory, ITimelineFactory
    {
        public List<(string What, string TypeName, object Value)> Registered { get; } = new List<(string, string, object)>();

        public void RegisterTimelineType(TimelineType timelineType) => Registered.Add(("timeline type", timelineType.TypeName, timelineType));

        public void RegisterTimelineFactory(string typeName, Func<Timeline> createTimeline) => Registered.Add(("timeline factory", typeName, createTimeline));

        public void RegisterTimelineEntityFactory<T>(string typeName, Func<T> createEntity) => Registered.Add(("entity factory", typeName, createEntity));

        public void RegisterSourceType(SourceType sourceType) => Registered.Add(("source type", sourceType.TypeName, sourceType));

        public void RegisterSourceFetcher(string typeName, IActivityFetcher fetcher) => Registered.Add(("activity fetcher", typeName, fetcher));

        public void RegisterTimelineDayViewActivityLoader(string typeName, IDayViewLoader dayViewLoader) => Registered.Add(("day view loader", typeName, dayViewLoader));

        public void RegisterSetupStep(string typeName, Func<WizardModel<TimelineEditorWizardState>> createStep) => Registered.Add(("setup step", typeName, createStep));

        /// <summary>The last thing of that kind registered for the type, or null.</summary>
        public T Get<T>(string typeName) where T : class =>
            Registered.Where(r => r.TypeName == typeName).Select(r => r.Value).OfType<T>().LastOrDefault();

        /// <summary>A new timeline of the type, through the factory that the type registered, with that title.</summary>
        public Timeline CreateTimeline(string typeName, string title = null)
        {
            Timeline timeline = (Get<Func<Timeline>>(typeName) ?? throw new ArgumentException($"No timeline type {typeName} is registered."))();
            timeline.Title = title;
            return timeline;
        }

        /// <summary>Through the factory that the timeline's type registered for T, else a plain T.</summary>
        public T Create<T>(Timeline timeline) =>
            Get<Func<T>>(timeline.TypeName) is Func<T> create ? create() : Activator.CreateInstance<T>();
    }
}
