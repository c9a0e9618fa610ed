/*
 * Case-insensitive suffix test on a process name: "MSEdge" matches, but "msedge.exe" does not.
 */
using System;

internal static class StringMatch
{
    public static bool Matches(string exeName)
    {
        return exeName.EndsWith("msedge", StringComparison.OrdinalIgnoreCase);
    }
}
