/*
 * Holds one entity's property values in the order its PropertyClassification gives them. Each
 * value is boxed in an object slot. The values are updated from a bit stream: for each property, a
 * presence bit says whether a delta follows. A handler chosen by the property's type code then
 * reads that delta and combines it with the old value. The handler table is indexed by type code,
 * so the codes below and the table's order must agree. Typed getters unbox values by name, and
 * applyDefaultRules advances simple motion properties by one step.
 */
using System;
using UnityEngine;

public class Properties
{
    /// <summary>
    /// Each type code is also the position of its handler in the handlers table.
    /// </summary>
    public const byte BYTE = 0;
    public const byte SHORT = 1;
    public const byte INT = 2;
    public const byte FLOAT = 3;
    public const byte FLOAT1DP = 4;
    public const byte FLOAT2DP = 5;
    public const byte FLOAT3DP = 6;
    public const byte VECTOR2 = 7;
    public const byte VECTOR3 = 8;
    public const byte STRING = 9;
    public const byte VECTOR2_1DP = 10;
    public const byte VECTOR2_2DP = 11;
    public const byte VECTOR2_3DP = 12;
    public const byte VECTOR3_1DP = 13;
    public const byte VECTOR3_2DP = 14;
    public const byte VECTOR3_3DP = 15;
    public const byte BOOLEAN = 16;
    public const byte BYTEARRAY = 17;
    /// <summary>
    /// No name is given to code 18, and the handlers table holds null in that slot.
    /// </summary>
    public static byte INTARRAY = 19;
    public static byte BOOLARRAY = 20;


    /// <summary>
    /// These are default bit widths per type code. String, boolean and array types list zero
    /// because their handlers read no width.
    /// </summary>
    public const byte BYTE_DEFAULT_SIZE = 8;
    public const byte SHORT_DEFAULT_SIZE = 16;
    public const byte INT_DEFAULT_SIZE = 32;
    public const byte FLOAT_DEFAULT_SIZE = 32;
    public const byte FLOAT1DP_DEFAULT_SIZE = 32;
    public const byte FLOAT2DP_DEFAULT_SIZE = 32;
    public const byte FLOAT3DP_DEFAULT_SIZE = 32;
    public const byte VECTOR2_DEFAULT_SIZE = 32;
    public const byte VECTOR3_DEFAULT_SIZE = 32;
    public const byte STRING_DEFAULT_SIZE = 0;
    public const byte VECTOR2_1DP_DEFAULT_SIZE = 32;
    public const byte VECTOR2_2DP_DEFAULT_SIZE = 32;
    public const byte VECTOR2_3DP_DEFAULT_SIZE = 32;
    public const byte VECTOR3_1DP_DEFAULT_SIZE = 32;
    public const byte VECTOR3_2DP_DEFAULT_SIZE = 32;
    public const byte VECTOR3_3DP_DEFAULT_SIZE = 32;
    public const byte BOOLEAN_DEFAULT_SIZE = 0;
    public const byte BYTEARRAY_DEFAULT_SIZE = 0;
    public static byte INTARRAY_DEFAULT_SIZE = 0;
    public static byte BOOLARRAY_DEFAULT_SIZE = 0;

    /// <summary>
    /// The schema that supplies each slot's type code, bit width, name and default.
    /// </summary>
    public PropertyClassification pc;
    /// <summary>
    /// The current values, indexed the same way as pc.types and pc.propertyNames.
    /// </summary>
    object[] properties;

    /// <summary>
    /// ApplyDelta reads from the buffer and returns the new value given the old one. A null old
    /// value counts as zero or empty.
    /// </summary>
    interface TypeHandler
    {
        System.Object ApplyDelta(BitBuffer bb, System.Object val, byte bitsNeeded);
        System.Object getDefault();
    }

    class ByteHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // byte + byte is computed as int, and the cast wraps back into a byte. For example,
            // 250 plus a delta of 10 gives 4.
            return (byte)(Properties.byteOrDefault(val) + bb.readByte(bitsNeeded));
        }

        public object getDefault()
        {
            return (byte)0;
        }
    }

    class ShortHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // The sum is computed as int and cast back, so a result outside the short range wraps.
            return (short)(Properties.shortOrDefault(val) + bb.readShort(bitsNeeded));
        }
        public object getDefault()
        {
            return (short)0;
        }
    }

    class IntHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // The delta is read as a signed int of bitsNeeded bits and added to the old int.
            return (Properties.intOrDefault(val) + bb.readInt(bitsNeeded));
        }
        public object getDefault()
        {
            return 0;
        }
    }

    class FloatHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // The full float delta is read from the buffer and added.
            return (Properties.floatOrDefault(val) + bb.readFloat(bitsNeeded));
        }
        public object getDefault()
        {
            return 0f;
        }
    }

    class Float1DPHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // This is fixed point with one decimal place. A raw int of 25 adds 2.5, and -3
            // subtracts 0.3.
            return (Properties.floatOrDefault(val) + (bb.readInt(bitsNeeded) / 10f));
        }
        public object getDefault()
        {
            return 0f;
        }
    }

    class Float2DPHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // The same as the one-decimal form, but the raw int is divided by 100, so 25 adds
            // 0.25.
            return (Properties.floatOrDefault(val) + (bb.readInt(bitsNeeded) / 100f));
        }
        public object getDefault()
        {
            return 0f;
        }
    }

    class Float3DPHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // The raw int is divided by 1000, so 25 adds 0.025.
            return (Properties.floatOrDefault(val) + (bb.readInt(bitsNeeded) / 1000f));
        }
        public object getDefault()
        {
            return 0f;
        }
    }
    class Vector2Handler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // C# evaluates arguments left to right, so the stream holds x's flag bit, then x's
            // delta if the flag is 1, then y's flag and delta. A flag of 0 leaves that component
            // unchanged.
            return new Vector2(Properties.vector2OrDefault(val, 0) + (bb.get() == 1 ? bb.readFloat(bitsNeeded) : 0f), Properties.vector2OrDefault(val, 1) + (bb.get() == 1 ? bb.readFloat(bitsNeeded) : 0f));
        }
        public object getDefault()
        {
            return new Vector2(0f, 0f);
        }
    }
    class Vector3Handler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // The same per-component scheme as Vector2, in the order x, y, z. Each component that
            // changed costs one flag bit plus bitsNeeded bits; one that did not costs one bit.
            return new Vector3(Properties.vector3OrDefault(val, 0) + (bb.get() == 1 ? bb.readFloat(bitsNeeded) : 0f), Properties.vector3OrDefault(val, 1) + (bb.get() == 1 ? bb.readFloat(bitsNeeded) : 0f), Properties.vector3OrDefault(val, 2) + (bb.get() == 1 ? bb.readFloat(bitsNeeded) : 0f));
        }
        public object getDefault()
        {
            return new Vector3(0f, 0f, 0f);
        }
    }

    class Vector2_1DPHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // Each flagged component carries a raw int divided by 10. For example, raw values 12
            // and -4 move (1, 1) to (2.2, 0.6).
            return new Vector2(Properties.vector2OrDefault(val, 0) + (bb.get() == 1 ? bb.readInt(bitsNeeded) / 10f : 0f), Properties.vector2OrDefault(val, 1) + (bb.get() == 1 ? bb.readInt(bitsNeeded) / 10f : 0f));
        }
        public object getDefault()
        {
            return new Vector2(0f, 0f);
        }
    }

    class Vector2_2DPHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // The same as the one-decimal form, with each raw int divided by 100.
            return new Vector2(Properties.vector2OrDefault(val, 0) + (bb.get() == 1 ? bb.readInt(bitsNeeded) / 100f : 0f), Properties.vector2OrDefault(val, 1) + (bb.get() == 1 ? bb.readInt(bitsNeeded) / 100f : 0f));
        }
        public object getDefault()
        {
            return new Vector2(0f, 0f);
        }
    }

    class Vector2_3DPHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // The same as the one-decimal form, with each raw int divided by 1000.
            return new Vector2(Properties.vector2OrDefault(val, 0) + (bb.get() == 1 ? bb.readInt(bitsNeeded) / 1000f : 0f), Properties.vector2OrDefault(val, 1) + (bb.get() == 1 ? bb.readInt(bitsNeeded) / 1000f : 0f));
        }
        public object getDefault()
        {
            return new Vector2(0f, 0f);
        }
    }

    class Vector3_1DPHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // The three-component version of the one-decimal vector delta, with flag and value
            // pairs in the order x, y, z.
            return new Vector3(Properties.vector3OrDefault(val, 0) + (bb.get() == 1 ? bb.readInt(bitsNeeded) / 10f : 0f), Properties.vector3OrDefault(val, 1) + (bb.get() == 1 ? bb.readInt(bitsNeeded) / 10f : 0f), Properties.vector3OrDefault(val, 2) + (bb.get() == 1 ? bb.readInt(bitsNeeded) / 10f : 0f));
        }
        public object getDefault()
        {
            return new Vector3(0f, 0f, 0f);
        }
    }

    class Vector3_2DPHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // Three flagged components, each a raw int divided by 100.
            return new Vector3(Properties.vector3OrDefault(val, 0) + (bb.get() == 1 ? bb.readInt(bitsNeeded) / 100f : 0f), Properties.vector3OrDefault(val, 1) + (bb.get() == 1 ? bb.readInt(bitsNeeded) / 100f : 0f), Properties.vector3OrDefault(val, 2) + (bb.get() == 1 ? bb.readInt(bitsNeeded) / 100f : 0f));
        }
        public object getDefault()
        {
            return new Vector3(0f, 0f, 0f);
        }
    }

    class Vector3_3DPHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // Three flagged components, each a raw int divided by 1000.
            return new Vector3(Properties.vector3OrDefault(val, 0) + (bb.get() == 1 ? bb.readInt(bitsNeeded) / 1000f : 0f), Properties.vector3OrDefault(val, 1) + (bb.get() == 1 ? bb.readInt(bitsNeeded) / 1000f : 0f), Properties.vector3OrDefault(val, 2) + (bb.get() == 1 ? bb.readInt(bitsNeeded) / 1000f : 0f));
        }
        public object getDefault()
        {
            return new Vector3(0f, 0f, 0f);
        }
    }
    class StringHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // Strings are sent whole, so the old value is ignored and replaced.
            return bb.readString();
        }
        public object getDefault()
        {
            return string.Empty;
        }
    }

    class BooleanHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // No bits are read here. Reaching this call means the property's presence bit was 1,
            // and that alone flips the stored flag.
            return !booleanOrDefault(val);
        }
        public object getDefault()
        {
            return false;
        }
    }

    class ByteArrayHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // The whole array is replaced by what the buffer holds, and the old value is ignored.
            return bb.readByteArray();
        }
        public object getDefault()
        {
            return new byte[0];
        }
    }

    class IntArrayHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // The whole int array is replaced.
            return bb.readIntArray();
        }
        public object getDefault()
        {
            return new int[0];
        }
    }

    class BoolArrayHandler : TypeHandler
    {
        public object ApplyDelta(BitBuffer bb, object val, byte bitsNeeded)
        {
            // The whole bool array is replaced by the bits read.
            return bb.readBitArray();
        }
        public object getDefault()
        {
            return new bool[0];
        }
    }

    /// <summary>
    /// Position n holds the handler for type code n. Slot 18 is null, so a property with code 18
    /// would fail when its handler is called.
    /// </summary>
    static TypeHandler[] handlers = new TypeHandler[] { new ByteHandler(), new ShortHandler(), new IntHandler(), new FloatHandler(), new Float1DPHandler(), new Float2DPHandler(), new Float3DPHandler(), new Vector2Handler(), new Vector3Handler(), new StringHandler(), new Vector2_1DPHandler(), new Vector2_2DPHandler(), new Vector2_3DPHandler(), new Vector3_1DPHandler(), new Vector3_2DPHandler(), new Vector3_3DPHandler(), new BooleanHandler(), new ByteArrayHandler(), null, new IntArrayHandler(), new BoolArrayHandler() };


    /// <summary>
    /// Every slot starts at the schema's default value. Where that default is null, the slot gets
    /// the handler's zero or empty value, so the getters never see a null.
    /// </summary>
    public Properties(PropertyClassification pc)
    {
        this.pc = pc;
        properties = new object[pc.types.Length];
        for (int i = 0; i < properties.Length; i++)
        {
            // If a type code is 18 or beyond the table's end, this line throws.
            properties[i] = pc.defaultValues[i] == null ? handlers[pc.types[i]].getDefault() : pc.defaultValues[i];
        }
    }

    /// <summary>
    /// Passing null as the old value makes the delta count from zero, so the result is the absolute
    /// value that was read. The caller must position the buffer at the value's start, with no
    /// presence bit before it.
    /// </summary>
    public static object getValue(byte type, BitBuffer bb, byte bitsNeeded)
    {
        return handlers[type].ApplyDelta(bb, null, bitsNeeded);
    }

    /// <summary>
    /// Returns the zero or empty value for a type code without touching a buffer.
    /// </summary>
    public static object getDefault(byte type)
    {
        return handlers[type].getDefault();
    }

    /// <summary>
    /// The name must exist in the schema. An unknown name gives index -1, and the array access
    /// throws.
    /// </summary>
    public void set(string propertyName, object newValue)
    {
        properties[pc.NameToIndex(propertyName)] = newValue;
    }

    public bool contains(string propertyName)
    {
        var index = pc.NameToIndex(propertyName);
        // NameToIndex returns -1 for names the schema lacks.
        return index >= 0;
    }

    /// <summary>
    /// Advances motion by one step, using only the properties the schema defines. The order
    /// matters: acceleration is added to velocity before drag scales it, and velocity moves
    /// position before targetPosition pulls it. Each rule reads related properties, so a schema
    /// with acceleration or drag also needs velocity, one with velocity needs position, and one
    /// with mapRadiusDecay needs mapRadius. The method returns whether any rule ran.
    /// </summary>
    public bool applyDefaultRules()
    {
        var anyRulesApplied = false;
        if (contains("acceleration"))
        {
            set("velocity", getVector2("velocity") + getVector2("acceleration"));
            anyRulesApplied = true;
        }

        if (contains("mapRadiusDecay"))
        {
            set("mapRadius", getFloat("mapRadius") - getFloat("mapRadiusDecay"));
            anyRulesApplied = true;
        }
        if (contains("drag"))
        {
            set("velocity", getVector2("velocity") * getFloat("drag"));
            anyRulesApplied = true;
        }
        if (contains("velocity"))
        {
            set("position", getVector2("position") + getVector2("velocity"));
            anyRulesApplied = true;
        }
        if (contains("targetPosition"))
        {
            // For example, from (0, 0) toward (3, 4) the distance is 5, so sqrMagnitude is 25.
            // With moveSpeed 2, 25 is not below 4, and position becomes (1.2, 1.6). With moveSpeed
            // 6, 25 is below 36, so position snaps to the target.
            Vector2 target = getVector2("targetPosition");
            Vector2 difference = target - getVector2("position");
            float moveSpeed = getFloat("moveSpeed");
            if (difference.sqrMagnitude < moveSpeed * moveSpeed)
            {
                set("position", target);
            }
            else
            {
                set("position", getVector2("position") + difference.normalized * moveSpeed);
            }
            anyRulesApplied = true;
        }
        return anyRulesApplied;
    }

    /// <summary>
    /// Reads one presence bit per property, in schema order. A 1 bit is followed by that property's
    /// delta, while a 0 bit keeps the current value. The writer must use the same order and types,
    /// or every later read falls out of step.
    /// </summary>
    public void applyBitDeltas(BitBuffer bb)
    {
        for (int i = 0; i < properties.Length; i++)
        {
            var expectMoreData = bb.get();
            if (expectMoreData == 1)
            {
                properties[i] = handlers[pc.types[i]].ApplyDelta(bb, properties[i], pc.bitsNeeded[i]);
            }
        }
    }

    /// <summary>
    /// These helpers turn null into zero or empty. A boxed value of another type, such as an int in
    /// a float slot, throws InvalidCastException when unboxed.
    /// </summary>
    static bool booleanOrDefault(System.Object v)
    {
        return (v == null) ? false : (bool)v;
    }

    static byte byteOrDefault(System.Object v)
    {
        return (v == null) ? (byte)0 : (byte)v;
    }
    static short shortOrDefault(System.Object v)
    {
        return (v == null) ? (short)0 : (short)v;
    }
    static int intOrDefault(System.Object v)
    {
        return (v == null) ? 0 : (int)v;
    }
    static float floatOrDefault(System.Object v)
    {
        return (v == null) ? 0f : (float)v;
    }
    static Vector2 vector2OrDefault(System.Object v)
    {
        return (v == null) ? new Vector2(0f, 0f) : (Vector2)v;
    }

    /// <summary>
    /// An index of 0 selects x, and any other index selects y.
    /// </summary>
    static float vector2OrDefault(System.Object v, int index)
    {
        if (v == null)
        {
            return 0f;
        }
        var val = (Vector2)v;
        return index == 0 ? val.x : val.y;
    }

    static Vector3 vector3OrDefault(System.Object v)
    {
        return (v == null) ? new Vector3(0f, 0f, 0f) : (Vector3)v;
    }
    
    /// <summary>
    /// An index of 0 selects x and 1 selects y. Any other index selects z.
    /// </summary>
    static float vector3OrDefault(System.Object v, int index)
    {
        if (v == null)
        {
            return 0f;
        }
        var val = (Vector3)v;
        return index == 0 ? val.x : index == 1 ? val.y : val.z;
    }

    static string stringOrDefault(System.Object v)
    {
        return (v == null) ? string.Empty : (string)v;
    }

    static byte[] byteArrayOrDefault(System.Object v)
    {
        return (v == null) ? new byte[0] : (byte[])v;
    }

    static int[] intArrayOrDefault(System.Object v)
    {
        return (v == null) ? new int[0] : (int[])v;
    }

    static bool[] boolArrayOrDefault(System.Object v)
    {
        return (v == null) ? new bool[0] : (bool[])v;
    }

    /// <summary>
    /// Like most getters below, this indexes with NameToIndex directly, so the name must exist in
    /// the schema.
    /// </summary>
    public string getString(string propertyName)
    {
        return stringOrDefault(properties[pc.NameToIndex(propertyName)]);
    }

    public byte getByte(string propertyName)
    {
        return byteOrDefault(properties[pc.NameToIndex(propertyName)]);
    }

    public short getShort(string propertyName)
    {
        return shortOrDefault(properties[pc.NameToIndex(propertyName)]);
    }

    public int getInt(string propertyName)
    {
        return intOrDefault(properties[pc.NameToIndex(propertyName)]);
    }

    public float getFloat(string propertyName)
    {
        return floatOrDefault(properties[pc.NameToIndex(propertyName)]);
    }

    public Vector2 getVector2(string propertyName)
    {
        return vector2OrDefault(properties[pc.NameToIndex(propertyName)]);
    }

    /// <summary>
    /// The stored Vector2 becomes x and y, with z set to 0.
    /// </summary>
    public Vector3 getVector2AsVector3(string propertyName)
    {
        var val = vector2OrDefault(properties[pc.NameToIndex(propertyName)]);
        return new Vector3(val.x, val.y, 0f);
    }

    /// <summary>
    /// The argument named y is placed in the z component, and x and y come from the stored Vector2.
    /// </summary>
    public Vector3 getVector2AsVector3(string propertyName, float y)
    {
        var val = vector2OrDefault(properties[pc.NameToIndex(propertyName)]);
        return new Vector3(val.x, val.y, y);
    }

    public Vector3 getVector3(string propertyName)
    {
        return vector3OrDefault(properties[pc.NameToIndex(propertyName)]);
    }

    /// <summary>
    /// This is the only getter that accepts unknown names: a missing property reads as false.
    /// </summary>
    public bool getBoolean(string propertyName)
    {
        var index = pc.NameToIndex(propertyName);
        if (index == -1)
        {
            return false;
        }
        return booleanOrDefault(properties[index]);
    }

    public byte[] getByteArray(string propertyName)
    {
        return byteArrayOrDefault(properties[pc.NameToIndex(propertyName)]);
    }

    public int[] getIntArray(string propertyName)
    {
        return intArrayOrDefault(properties[pc.NameToIndex(propertyName)]);
    }

    public bool[] getBoolArray(string propertyName)
    {
        return boolArrayOrDefault(properties[pc.NameToIndex(propertyName)]);
    }
}
