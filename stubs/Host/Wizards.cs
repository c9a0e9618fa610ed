// Stands in for the host application's wizard pages (the add-timeline setup steps) and their view base.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Logging;

namespace Finkit.ManicTime.Client.Views
{
    /// <summary>What the pages of the add-timeline wizard share: the timeline being edited, or null for a new one.</summary>
    public class TimelineEditorWizardState
    {
        public Timeline Timeline { get; set; }

        public List<Timeline> NewTimelines { get; } = new List<Timeline>();

        public List<Timeline> ChangedTimelines { get; } = new List<Timeline>();
    }

    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public TState State { get; set; }

        public string DisplayName { get; set; }

        public string HtmlHelpTopic { get; set; }

        /// <summary>The image that the user picked for the timeline, or null.</summary>
        public string ImagePath { get; set; }

        public bool IsBusy { get; set; }

        /// <summary>Whether the wizard may finish on this page.</summary>
        public bool Finished { get; set; }

        public abstract bool IsLastPage { get; }

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState> GetNextPage();

        /// <summary>Called when the person cancels the wizard.</summary>
        protected virtual void OnCancel()
        {
        }

        /// <summary>Asks the wizard's window to close; there is no window here.</summary>
        protected void SendCancelMessage(MessageButtons buttons)
        {
        }

        /// <summary>Tells the view that every property may have changed.</summary>
        public void Refresh() => OnPropertyChanged(string.Empty);

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public enum MessageButtons
    {
        Cancel
    }

    /// <summary>Shows an error to the person; here it goes to the log.</summary>
    public static class ErrorPresenter
    {
        public static void Show(Exception exception) => Log.Error(exception);
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public class DelegateCommand
    {
        private readonly Action execute;

        public DelegateCommand(Action execute) => this.execute = execute;

        public bool IsEnabled { get; set; }

        public void Execute() => execute();
    }
}

namespace Finkit.ManicTime.Client.Main.Views
{
    /// <summary>The base of a plug-in's XAML view: the one WPF type of this stand-in.</summary>
    public class ViewControl : System.Windows.Controls.UserControl
    {
    }
}
