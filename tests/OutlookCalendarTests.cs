using System;
using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Xunit;

public class OutlookCalendarTests
{
    /// <summary>
    /// Every part of the plug-in is registered under the loader plugin's class name, so every
    /// lookup uses it as the key.
    /// </summary>
    private const string TypeName = nameof(OutlookCalendarLoaderPlugin);

    [Fact]
    public void PluginRegistersTheTimelineTypeWithItsSourceLoaderFetcherAndSetupStep()
    {
        TimelineRegistry timelines = PluginHost.Start().GetInstance<TimelineRegistry>();

        Assert.NotNull(timelines.Get<TimelineType>(TypeName));
        Assert.NotNull(timelines.Get<Func<Timeline>>(TypeName));
        Assert.NotNull(timelines.Get<SourceType>(TypeName));
        Assert.IsType<OutlookCalendarActivityFetcher>(timelines.Get<IActivityFetcher>(TypeName));
        Assert.IsType<OutlookCalendarDayViewLoader>(timelines.Get<IDayViewLoader>(TypeName));
        // The setup step is registered as a factory, and calling it must build the add-source
        // wizard.
        Assert.IsType<AddOutlookCalendarSourceTimelineViewModel>(timelines.Get<Func<WizardModel<TimelineEditorWizardState>>>(TypeName)());
    }

    [Fact]
    public void GetGroupPicksTheGroupOfTheFirstCategoryElseTheCalendarsGroup()
    {
        Group travel = new Group { DisplayName = "Travel" }, billing = new Group { DisplayName = "Billing" }, calendar = new Group { DisplayName = "Team" };
        OutlookGroups groups = new OutlookGroups { travel, billing };
        groups.SetDefaultGroup(calendar);

        Assert.Same(travel, groups.GetGroup("Travel, Billing"));
        Assert.Same(billing, groups.GetGroup("Billing"));
        // Only the first category is matched: Holiday has no group, so the later Travel is ignored
        // and the calendar's group wins.
        Assert.Same(calendar, groups.GetGroup("Holiday, Travel"));
        Assert.Same(calendar, groups.GetGroup(""));
        Assert.Same(calendar, groups.GetGroup(null));
    }

    [Fact]
    public void GetGroupWithoutDefaultGroupIsAnError()
    {
        OutlookGroups groups = new OutlookGroups { new Group { DisplayName = "Travel" } };

        // Even a matching category throws when no default group was set.
        Assert.Equal(T.XxxMissingDefaultCategory, Assert.Throws<TranslatableMessageException>(() => groups.GetGroup("Travel")).Message);
    }
}
