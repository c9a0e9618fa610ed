using System;
using System.IO;

class EmbeddedArrays
{
    /// <summary>
    /// Each getter throws IndexOutOfRangeException for an index outside the section, and
    /// NullReferenceException if that section had a count of zero or less.
    /// </summary>
    public static int GetInt(int index)
    {
        return EmbeddedArrays.ArrayStore.Instance.Ints[index];
    }

    public static long GetLong(int index)
    {
        return EmbeddedArrays.ArrayStore.Instance.Longs[index];
    }

    public static float GetFloat(int index)
    {
        return EmbeddedArrays.ArrayStore.Instance.Floats[index];
    }

    public static double GetDouble(int index)
    {
        return EmbeddedArrays.ArrayStore.Instance.Doubles[index];
    }

    public static Array Deserialize(byte[] data)
    {
        // The wrapper from ResourceStream.Open is disposed in the finally block, even when reading
        // throws.
        Stream stream = ResourceStream.Open(new MemoryStream(data));
        try
        {
            return EmbeddedArrays.ArrayStore.ReadArray(stream);
        }
        finally
        {
            if (stream != null)
            {
                stream.Dispose();
            }
        }
    }

    public static string DecodeString()
    {
        char[] chars = "ÂÉðÖÛ".ToCharArray();
        int index = chars.Length;
        while (--index >= 0)
        {
            chars[index] = (char)(chars[index] ^ 131);
        }

        return new string(chars);
    }

    delegate string StringProvider();

    sealed class ArrayStore
    {
        static readonly EmbeddedArrays.StringProvider resourceName;

        public static readonly EmbeddedArrays.ArrayStore Instance;

        internal int[] Ints;
        internal long[] Longs;
        internal float[] Floats;
        internal double[] Doubles;

        static ArrayStore()
        {
            // Assign the delegate before creating Instance, because the constructor calls it; in
            // the other order the constructor would hit a null delegate.
            resourceName = new EmbeddedArrays.StringProvider(EmbeddedArrays.DecodeString);
            Instance = new EmbeddedArrays.ArrayStore();
        }

        ArrayStore()
        {
            Stream stream = ResourceStream.Open(System.Reflection.Assembly.GetExecutingAssembly()
                   .GetManifestResourceStream(resourceName()));
            this.Load(stream);
        }

        void Load(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);

            // Each section starts with its own count, masked by its own key, and the sections
            // always come in the order ints, longs, floats, doubles. A count is read even when an
            // earlier section is empty, so the stream stays aligned.
            int count = reader.ReadInt32() ^ 556943728;
            if (count > 0)
            {
                this.Ints = new int[count];
                // The loop fills from the last index down, so the first stored value lands at
                // index count - 1.
                while (--count >= 0)
                {
                    this.Ints[count] = reader.ReadInt32() ^ 505870087;
                }
            }

            count = reader.ReadInt32() ^ 670673276;
            if (count > 0)
            {
                this.Longs = new long[count];
                while (--count >= 0)
                {
                    // The key is an int widened to long, so only the low 32 bits of each long are
                    // unmasked here; the high 32 bits are stored as is.
                    this.Longs[count] = reader.ReadInt64() ^ 882584547;
                }
            }

            count = reader.ReadInt32() ^ 22826214;
            if (count > 0)
            {
                this.Floats = new float[count];
                while (--count >= 0)
                {
                    // Floats and doubles carry no mask.
                    this.Floats[count] = reader.ReadSingle();
                }
            }

            count = reader.ReadInt32() ^ 1032334665;
            if (count > 0)
            {
                this.Doubles = new double[count];
                while (--count >= 0)
                {
                    this.Doubles[count] = reader.ReadDouble();
                }
            }
        }

        internal static Array ReadArray(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            // Header order is masked length, type name, kind byte. The name is read even for kinds
            // 1 and 2, which do not use it.
            int length = reader.ReadInt32() ^ 1396018693;
            string typeName = reader.ReadString();
            byte kind = reader.ReadByte();

            if (kind == 1)
            {
                byte[] bytes = new byte[length];
                reader.Read(bytes, 0, length);
                return bytes;
            }

            if (kind == 2)
            {
                return reader.ReadChars(length);
            }

            // Passing true makes an unresolvable type name throw instead of returning null.
            Array array = Array.CreateInstance(Type.GetType(typeName, true), length);
            Fill(kind, array, length, reader);
            return array;
        }

        static void Fill(byte kind, Array array, int length, BinaryReader reader)
        {
            for (int index = 0; index < length; index++)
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
                        // An unknown kind throws only when length is above zero. With a length of
                        // zero, an empty array is returned.
                        throw new InvalidOperationException();
                }

                array.SetValue(value, index);
            }
        }
    }
}
