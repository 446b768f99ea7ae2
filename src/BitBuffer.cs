using System.IO;

/// <summary>
/// Reads a packet bit by bit, from the first byte's most significant bit (shared wire format).
/// </summary>
public class BitBuffer
{
    byte[] data;
    int bitPosition;

    public BitBuffer(BinaryReader reader)
    {
        data = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
    }

    /// <summary>
    /// The next n bits as an unsigned number, most significant first; 32 bits give the
    /// two's-complement int, so negative ids arrive whole.
    /// </summary>
    public int readInt(int n)
    {
        uint value = 0;
        for (int i = 0; i < n; i++)
        {
            value = (value << 1) | (uint)((data[bitPosition >> 3] >> (7 - (bitPosition & 7))) & 1);
            bitPosition++;
        }
        return (int)value;
    }

    public short readShort(int n)
    {
        return (short)readInt(n);
    }

    public byte readByte(int n)
    {
        return (byte)readInt(n);
    }

    public int getByte()
    {
        return readByte(8);
    }

    public int get(int n = 1)
    {
        return readInt(n);
    }

    /// <summary>
    /// n bits that are the high bits of a single; the bits not sent are zero.
    /// </summary>
    public float readFloat(int n)
    {
        return System.BitConverter.Int32BitsToSingle((int)((ulong)(uint)readInt(n) << (32 - n)));
    }

    /// <summary>
    /// A 16-bit byte count, then that many bytes of UTF-8.
    /// </summary>
    public string readString()
    {
        return System.Text.Encoding.UTF8.GetString(readByteValues(readInt(16)));
    }

    public byte[] readByteArray()
    {
        return readByteValues(readInt(32));
    }

    byte[] readByteValues(int count)
    {
        byte[] values = new byte[count];
        for (int i = 0; i < count; i++)
            values[i] = readByte(8);
        return values;
    }

    public int[] readIntArray()
    {
        int[] values = new int[readInt(32)];
        for (int i = 0; i < values.Length; i++)
            values[i] = readInt(32);
        return values;
    }

    public bool[] readBitArray()
    {
        bool[] values = new bool[readInt(32)];
        for (int i = 0; i < values.Length; i++)
            values[i] = get() == 1;
        return values;
    }

    public int position()
    {
        return bitPosition;
    }

    public int remaining()
    {
        return data.Length * 8 - bitPosition;
    }
}
