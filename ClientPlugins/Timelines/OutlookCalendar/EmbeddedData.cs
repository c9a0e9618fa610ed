/*
 * Serves numeric constants and typed arrays from embedded binary data. On first use of any Get
 * method, TableStore's static constructor builds the single Instance, which opens a manifest
 * resource named by DecodeName, passes it through ResourceStream.Open and reads four tables of
 * int, long, float and double values that the Get methods then index directly. LoadArray instead
 * takes a caller-supplied byte buffer, wraps it the same way and reads one typed array through
 * ReadValue and ReadElements.
 */
using System;
using System.IO;
using System.Reflection;

internal class EmbeddedData
{
    /// <summary>
    /// Indexes the table built once in TableStore, as do the three methods below; an index outside
    /// the table throws IndexOutOfRangeException, and a table whose stored count was zero or
    /// negative stays null, so any access to it throws NullReferenceException.
    /// </summary>
    public static int GetInt32(int a)
    {
        return TableStore.Instance.int32Values[a];
    }

    public static long GetInt64(int a)
    {
        return TableStore.Instance.int64Values[a];
    }

    public static float GetSingle(int a)
    {
        return TableStore.Instance.singleValues[a];
    }

    public static double GetDouble(int a)
    {
        return TableStore.Instance.doubleValues[a];
    }

    /// <summary>
    /// The stream returned by ResourceStream.Open is disposed by the using block once ReadValue has
    /// built the array.
    /// </summary>
    public static Array LoadArray(byte[] a)
    {
        using (Stream stream = ResourceStream.Open(new MemoryStream(a)))
        {
            return TableStore.ReadValue(stream);
        }
    }

    public static string DecodeName()
    {
        char[] array = "".ToCharArray();
        int num = array.Length;
        // Each character is XORed with '}', walking from the last index to the first; applying the
        // same step twice gives back the input.
        while (--num >= 0)
        {
            array[num] = (char)(array[num] ^ '}');
        }
        return new string(array);
    }

    private sealed class TableStore
    {
        private static readonly NameProvider resourceNameProvider;

        public static readonly TableStore Instance;

        internal int[] int32Values;

        internal long[] int64Values;

        internal float[] singleValues;

        internal double[] doubleValues;

        /// <summary>
        /// resourceNameProvider must be assigned before Instance, because the private constructor
        /// invokes it to get the resource name.
        /// </summary>
        static TableStore()
        {
            resourceNameProvider = new NameProvider(DecodeName);
            Instance = new TableStore();
        }

        private TableStore()
        {
            // The tables are read once here, in the fixed order int, long, float, double.
            Stream stream = ResourceStream.Open(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameProvider.Invoke()));
            this.ReadTables(stream);
        }

        private void ReadTables(Stream a)
        {
            BinaryReader reader = new BinaryReader(a);

            // Each section starts with a count XORed with its own fixed key; for a decoded count
            // of 3 the loop fills indices 2, 1, 0, so the values are stored last-first in the
            // data.
            int count = reader.ReadInt32() ^ 1028633557;
            if (count > 0)
            {
                this.int32Values = new int[count];
                while (--count >= 0)
                {
                    this.int32Values[count] = reader.ReadInt32() ^ 1145244108;
                }
            }

            count = reader.ReadInt32() ^ 458426247;
            if (count > 0)
            {
                this.int64Values = new long[count];
                while (--count >= 0)
                {
                    // Int32 and Int64 values are XORed with their own keys, while the float and
                    // double values below are read as stored.
                    this.int64Values[count] = reader.ReadInt64() ^ 35014133L;
                }
            }

            count = reader.ReadInt32() ^ 624632869;
            if (count > 0)
            {
                this.singleValues = new float[count];
                while (--count >= 0)
                {
                    this.singleValues[count] = reader.ReadSingle();
                }
            }

            count = reader.ReadInt32() ^ 1315179661;
            if (count > 0)
            {
                this.doubleValues = new double[count];
                while (--count >= 0)
                {
                    this.doubleValues[count] = reader.ReadDouble();
                }
            }
        }

        /// <summary>
        /// Expected layout is an XORed element count, a length-prefixed type name, a kind byte,
        /// then the elements.
        /// </summary>
        internal static Array ReadValue(Stream a)
        {
            BinaryReader reader = new BinaryReader(a);
            int length = reader.ReadInt32() ^ 1863144842;
            string typeName = reader.ReadString();
            byte kind = reader.ReadByte();

            // Kinds 1 and 2 return byte and char arrays directly, without resolving typeName.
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

            // Passing true makes Type.GetType throw when typeName does not resolve, instead of
            // returning null.
            Array array = Array.CreateInstance(Type.GetType(typeName, true), length);
            ReadElements(kind, array, length, reader);
            return array;
        }

        /// <summary>
        /// Each element is boxed and stored with SetValue, so the kind must match the array's
        /// element type; kinds 3 to 13 map to one BinaryReader method each, and any other kind
        /// throws InvalidOperationException on the first element when length is above zero.
        /// </summary>
        private static void ReadElements(byte a, Array array, int length, BinaryReader reader)
        {
            int index = 0;
            while (index < length)
            {
                object value;
                switch (a)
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
                        throw new InvalidOperationException();
                }
                array.SetValue(value, index);
                index++;
            }
        }
    }

    private delegate string NameProvider();
}
