// Stands in for the jump list reader package (not served here): only the members that the recent-file
// retriever calls. Reading the shell's jump list files is not rebuilt, so loading one throws.
using System;
using System.Collections.Generic;
using JumpList.Automatic;

namespace JumpList
{
    public static class JumpList
    {
        public static AutomaticDestination LoadAutoJumplist(string file) =>
            throw new NotSupportedException($"Reading the jump list {file} is not rebuilt in this stand-in.");
    }
}

namespace JumpList.Automatic
{
    /// <summary>One application's jump list file and its entries.</summary>
    public class AutomaticDestination
    {
        public string SourceFile { get; set; }

        public List<DestListEntry> DestListEntries { get; set; } = new List<DestListEntry>();
    }

    /// <summary>One recently used file in a jump list.</summary>
    public class DestListEntry
    {
        public string Path { get; set; }

        public DateTimeOffset LastModified { get; set; }
    }
}
