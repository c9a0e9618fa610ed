/*
 * Returns strings by integer id from a table that is loaded once, on first use, from an embedded
 * resource stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringResources
{
	public static string Lookup(int id)
	{
		return ResourceTable.Instance.GetEntry(id);
	}

	public static string DecodeString(int key)
	{
		char[] chars = ",),\u0002".ToCharArray();
		int index = chars.Length;
		while (--index >= 0)
		{
			chars[index] = (char)(chars[index] ^ (97 ^ key));
		}
		return new string(chars);
	}

	private sealed class ResourceTable
	{
		private static readonly StringDecoder Decoder = DecodeString;

		public static readonly ResourceTable Instance = new ResourceTable();

		private readonly Dictionary<int, string> _entries;

		private ResourceTable()
		{
			Stream input = ResourceStream.Open(Assembly.GetExecutingAssembly().GetManifestResourceStream(Decoder(0)));
			BinaryReader reader = new BinaryReader(input);
			_entries = new Dictionary<int, string>();
			long length = input.Length;
			while (input.Position < length)
			{
				// Each id is the stream offset where its length-prefixed string starts, plus 20,
				// XORed with 18472. A duplicate id would make Add throw.
				_entries.Add(((int)input.Position + 20) ^ 18472, reader.ReadString());
			}
		}

		public string GetEntry(int id)
		{
			// An unknown id throws KeyNotFoundException instead of returning null.
			return _entries[id];
		}
	}

	private delegate string StringDecoder(int key);
}
