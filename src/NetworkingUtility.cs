using System.Collections;
using System.IO;

/// <summary>
/// Turns packet dump lines into bytes and command arguments into the bytes the server reads.
/// </summary>
public static class NetworkingUtility
{
    public static byte[] StringToByteArray(string hex)
    {
        byte[] bytes = new byte[hex.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
            bytes[i] = System.Convert.ToByte(hex.Substring(i * 2, 2), 16);
        return bytes;
    }

    /// <summary>
    /// Each argument in turn, little-endian as BinaryWriter writes it; an object[] gives its elements.
    /// </summary>
    public static byte[] bytesFromParams(params object[] args)
    {
        return write(args, false);
    }

    /// <summary>
    /// As bytesFromParams, but each array or list is preceded by its element count as an int.
    /// </summary>
    public static byte[] bytesFromParamsPrefixLength(params object[] args)
    {
        return write(args, true);
    }

    static byte[] write(object[] args, bool prefixLength)
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        foreach (object arg in args)
            writeValue(writer, arg, prefixLength);
        return stream.ToArray();
    }

    static void writeValue(BinaryWriter writer, object arg, bool prefixLength)
    {
        if (arg is byte b) writer.Write(b);
        else if (arg is short s) writer.Write(s);
        else if (arg is int i) writer.Write(i);
        else if (arg is float f) writer.Write(f);
        else if (arg is bool flag) writer.Write(flag);
        else if (arg is string text) writer.Write(text);
        else if (arg is byte[] bytes)
        {
            if (prefixLength) writer.Write(bytes.Length);
            writer.Write(bytes);
        }
        else if (arg is IList list)
        {
            if (prefixLength) writer.Write(list.Count);
            foreach (object element in list)
                writeValue(writer, element, prefixLength);
        }
        else
            throw new System.ArgumentException("Cannot send a " + arg.GetType().Name);
    }
}
