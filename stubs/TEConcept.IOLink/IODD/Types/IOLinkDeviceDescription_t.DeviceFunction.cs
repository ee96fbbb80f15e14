// Stand-in for the TEConcept.IOLink IODD interpreter library, which is not served.
// The device function of an IODD file: datatypes, variables (own and standard), process data,
// and the menus of each user role, read once when the file is parsed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using TEConcept.IOLink.IODD.Datatypes;
using TEConcept.IOLink.IODD.Models;

namespace TEConcept.IOLink.IODD.Types
{
    public partial class IOLinkDeviceDescription_t
    {
        private static readonly XName XsiType = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "type";

        /// <summary>The top-level menus of each role.</summary>
        private readonly Dictionary<UserRole, List<TopLevelMenuModel_t>> roleMenus = new Dictionary<UserRole, List<TopLevelMenuModel_t>>();

        // Used while the file is read.
        [NonSerialized]
        private Dictionary<string, XElement> datatypes;
        [NonSerialized]
        private Dictionary<string, XElement> menus;
        [NonSerialized]
        private Dictionary<string, Variable_t> variables;

        /// <summary>The languages of the last parsed file.</summary>
        public static ExternalTextCollection_t ExternalTextCollection { get; private set; }

        /// <summary>Vendor and device identity (the same as DeviceIdentity).</summary>
        public DeviceIdentity_t DeviceBasicInfo
        {
            get { return DeviceIdentity; }
        }

        public ProcessDataCollection_t ProcessDataCollection { get; } = new ProcessDataCollection_t();

        /// <summary>The event with the code, or null.</summary>
        public Event_t GetEvent(ushort code)
        {
            return EventCollection?.GetEvent(code);
        }

        /// <summary>The top-level menus of the role menu set of the role (empty when the file has none).</summary>
        public List<TopLevelMenuModel_t> BuildMenuRole(UserRole role)
        {
            List<TopLevelMenuModel_t> list;
            return roleMenus.TryGetValue(role, out list) ? list : new List<TopLevelMenuModel_t>();
        }

        private void ReadDeviceFunction(XElement root, XElement standard)
        {
            var languages = new ExternalTextCollection_t();
            foreach (var set in All(root, "PrimaryLanguage").Concat(All(root, "Language")))
            {
                languages.Languages.Add(new Language_t { Language = (string)set.Attribute(XNamespace.Xml + "lang") });
            }
            ExternalTextCollection = languages;

            datatypes = new Dictionary<string, XElement>();
            foreach (var element in (standard == null ? All(root, "Datatype") : All(standard, "Datatype").Concat(All(root, "Datatype"))).Where(e => e.Attribute("id") != null))
            {
                datatypes[(string)element.Attribute("id")] = element;
            }

            variables = new Dictionary<string, Variable_t>();
            foreach (var element in All(root, "Variable").Concat(All(root, "StdVariableRef")))
            {
                var definition = element.Name.LocalName == "Variable" ? element
                    : standard == null ? null : All(standard, "Variable").FirstOrDefault(v => (string)v.Attribute("id") == (string)element.Attribute("id"));
                if (definition == null)
                {
                    continue;
                }
                var variable = new Variable_t
                {
                    Index = (ushort)((uint?)definition.Attribute("index") ?? 0),
                    AccessRights = (string)definition.Attribute("accessRights"),
                    DefaultValue = (string)element.Attribute("defaultValue") ?? (string)definition.Attribute("defaultValue"),
                    Datatype = ReadDatatype(definition),
                    Name = Text(Child(definition, "Name")),
                };
                foreach (var info in Children(definition, "RecordItemInfo"))
                {
                    var item = (variable.Datatype as Record_t)?.RecordItems.FirstOrDefault(r => r.Subindex == (uint?)info.Attribute("subindex"));
                    if (item != null)
                    {
                        item.DefaultValue = (string)info.Attribute("defaultValue");
                    }
                }
                variables[(string)element.Attribute("id") ?? string.Empty] = variable;
            }

            foreach (var element in All(root, "ProcessData"))
            {
                ProcessDataCollection.Items.Add(new ProcessData_t
                {
                    ProcessDataIn = ReadProcessData(Child(element, "ProcessDataIn")),
                    ProcessDataOut = ReadProcessData(Child(element, "ProcessDataOut")),
                });
            }

            menus = new Dictionary<string, XElement>();
            foreach (var element in All(root, "Menu"))
            {
                menus[(string)element.Attribute("id") ?? string.Empty] = element;
            }
            foreach (UserRole role in Enum.GetValues(typeof(UserRole)))
            {
                var list = new List<TopLevelMenuModel_t>();
                var set = Find(root, role + "RoleMenuSet");
                foreach (var entry in set?.Elements() ?? Enumerable.Empty<XElement>())
                {
                    // IdentificationMenu, ParameterMenu, ObservationMenu, DiagnosisMenu
                    var menu = ReadMenu((string)entry.Attribute("menuId"), null);
                    if (menu != null)
                    {
                        list.Add(new TopLevelMenuModel_t { MenuModel = menu, Name = new Text_t { Value = entry.Name.LocalName.Replace("Menu", string.Empty) }, Children = menu.Children });
                    }
                }
                roleMenus[role] = list;
            }
            datatypes = null;
            menus = null;
            variables = null;
        }

        private ProcessDataInOut_t ReadProcessData(XElement element)
        {
            return element == null ? null : new ProcessDataInOut_t { BitLength = (int?)element.Attribute("bitLength") ?? 0, Datatype = ReadDatatype(element) };
        }

        /// <summary>The datatype an element holds (Datatype, SimpleDatatype or DatatypeRef), or null.</summary>
        private Datatype_t ReadDatatype(XElement holder)
        {
            var element = Child(holder, "Datatype") ?? Child(holder, "SimpleDatatype");
            var reference = Child(holder, "DatatypeRef");
            if (element == null && reference != null)
            {
                datatypes.TryGetValue((string)reference.Attribute("datatypeId") ?? string.Empty, out element);
            }
            if (element == null)
            {
                return null;
            }

            var type = (string)element.Attribute(XsiType) ?? string.Empty;
            Datatype_t datatype;
            switch (type.Substring(type.IndexOf(':') + 1))
            {
                case "BooleanT":
                    datatype = new Boolean_t();
                    break;
                case "IntegerT":
                    datatype = new Integer_t { BitLength = (int?)element.Attribute("bitLength") ?? 0 };
                    break;
                case "UIntegerT":
                    datatype = new UInteger_t { BitLength = (int?)element.Attribute("bitLength") ?? 0 };
                    break;
                case "Float32T":
                    datatype = new Float32_t();
                    break;
                case "StringT":
                    datatype = new String_t { FixedLength = (int?)element.Attribute("fixedLength") ?? 0 };
                    break;
                case "OctetStringT":
                    datatype = new OctetString_t { FixedLength = (int?)element.Attribute("fixedLength") ?? 0 };
                    break;
                case "TimeT":
                    datatype = new Time_t();
                    break;
                case "TimeSpanT":
                    datatype = new TimeSpan_t();
                    break;
                case "RecordT":
                    var record = new Record_t();
                    foreach (var item in Children(element, "RecordItem"))
                    {
                        record.RecordItems.Add(new RecordItem_t
                        {
                            Subindex = (byte)((uint?)item.Attribute("subindex") ?? 0),
                            BitOffset = (ushort)((uint?)item.Attribute("bitOffset") ?? 0),
                            SimpleDatatype = ReadDatatype(item),
                            Name = Text(Child(item, "Name")),
                        });
                    }
                    datatype = record;
                    break;
                case "ArrayT":
                    var array = new Array_t();
                    var itemType = ReadDatatype(element);
                    for (int i = 1; i <= ((int?)element.Attribute("count") ?? 0); i++)
                    {
                        array.Items.Add(new ArrayItem_t { Subindex = (byte)i, SimpleDatatype = itemType });
                    }
                    datatype = array;
                    break;
                default:
                    return null;
            }
            foreach (var value in Children(element, "SingleValue"))
            {
                datatype.SingleValues.Add(new SingleValue_t { Value = (string)value.Attribute("value"), Name = Text(Child(value, "Name")) });
            }
            foreach (var range in Children(element, "ValueRange"))
            {
                datatype.ValueRanges.Add(new ValueRange_t { LowerValue = (string)range.Attribute("lowerValue"), UpperValue = (string)range.Attribute("upperValue") });
            }
            return datatype;
        }

        /// <summary>The menu with the id and its references, or null when there is none.</summary>
        private MenuModel_t ReadMenu(string id, Condition_t condition)
        {
            XElement element;
            if (id == null || !menus.TryGetValue(id, out element))
            {
                return null;
            }
            var menu = new MenuModel_t { Name = Text(Child(element, "Name")), Condition = condition };
            foreach (var reference in element.Elements())
            {
                Variable_t variable;
                variables.TryGetValue((string)reference.Attribute("variableId") ?? string.Empty, out variable);
                switch (reference.Name.LocalName)
                {
                    case "MenuRef":
                        var child = ReadMenu((string)reference.Attribute("menuId"), ReadCondition(Child(reference, "Condition")));
                        if (child != null)
                        {
                            menu.Children.Add(child);
                        }
                        break;
                    case "VariableRef" when variable != null:
                        var buttons = Children(reference, "Button").ToList();
                        foreach (var button in buttons)
                        {
                            menu.Children.Add(new ButtonModel_t { Index = variable.Index, Name = Text(Child(button, "Description")) ?? variable.Name });
                        }
                        if (buttons.Count == 0)
                        {
                            menu.Children.Add(ReadParameter(new VariableModel_t(), reference, variable, variable.Datatype, variable.DefaultValue, 0, variable.Name));
                        }
                        break;
                    case "RecordItemRef" when variable != null:
                        var item = (variable.Datatype as Record_t)?.RecordItems.FirstOrDefault(r => r.Subindex == (uint?)reference.Attribute("subindex"));
                        if (item != null)
                        {
                            menu.Children.Add(ReadParameter(new RecordItemModel_t(), reference, variable, item.SimpleDatatype, item.DefaultValue, item.Subindex, item.Name));
                        }
                        break;
                }
            }
            return menu;
        }

        /// <summary>A parameter of the variable; a whole record or array variable gets its items as children.</summary>
        private AbstractParameterBase_t ReadParameter(AbstractParameterBase_t model, XElement reference, Variable_t variable, Datatype_t datatype, string value, byte subindex, Text_t name)
        {
            model.Index = variable.Index;
            model.Subindex = subindex;
            model.Datatype = datatype;
            model.Value = value;
            model.Name = name;
            model.AccessRights = (string)reference?.Attribute("accessRightRestriction") ?? variable.AccessRights;
            var format = (string)reference?.Attribute("displayFormat");
            if (format != null)
            {
                model.DisplayFormat = new DisplayFormat_t { DecimalPrecision = format.StartsWith("Dec.") ? int.Parse(format.Substring(4), CultureInfo.InvariantCulture) : 0 };
            }
            model.Gradient = (decimal?)(double?)reference?.Attribute("gradient") ?? 1;
            model.Offset = (decimal?)(double?)reference?.Attribute("offset") ?? 0;
            model.Unit = Unit((string)reference?.Attribute("unitCode"));
            if (model is VariableModel_t)
            {
                foreach (var item in (datatype as Record_t)?.RecordItems ?? new List<RecordItem_t>())
                {
                    model.Children.Add(ReadParameter(new RecordItemModel_t(), null, variable, item.SimpleDatatype, item.DefaultValue, item.Subindex, item.Name));
                }
                foreach (var item in (datatype as Array_t)?.Items ?? new List<ArrayItem_t>())
                {
                    model.Children.Add(ReadParameter(new ArrayItemModel_t(), null, variable, item.SimpleDatatype, null, item.Subindex, new Text_t { Value = $"{name?.Value}[{item.Subindex}]" }));
                }
            }
            return model;
        }

        private Condition_t ReadCondition(XElement element)
        {
            if (element == null)
            {
                return null;
            }
            Variable_t variable;
            variables.TryGetValue((string)element.Attribute("variableId") ?? string.Empty, out variable);
            var subindex = (uint?)element.Attribute("subindex");
            return new Condition_t
            {
                Variable = variable,
                RecordItem = subindex == null ? null : (variable?.Datatype as Record_t)?.RecordItems.FirstOrDefault(r => r.Subindex == subindex),
                Value = (string)element.Attribute("value"),
            };
        }

        /// <summary>The abbreviation of a unit code from the standard unit definitions, or null.</summary>
        private static string Unit(string code)
        {
            var unit = code == null ? null : IODDHandler_t.StandardUnit11?.Root.Descendants().FirstOrDefault(e => e.Name.LocalName == "Unit" && (string)e.Attribute("code") == code);
            return (string)unit?.Attribute("abbr");
        }

        private static XElement Child(XElement parent, string name)
        {
            return Children(parent, name).FirstOrDefault();
        }

        private static IEnumerable<XElement> Children(XElement parent, string name)
        {
            return parent.Elements().Where(e => e.Name.LocalName == name);
        }
    }
}
