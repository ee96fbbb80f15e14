// Stand-in for the TEConcept.IOLink IODD interpreter library, which is not served.
// The IODD datatypes (Datatype, SimpleDatatype or DatatypeRef elements) with their single values and ranges.
using System;
using System.Collections.Generic;
using TEConcept.IOLink.IODD.Types;

namespace TEConcept.IOLink.IODD.Datatypes
{
    /// <summary>A named value of a datatype.</summary>
    [Serializable]
    public class SingleValue_t
    {
        public string Value { get; set; }
        public Text_t Name { get; set; }
    }

    /// <summary>A range of allowed values.</summary>
    [Serializable]
    public class ValueRange_t
    {
        public string LowerValue { get; set; }
        public string UpperValue { get; set; }
    }

    /// <summary>Base of all datatypes.</summary>
    [Serializable]
    public abstract class Datatype_t
    {
        public List<SingleValue_t> SingleValues { get; } = new List<SingleValue_t>();

        internal List<ValueRange_t> ValueRanges { get; } = new List<ValueRange_t>();

        /// <summary>The named values of the datatype.</summary>
        public List<SingleValue_t> GetSingleValues()
        {
            return SingleValues;
        }

        /// <summary>The value ranges of the datatype.</summary>
        public List<ValueRange_t> GetValueRanges()
        {
            return ValueRanges;
        }
    }

    [Serializable]
    public class Boolean_t : Datatype_t
    {
    }

    [Serializable]
    public class Integer_t : Datatype_t
    {
        public int BitLength { get; set; }
    }

    [Serializable]
    public class UInteger_t : Datatype_t
    {
        public int BitLength { get; set; }
    }

    [Serializable]
    public class Float32_t : Datatype_t
    {
    }

    [Serializable]
    public class String_t : Datatype_t
    {
        public int FixedLength { get; set; }
    }

    [Serializable]
    public class OctetString_t : Datatype_t
    {
        public int FixedLength { get; set; }
    }

    [Serializable]
    public class Time_t : Datatype_t
    {
    }

    [Serializable]
    public class TimeSpan_t : Datatype_t
    {
    }

    /// <summary>One item of a record.</summary>
    [Serializable]
    public class RecordItem_t
    {
        public byte Subindex { get; set; }
        public ushort BitOffset { get; set; }
        public Datatype_t SimpleDatatype { get; set; }
        public Text_t Name { get; set; }

        /// <summary>The default the variable gives the item (RecordItemInfo), or null.</summary>
        internal string DefaultValue { get; set; }
    }

    [Serializable]
    public class Record_t : Datatype_t
    {
        public List<RecordItem_t> RecordItems { get; } = new List<RecordItem_t>();
    }

    /// <summary>One element of an array (subindex 1..count).</summary>
    [Serializable]
    public class ArrayItem_t
    {
        public byte Subindex { get; set; }
        public Datatype_t SimpleDatatype { get; set; }
    }

    [Serializable]
    public class Array_t : Datatype_t
    {
        public List<ArrayItem_t> Items { get; } = new List<ArrayItem_t>();
    }
}
