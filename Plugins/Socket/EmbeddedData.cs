// ReSharper disable once CheckNamespace

internal class EmbeddedData {
	public static System.Int32 GetInt(System.Int32 index) {
		return ArrayStore.Instance.Ints[index];
	}

	public static System.Int64 GetLong(System.Int32 index) {
		return ArrayStore.Instance.Longs[index];
	}

	public static System.Single GetFloat(System.Int32 index) {
		return ArrayStore.Instance.Floats[index];
	}

	public static System.Double GetDouble(System.Int32 index) {
		return ArrayStore.Instance.Doubles[index];
	}

	public static System.Array Deserialize(System.Byte[] bytes) {
		using System.IO.Stream stream = ResourceStream.Open(new System.IO.MemoryStream(bytes));
		return ArrayStore.ReadObject(stream);
	}

	/// <summary>
	/// Each character is XORed with 127, so applying the same loop to the result restores the
	/// literal.
	/// </summary>
	public static System.String GetLabel() {
		System.Char[] chars = "\n):*".ToCharArray();
		System.Int32 index = chars.Length;
		while ((index = index - 1) >= 0) {
			chars[index] = (System.Char)(chars[index] ^ 127);
		}
		return new System.String(chars);
	}

	private sealed class ArrayStore {
		/// <summary>
		/// Static initializers run in textual order, so this field must stay above Instance, whose
		/// constructor calls it.
		/// </summary>
		private static readonly ResourceNameProvider resourceNameProvider = new ResourceNameProvider(EmbeddedData.GetLabel);
		public static readonly ArrayStore Instance = new ArrayStore();

		internal System.Int32[] Ints;
		internal System.Int64[] Longs;
		internal System.Single[] Floats;
		internal System.Double[] Doubles;

		/// <summary>
		/// Runs once, on first use of Instance; a failure here surfaces as
		/// TypeInitializationException on every later Get call.
		/// </summary>
		private ArrayStore() {
			System.IO.Stream stream =
				ResourceStream.Open(
					System.Reflection.Assembly.GetExecutingAssembly()
						.GetManifestResourceStream(resourceNameProvider.Invoke()));
			this.Load(stream);
		}

		/// <summary>
		/// Sections must be read in this order: ints, longs, floats, doubles. Each count is
		/// XOR-masked with its own constant, and a count of zero or less leaves that array null.
		/// </summary>
		private void Load(System.IO.Stream stream)
		{
			System.Int32 length = 0;
			System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);

			if ((length = reader.ReadInt32() ^ 937678206) > 0) {
				Ints = new System.Int32[length];
				// Fills from the last index down, so the first value in the stream lands at the
				// highest index.
				while ((length = length - 1) >= 0) {
					Ints[length] = reader.ReadInt32() ^ 1515229596;
				}
			}

			length = reader.ReadInt32() ^ 469274357;
			// Runs at most once, because the inner loop leaves length at -1.
			while (length > 0) {
				Longs = new System.Int64[length];
				while ((length = length - 1) >= 0) {
					// The int mask widens to a positive long, so only the low 32 bits are flipped.
					Longs[length] = reader.ReadInt64() ^ 1072364858;
				}
			}

			length = reader.ReadInt32() ^ 1748947938;
			while (length > 0) {
				Floats = new System.Single[length];
				while ((length = length - 1) >= 0) {
					// Floats and doubles are stored unmasked.
					Floats[length] = reader.ReadSingle();
				}
			}

			length = reader.ReadInt32() ^ 1488521428;
			while (length > 0) {
				Doubles = new System.Double[length];
				while ((length = length - 1) >= 0) {
					Doubles[length] = reader.ReadDouble();
				}
			}
		}

		internal static System.Array ReadObject(System.IO.Stream stream) {
			System.Int32 length = 0;
			System.String typeName = default;
			System.Byte code = System.Byte.MinValue;
			System.Byte[] data = default;

			System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);

			// The length counts elements, or chars for code 2.
			length = reader.ReadInt32() ^ 1725791769;
			typeName = reader.ReadString();
			code = reader.ReadByte();

			if (code == 1) {
				data = new System.Byte[length];
				reader.Read(data, 0, length);
				return data;
			}

			if (code == 2) {
				return reader.ReadChars(length);
			}

			// Throws if typeName cannot be resolved. An unknown code throws in FillArray.
			System.Array objArray = System.Array.CreateInstance(
				System.Type.GetType(typeName, true), length);
			FillArray(code, objArray, length, reader);
			return objArray;
		}

		private static void FillArray(System.Byte code, System.Array result, System.Int32 length,
			System.IO.BinaryReader reader)
		{
			System.Int32 cursor = 0;

			while (cursor < length) {
				System.Object value = default;

				switch (code) {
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
						throw new System.InvalidOperationException();
				}

				// Each value is boxed, and SetValue requires it to match the element type exactly.
				result.SetValue(value, cursor);
				cursor++;
			}
		}
	}

	private delegate System.String ResourceNameProvider();
}
