	/*
	 * Serves numeric constants and serialized arrays from data embedded in the assembly. The
	 * nested singleton store is built on first access to its Instance field. It opens a manifest
	 * resource, named by GetResourceName through a delegate, and loads four typed tables that the
	 * Read methods index directly. Deserialize instead decodes a byte buffer it is given into an
	 * array whose element type is recorded in the data. Both paths pass their raw stream through
	 * ResourceStream.Open before reading.
	 */
	using System;
	using System.IO;
	using System.Reflection;

	internal class EmbeddedArrayLoader
	{
		/// <summary>
		/// Each Read method indexes its table directly. An index past the end throws, and a table
		/// whose stored count was zero or less stays null, so any read from it fails.
		/// </summary>
		public static int ReadInt(int index)
		{
			return EmbeddedArrayLoader.ArrayStore.Instance.Ints[index];
		}

		public static long ReadLong(int index)
		{
			return EmbeddedArrayLoader.ArrayStore.Instance.Longs[index];
		}

		public static float ReadFloat(int index)
		{
			return EmbeddedArrayLoader.ArrayStore.Instance.Floats[index];
		}

		public static double ReadDouble(int index)
		{
			return EmbeddedArrayLoader.ArrayStore.Instance.Doubles[index];
		}

		public static Array Deserialize(byte[] data)
		{
			Stream stream;
			using (stream = ResourceStream.Open(new MemoryStream(data)))
			{
				return EmbeddedArrayLoader.ArrayStore.ReadObject(stream);
			}
		}

		public static string GetResourceName()
		{
			// Each character is restored by XOR with a fixed mask. The steps are independent of
			// one another, so walking from the end changes nothing.
			char[] array = "ÚØÜÁÄ".ToCharArray();
			int num = array.Length;
			while (--num >= 0)
			{
				array[num] = (char)(array[num] ^ '\u0094');
			}
			return new string(array);
		}

		private sealed class ArrayStore
		{
			private ArrayStore()
			{
				Stream stream = ResourceStream.Open(Assembly.GetExecutingAssembly().GetManifestResourceStream(EmbeddedArrayLoader.ArrayStore.ResourceNameSource.Invoke()));
				this.Load(stream);
			}

			private void Load(Stream stream)
			{
				BinaryReader binaryReader = new BinaryReader(stream);
				// Each table's count is stored XOR-masked with its own key. A count of zero or
				// less leaves that table null.
				int count = binaryReader.ReadInt32() ^ 1356374959;
				if (count > 0)
				{
					this.Ints = new int[count];
					// Tables fill from the highest index down, so the resource stores elements in
					// reverse order: a count of 3 writes index 2, then 1, then 0.
					while (--count >= 0)
					{
						this.Ints[count] = binaryReader.ReadInt32() ^ 1652721018;
					}
				}
				count = binaryReader.ReadInt32() ^ 1396662431;
				if (count > 0)
				{
					this.Longs = new long[count];
					while (--count >= 0)
					{
						this.Longs[count] = binaryReader.ReadInt64() ^ 1896193461L;
					}
				}
				count = binaryReader.ReadInt32() ^ 1908788219;
				if (count > 0)
				{
					this.Floats = new float[count];
					while (--count >= 0)
					{
						// Float and double values are read as stored, without a mask.
						this.Floats[count] = binaryReader.ReadSingle();
					}
				}
				count = binaryReader.ReadInt32() ^ 332442120;
				if (count > 0)
				{
					this.Doubles = new double[count];
					while (--count >= 0)
					{
						this.Doubles[count] = binaryReader.ReadDouble();
					}
				}
			}

			internal static Array ReadObject(Stream stream)
			{
				BinaryReader binaryReader = new BinaryReader(stream);
				// The header is a masked length, an element type name, and a kind byte that
				// selects how the elements are read.
				int length = binaryReader.ReadInt32() ^ 1726142836;
				string typeName = binaryReader.ReadString();
				byte kind = binaryReader.ReadByte();
				// Kinds 1 and 2 return byte and char arrays without resolving the type name.
				if (kind == 1)
				{
					byte[] bytes = new byte[length];
					binaryReader.Read(bytes, 0, length);
					return bytes;
				}
				if (kind == 2)
				{
					return binaryReader.ReadChars(length);
				}
				// Type.GetType is called with throwOnError set, so an unknown type name throws
				// here. The element type must accept the boxed value each kind produces, or
				// SetValue throws.
				Array values = Array.CreateInstance(Type.GetType(typeName, true), length);
				EmbeddedArrayLoader.ArrayStore.FillArray(kind, values, length, binaryReader);
				return values;
			}

			private static void FillArray(byte kind, Array values, int count, BinaryReader reader)
			{
				for (int index = 0; index < count; index++)
				{
					object value;
					switch (kind)
					{
					case 3:
						value = reader.ReadBoolean();
						break;
					case 4:
						value = reader.ReadDouble();
						break;
					case 5:
						value = reader.ReadInt16();
						break;
					case 6:
						value = reader.ReadInt32();
						break;
					case 7:
						value = reader.ReadInt64();
						break;
					case 8:
						value = reader.ReadSByte();
						break;
					case 9:
						value = reader.ReadSingle();
						break;
					case 10:
						value = reader.ReadUInt16();
						break;
					case 11:
						value = reader.ReadUInt32();
						break;
					case 12:
						value = reader.ReadUInt64();
						break;
					case 13:
						value = reader.ReadDecimal();
						break;
					default:
						// Any kind outside 3 to 13 throws, so a corrupt kind byte stops the read.
						throw new InvalidOperationException();
					}
					values.SetValue(value, index);
				}
			}

			/// <summary>
			/// This field is declared before Instance because static initializers run in textual
			/// order. That way the delegate exists when the constructor invokes it.
			/// </summary>
			private static readonly EmbeddedArrayLoader.ResourceNameProvider ResourceNameSource = new EmbeddedArrayLoader.ResourceNameProvider(EmbeddedArrayLoader.GetResourceName);

			public static readonly EmbeddedArrayLoader.ArrayStore Instance = new EmbeddedArrayLoader.ArrayStore();

			internal int[] Ints;

			internal long[] Longs;

			internal float[] Floats;

			internal double[] Doubles;
		}

		private delegate string ResourceNameProvider();
	}
