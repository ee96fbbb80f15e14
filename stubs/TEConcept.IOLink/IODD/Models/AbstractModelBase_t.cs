// Stand-in for the TEConcept.IOLink IODD interpreter library, which is not served.
// The menu tree of an IODD user interface: menus, variable/record item/array item references and buttons.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TEConcept.IOLink.IODD.Datatypes;
using TEConcept.IOLink.IODD.Types;

namespace TEConcept.IOLink.IODD.Models
{
    /// <summary>A node of the menu tree.</summary>
    [Serializable]
    public abstract class AbstractModelBase_t
    {
        internal Text_t Name { get; set; }

        internal List<AbstractModelBase_t> Children { get; set; } = new List<AbstractModelBase_t>();

        /// <summary>The display name.</summary>
        public virtual string GetName()
        {
            return Name?.Value ?? string.Empty;
        }

        /// <summary>The child nodes.</summary>
        public List<AbstractModelBase_t> Childs()
        {
            return Children;
        }
    }

    /// <summary>A menu, with the condition of the reference that shows it.</summary>
    [Serializable]
    public class MenuModel_t : AbstractModelBase_t
    {
        public Condition_t Condition { get; set; }
    }

    /// <summary>A menu of a role menu set (Identification, Parameter, Observation, Diagnosis).</summary>
    [Serializable]
    public class TopLevelMenuModel_t : AbstractModelBase_t
    {
        public MenuModel_t MenuModel { get; set; }

        public override string GetName()
        {
            return MenuModel.GetName() == string.Empty ? base.GetName() : MenuModel.GetName();
        }
    }

    /// <summary>A button that writes a value to a variable.</summary>
    [Serializable]
    public class ButtonModel_t : AbstractModelBase_t
    {
        public ushort Index { get; set; }
        public byte Subindex { get; set; }
    }

    /// <summary>Unit, display format and gradient of a variable reference.</summary>
    public interface IDisplayFormat
    {
        string GetUnit();

        DisplayFormat_t GetDisplayFormat();

        decimal GetGradient();
    }

    /// <summary>A reference to a value of the device (variable, record item or array item).</summary>
    [Serializable]
    public abstract class AbstractParameterBase_t : AbstractModelBase_t, IDisplayFormat
    {
        public ushort Index { get; set; }
        public byte Subindex { get; set; }
        internal Datatype_t Datatype { get; set; }
        internal string Value { get; set; }
        internal string AccessRights { get; set; }
        internal DisplayFormat_t DisplayFormat { get; set; }
        internal decimal Gradient { get; set; } = 1;
        internal decimal Offset { get; set; }
        internal string Unit { get; set; }

        public Datatype_t GetDatatype()
        {
            return Datatype;
        }

        /// <summary>The value (the default the IODD gives, empty when none).</summary>
        public string GetValue()
        {
            return Value ?? string.Empty;
        }

        /// <summary>The type name of the datatype.</summary>
        public string GetTypeInfo()
        {
            return Datatype?.GetType().Name;
        }

        /// <summary>"ro", "wo" or "rw".</summary>
        public string GetAccessRights()
        {
            return AccessRights;
        }

        public bool CanWrite()
        {
            return AccessRights != "ro";
        }

        /// <summary>The value scaled by gradient and offset, or the name of its single value.</summary>
        public string GetFormattedValue()
        {
            decimal number;
            if ((Gradient != 1 || Offset != 0 || DisplayFormat != null) && decimal.TryParse(GetValue(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                number = number * Gradient + Offset;
                return DisplayFormat == null ? number.ToString(CultureInfo.InvariantCulture) : number.ToString("F" + DisplayFormat.DecimalPrecision, CultureInfo.InvariantCulture);
            }
            return Datatype?.GetSingleValues().FirstOrDefault(s => s.Value == GetValue())?.Name?.Value ?? GetValue();
        }

        public string GetUnit()
        {
            return Unit ?? string.Empty;
        }

        public DisplayFormat_t GetDisplayFormat()
        {
            return DisplayFormat;
        }

        public decimal GetGradient()
        {
            return Gradient;
        }
    }

    /// <summary>A whole variable.</summary>
    [Serializable]
    public class VariableModel_t : AbstractParameterBase_t
    {
    }

    /// <summary>One item of a record variable.</summary>
    [Serializable]
    public class RecordItemModel_t : AbstractParameterBase_t
    {
    }

    /// <summary>One element of an array variable.</summary>
    [Serializable]
    public class ArrayItemModel_t : AbstractParameterBase_t
    {
    }
}
