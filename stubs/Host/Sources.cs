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
    }
}

namespace Finkit.ManicTime.Common
{
    /// <summary>The host's help topics, by name.</summary>
    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = nameof(HelpAddExchangeTimeline);

        public const string HelpAddGoogleTimeline = nameof(HelpAddGoogleTimeline);
    }
}
