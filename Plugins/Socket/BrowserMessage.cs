using System;

namespace Plugins.Socket
{
    public class BrowserMessage
    {
        /// <summary>
        /// the process name
        /// </summary>
        public string? ProcessName { get; set; }

        /// <summary>
        /// the process ID
        /// </summary>
        public int? ProcessId { get; set; }

        /// <summary>
        /// the page title
        /// </summary>
        public string? Title { get; set; }

        /// <summary>
        /// Whether the page is private
        /// </summary>
        public bool? IsPrivate { get; set; }


        /// <summary>
        /// The page URL
        /// </summary>
        public string? Url { get; set; }

        /// <summary>
        /// Type of document
        /// </summary>
        public string? DocumentType { get; set; }

        /// <summary>
        /// Document ID
        /// </summary>
        public string? Document { get; set; }

        /// <summary>
        /// name of the document
        /// </summary>
        public string? DocumentName { get; set; }

        /// <summary>
        /// the document group name
        /// </summary>
        public string? DocumentGroup { get; set; }
    }

}
