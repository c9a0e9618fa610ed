using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class Strings
{
    private const int Mask = 158;

    public static string GetString(int id)
    {
        return StringTable.Instance.Lookup(id);
    }

    public static string Decrypt(int key)
    {
        char[] chars = "ðùýÎ".ToCharArray();
        int i = chars.Length;
        while (--i >= 0)
        {
            chars[i] = (char)(chars[i] ^ Mask ^ key);
        }
        return new string(chars);
    }

    private sealed class StringTable
    {
        public static readonly StringTable Instance = new StringTable();

        private readonly Dictionary<int, string> _entries;

        private StringTable()
        {
            Stream stream = ResourceStream.Open(
                Assembly.GetExecutingAssembly().GetManifestResourceStream(Decrypt(0))
            );
            BinaryReader reader = new BinaryReader(stream);
            _entries = new Dictionary<int, string>();
            long length = stream.Length;
            while (stream.Position < length)
            {
                _entries.Add(((int)stream.Position + 54) ^ 16239, reader.ReadString());
            }
        }

        public string Lookup(int id)
        {
            return _entries[id];
        }
    }
}
