// Stands in for the host application's source types (what the add-timeline list offers) and its help topics.
using System;

namespace Finkit.ManicTime.Plugins
{
    public class SourceType
    {
        private readonly Func<string> getTitle;

        /// <param name="order">The source type's position among the available sources.</param>
        public SourceType(string typeName, Func<string> getTitle, int order)
        {
            TypeName = typeName;
            this.getTitle = getTitle;
            Order = order;
        }

        /// <summary>Whether another source's name wins over this one's when both offer one.</summary>
        public enum FetchSourceNamePriorityLevel
        {
            Lower
        }

        /// <param name="namePriority">Whose source name wins; the stand-in names no source, so it is not kept.</param>
        public SourceType(string typeName, Func<string> getTitle, FetchSourceNamePriorityLevel namePriority)
            : this(typeName, getTitle, 0)
        {
        }

        public string TypeName { get; }

        public string Title => getTitle();

        public int Order { get; }

        /// <summary>The image shown beside the source's title, as the plug-in gives it.</summary>
        public object Logo { get; set; }

        public string HelpTopic { get; private set; }

        public string HelpTitle { get; private set; }

        public Func<string> GetHelpLink { get; private set; }

        public void AddHelpTip(string topic, string title, Func<string> getLink)
        {
            HelpTopic = topic;
            HelpTitle = title;
            GetHelpLink = getLink;
        }

        // What the host's add-timeline list shows beside the source: nothing here shows it, so none is kept.
        public SourceType WithAddViaApiInfo(string helpTopic) => this;

        public SourceType WithHelpSectionName(string sectionName) => this;

        public SourceType WithInfoMessageFunc(Func<string> getInfoMessage) => this;
    }
}

namespace Finkit.ManicTime.Common
{
    /// <summary>The host's help topics, by name.</summary>
    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = nameof(HelpAddExchangeTimeline);

        public const string HelpAddOutlookTimeline = nameof(HelpAddOutlookTimeline);
        public const string HelpAddGoogleTimeline = nameof(HelpAddGoogleTimeline);
    }
}
