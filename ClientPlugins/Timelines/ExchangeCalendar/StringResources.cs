/*
 * Loads numbered strings once, on first use, from a resource embedded in the executing assembly,
 * and returns them by id.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringResources
{
  public static string GetString(int id)
  {
    return StringTable.Instance.GetEntry(id);
  }

  public static string DecodeString(int key)
  {
    char[] chars = "".ToCharArray();
    int index = chars.Length;
    while (--index >= 0)
      chars[index] = (char) (chars[index] ^ 95 ^ key);
    return new string(chars);
  }

  private sealed class StringTable
  {
    private static readonly StringDecoder Decoder;
    public static readonly StringTable Instance;
    private Dictionary<int, string> strings;

    /// <summary>
    /// Decoder must be assigned before Instance, because the instance constructor calls it to get
    /// the resource name.
    /// </summary>
    static StringTable()
    {
      Decoder = new StringDecoder(DecodeString);
      Instance = new StringTable();
    }

    private StringTable()
    {
      Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Decoder(0));
      BinaryReader binaryReader = new BinaryReader(stream);
      this.strings = new Dictionary<int, string>();
      long length = stream.Length;
      // Each id is the reader's offset before the string plus 36, XORed with 10942 (+ binds
      // tighter than ^), so the first entry gets (0+36)^10942 = 10906; Add throws on a repeated
      // id.
      while (stream.Position < length)
        this.strings.Add((int) stream.Position + 36 ^ 10942, binaryReader.ReadString());
    }

    /// <summary>
    /// An unknown id throws KeyNotFoundException.
    /// </summary>
    public string GetEntry(int id) => this.strings[id];
  }

  private delegate string StringDecoder(int key);
}
