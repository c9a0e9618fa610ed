// Stands in for the stream step that the parts' hidden tables read their embedded resource through.
// It returns the stream it is given: nothing is decoded here.
using System.IO;

internal static class ResourceStream
{
    public static Stream Open(Stream stream) => stream;
}
