/*
 * Loads tables of int, long, float and double values from an embedded assembly resource once, on
 * first use, and serves them by index through the static getters. The nested singleton builds the
 * resource name, opens the resource through ResourceStream.Open and reads four count-prefixed
 * sections in a fixed order. DeserializeArray reads one typed array from a byte buffer, which
 * holds a length, a type name and an element-type tag.
 */
using System;
using System.IO;
using System.Reflection;

internal class DataTables
{
	private delegate string ResourceNameGetter();

	private sealed class TableStore
	{
		private static readonly ResourceNameGetter resourceNameGetter;

		public static readonly TableStore Instance;

		internal int[] IntValues;

		internal long[] LongValues;

		internal float[] FloatValues;

		internal double[] DoubleValues;

		/// <summary>
		/// The name getter must be set before Instance is created, because the private constructor
		/// calls it; in the reverse order the getter would still be null.
		/// </summary>
		static TableStore()
		{
			resourceNameGetter = new ResourceNameGetter(BuildResourceName);
			Instance = new TableStore();
		}

		private TableStore()
		{
			Stream stream = ResourceStream.Open(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameGetter()));
			ReadTables(stream);
		}

		private void ReadTables(Stream stream)
		{
			BinaryReader binaryReader = new BinaryReader(stream);
			// Each count is stored XORed with its own constant. A count of zero or less leaves
			// that array null, so any getter on it then throws.
			int num = binaryReader.ReadInt32() ^ 622812523;
			if (num > 0)
			{
				IntValues = new int[num];
				// Fills from the last index down, so elements are stored in reverse; for a count
				// of 3 the reads go into index 2, then 1, then 0.
				while ((num = num - 1) >= 0)
				{
					// Int and long values are XORed with a fixed key, while float and double
					// values below are read as stored.
					IntValues[num] = binaryReader.ReadInt32() ^ 634961739;
				}
			}
			num = binaryReader.ReadInt32() ^ 771997587;
			while (num > 0)
			{
				LongValues = new long[num];
				while ((num = num - 1) >= 0)
				{
					LongValues[num] = binaryReader.ReadInt64() ^ 2083774034;
				}
			}
			num = binaryReader.ReadInt32() ^ 331530106;
			while (num > 0)
			{
				FloatValues = new float[num];
				while ((num = num - 1) >= 0)
				{
					FloatValues[num] = binaryReader.ReadSingle();
				}
			}
			num = binaryReader.ReadInt32() ^ 920522850;
			while (num > 0)
			{
				DoubleValues = new double[num];
				while ((num = num - 1) >= 0)
				{
					DoubleValues[num] = binaryReader.ReadDouble();
				}
			}
		}

		internal static Array ReadArray(Stream stream)
		{
			BinaryReader binaryReader = new BinaryReader(stream);
			// Layout is an XORed element count, a type name, then a tag byte: tag 1 gives raw
			// bytes, tag 2 chars, and tags 3 to 13 one primitive each, read by FillArray into an
			// array of the named type.
			int num = binaryReader.ReadInt32() ^ 930912744;
			string text = binaryReader.ReadString();
			byte b = binaryReader.ReadByte();
			if (b == 1)
			{
				byte[] array = new byte[num];
				binaryReader.Read(array, 0, num);
				return array;
			}
			if (b == 2)
			{
				return binaryReader.ReadChars(num);
			}
			// Passing true makes Type.GetType throw if the name can't be resolved.
			Array array2 = Array.CreateInstance(Type.GetType(text, true), num);
			FillArray(b, array2, num, binaryReader);
			return array2;
		}

		private static void FillArray(byte elementType, Array array, int count, BinaryReader reader)
		{
			int num = 0;
			while (num < count)
			{
				object obj;
				switch (elementType)
				{
				case 3:
					obj = reader.ReadBoolean();
					break;
				case 4:
					obj = reader.ReadDouble();
					break;
				case 5:
					obj = reader.ReadInt16();
					break;
				case 6:
					obj = reader.ReadInt32();
					break;
				case 7:
					obj = reader.ReadInt64();
					break;
				case 8:
					obj = reader.ReadSByte();
					break;
				case 9:
					obj = reader.ReadSingle();
					break;
				case 10:
					obj = reader.ReadUInt16();
					break;
				case 11:
					obj = reader.ReadUInt32();
					break;
				case 12:
					obj = reader.ReadUInt64();
					break;
				case 13:
					obj = reader.ReadDecimal();
					break;
				// Any other tag throws, including 1 and 2, which ReadArray handles before calling
				// here.
				default:
					throw new InvalidOperationException();
				}
				array.SetValue(obj, num);
				num++;
			}
		}
	}

	/// <summary>
	/// Each getter indexes straight into its array, so an out-of-range index throws
	/// IndexOutOfRangeException.
	/// </summary>
	public static int GetInt(int index)
	{
		return TableStore.Instance.IntValues[index];
	}

	public static long GetLong(int index)
	{
		return TableStore.Instance.LongValues[index];
	}

	public static float GetFloat(int index)
	{
		return TableStore.Instance.FloatValues[index];
	}

	public static double GetDouble(int index)
	{
		return TableStore.Instance.DoubleValues[index];
	}

	public static Array DeserializeArray(byte[] data)
	{
		Stream stream = ResourceStream.Open(new MemoryStream(data));
		try
		{
			return TableStore.ReadArray(stream);
		}
		finally
		{
			// The stream is disposed even when reading throws.
			if (stream != null)
			{
				((IDisposable)stream).Dispose();
			}
		}
	}

	public static string BuildResourceName()
	{
		// The resource name is rebuilt by XORing each char with 0x80.
		char[] array = "çÈòøË".ToCharArray();
		int num = array.Length;
		while ((num = num - 1) >= 0)
		{
			array[num] = (char)(array[num] ^ 0x80);
		}
		return new string(array);
	}
}
