/*
 * Describes one entity schema. Parallel arrays give each property's type code, bit width, name and
 * default value. The constructor builds a map from name to position, and the lookups below use it.
 */
using System.Collections.Generic;
using UnityEngine;

public class PropertyClassification
{
    public short index;
    public byte[] types;
    public byte[] bitsNeeded;
    public string[] propertyNames;
    public object[] defaultValues;
    public string entityName;


    private Dictionary<string, int> configMap = new Dictionary<string, int>();

    public PropertyClassification(short index, byte[] types, byte[] bitsNeeded, string[] propertyNames, string entityName, object[] defaultValues)
    {
        this.index = index;
        this.types = types;
        this.bitsNeeded = bitsNeeded;
        this.propertyNames = propertyNames;
        this.entityName = entityName;
        this.defaultValues = defaultValues;
        for (int i = 0; i < propertyNames.Length; i++)
        {
            // Properties indexes types, bitsNeeded and defaultValues by these positions, so the
            // arrays must line up with propertyNames. A repeated name makes Dictionary.Add throw
            // ArgumentException.
            configMap.Add(propertyNames[i], i);
        }
    }

    public int NameToIndex(string s)
    {
        int i;
        if (configMap.TryGetValue(s, out i))
        {
            return i;
        }
        // -1 marks an unknown name, and callers such as Properties.contains test for it.
        return -1;
    }

    public object get(string s)
    {
        int i;
        if (configMap.TryGetValue(s, out i))
        {
            // Returns the schema's default for the name, not any live value, and null for an
            // unknown name.
            return defaultValues[i];
        }
        return null;
    }
}
