// Stand-in for the TEConcept.IOLink IODD interpreter library, which is not served.
// Variables, process data, conditions, display formats, user roles and languages of an IODD.
using System;
using System.Collections.Generic;
using System.Linq;
using TEConcept.IOLink.IODD.Datatypes;

namespace TEConcept.IOLink.IODD.Types
{
    /// <summary>The user roles of the IODD role menu sets.</summary>
    public enum UserRole
    {
        Observer,
        Maintenance,
        Specialist,
    }

    /// <summary>A variable of the VariableCollection (or a standard variable it refers to).</summary>
    [Serializable]
    public class Variable_t
    {
        public ushort Index { get; set; }
        internal string AccessRights { get; set; }
        internal string DefaultValue { get; set; }
        internal Datatype_t Datatype { get; set; }
        internal Text_t Name { get; set; }
    }

    /// <summary>The condition of a menu reference: shown when the variable (item) has the value.</summary>
    [Serializable]
    public class Condition_t
    {
        public Variable_t Variable { get; set; }
        public RecordItem_t RecordItem { get; set; }
        public string Value { get; set; }
    }

    /// <summary>Display format "Dec.n" of a variable reference.</summary>
    [Serializable]
    public class DisplayFormat_t
    {
        public int DecimalPrecision { get; set; }
    }

    /// <summary>The input or output part of a process data.</summary>
    [Serializable]
    public class ProcessDataInOut_t
    {
        public Datatype_t Datatype { get; set; }
        internal int BitLength { get; set; }
    }

    /// <summary>A process data.</summary>
    [Serializable]
    public class ProcessData_t
    {
        public ProcessDataInOut_t ProcessDataIn { get; set; }
        public ProcessDataInOut_t ProcessDataOut { get; set; }
    }

    /// <summary>The process data of the device.</summary>
    [Serializable]
    public class ProcessDataCollection_t
    {
        public List<ProcessData_t> Items { get; } = new List<ProcessData_t>();

        /// <summary>Length in bytes of the first process data input, 0 when there is none.</summary>
        public ushort GetProcessDataInLength()
        {
            return ByteLength(Items.FirstOrDefault(p => p.ProcessDataIn != null)?.ProcessDataIn);
        }

        /// <summary>Length in bytes of the first process data output, 0 when there is none.</summary>
        public ushort GetProcessDataOutLength()
        {
            return ByteLength(Items.FirstOrDefault(p => p.ProcessDataOut != null)?.ProcessDataOut);
        }

        private static ushort ByteLength(ProcessDataInOut_t data)
        {
            return (ushort)(((data?.BitLength ?? 0) + 7) / 8);
        }
    }

    /// <summary>A language of the ExternalTextCollection.</summary>
    [Serializable]
    public class Language_t
    {
        public string Language { get; set; }
    }

    /// <summary>The languages of the last parsed file (the primary language first).</summary>
    [Serializable]
    public class ExternalTextCollection_t
    {
        public List<Language_t> Languages { get; } = new List<Language_t>();
    }
}
