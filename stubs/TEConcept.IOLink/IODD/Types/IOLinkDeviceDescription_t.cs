// Stand-in for the TEConcept.IOLink IODD interpreter library, which is not served.
// The description of one IODD file: identity, variants, events and error types, with texts
// taken from ExternalTextCollection in one language (the primary language where it has none).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace TEConcept.IOLink.IODD.Types
{
    /// <summary>A text of the ExternalTextCollection.</summary>
    [Serializable]
    public class Text_t
    {
        public string Value { get; set; }
    }

    /// <summary>DocumentInfo of the file.</summary>
    [Serializable]
    public class DocumentInfo_t
    {
        public DateTime ReleaseDate { get; set; }
        public string Version { get; set; }
    }

    /// <summary>One product of the device.</summary>
    [Serializable]
    public class DeviceVariant_t
    {
        public string ProductId { get; set; }
        public string DeviceIcon { get; set; }
        public string DeviceSymbol { get; set; }
        public Text_t Name { get; set; }
        public Text_t Description { get; set; }
    }

    /// <summary>The products of the device.</summary>
    [Serializable]
    public class DeviceVariantCollection_t
    {
        public List<DeviceVariant_t> DeviceVariants { get; set; } = new List<DeviceVariant_t>();
    }

    /// <summary>Vendor and device identity.</summary>
    [Serializable]
    public class DeviceIdentity_t
    {
        public ushort VendorId { get; set; }
        public uint DeviceId { get; set; }
        public string VendorName { get; set; }
        public Text_t VendorText { get; set; }
        public Text_t VendorUrl { get; set; }
        public string VendorLogo { get; set; }
        public Text_t DeviceName { get; set; }
        public Text_t DeviceFamily { get; set; }
        public DeviceVariantCollection_t DeviceVariantCollection { get; set; } = new DeviceVariantCollection_t();
    }

    /// <summary>Communication profile.</summary>
    [Serializable]
    public class CommNetworkProfile_t
    {
        public IODDVersion IoLinkRevision { get; set; }
    }

    /// <summary>A device event.</summary>
    [Serializable]
    public class Event_t
    {
        public ushort Code { get; set; }
        public Text_t Name { get; set; }
    }

    /// <summary>The device events.</summary>
    [Serializable]
    public class EventCollection_t
    {
        public List<Event_t> Events { get; } = new List<Event_t>();

        /// <summary>The event with the code, or null.</summary>
        public Event_t GetEvent(ushort code)
        {
            return Events.FirstOrDefault(e => e.Code == code);
        }
    }

    /// <summary>An ISDU error type.</summary>
    [Serializable]
    public class ErrorType_t
    {
        public ushort Code { get; set; }
        public ushort AdditionalCode { get; set; }
        public Text_t Name { get; set; }
    }

    /// <summary>The error types with a name (StdErrorTypeRef entries are left to the standard definitions).</summary>
    [Serializable]
    public class ErrorTypeCollection_t
    {
        public List<ErrorType_t> ErrorTypes { get; } = new List<ErrorType_t>();

        /// <summary>The error type with the codes, or null.</summary>
        public ErrorType_t GetErrorType(ushort code, ushort additionalCode)
        {
            return ErrorTypes.FirstOrDefault(e => e.Code == code && e.AdditionalCode == additionalCode);
        }
    }

    /// <summary>The description read from one IODD file.</summary>
    [Serializable]
    public partial class IOLinkDeviceDescription_t
    {
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public DocumentInfo_t DocumentInfo { get; set; }
        public DeviceIdentity_t DeviceIdentity { get; set; }
        public CommNetworkProfile_t CommNetworkProfile { get; set; }
        public EventCollection_t EventCollection { get; set; }
        public ErrorTypeCollection_t ErrorCollection { get; set; }

        internal IOLinkDeviceDescription_t(XElement root, string language)
        {
            // The texts of the standard definitions of the file's revision come first, then its own.
            var standard = ((string)Find(root, "CommNetworkProfile")?.Attribute("iolinkRevision") == "V1.0" ? IODDHandler_t.Standard10 : IODDHandler_t.Standard11)?.Root;
            if (standard != null)
            {
                AddTexts(standard, language);
            }
            AddTexts(root, language);

            var documentInfo = Find(root, "DocumentInfo");
            if (documentInfo != null)
            {
                DocumentInfo = new DocumentInfo_t
                {
                    ReleaseDate = DateTime.Parse((string)documentInfo.Attribute("releaseDate"), CultureInfo.InvariantCulture),
                    Version = (string)documentInfo.Attribute("version"),
                };
            }

            var identity = Find(root, "DeviceIdentity");
            if (identity != null)
            {
                DeviceIdentity = new DeviceIdentity_t
                {
                    VendorId = (ushort)(uint)identity.Attribute("vendorId"),
                    DeviceId = (uint)identity.Attribute("deviceId"),
                    VendorName = (string)identity.Attribute("vendorName"),
                    VendorText = Text(Find(identity, "VendorText")),
                    VendorUrl = Text(Find(identity, "VendorUrl")),
                    VendorLogo = (string)Find(identity, "VendorLogo")?.Attribute("name"),
                    DeviceName = Text(Find(identity, "DeviceName")),
                    DeviceFamily = Text(Find(identity, "DeviceFamily")),
                };
                foreach (var variant in All(identity, "DeviceVariant"))
                {
                    DeviceIdentity.DeviceVariantCollection.DeviceVariants.Add(new DeviceVariant_t
                    {
                        ProductId = (string)variant.Attribute("productId"),
                        DeviceIcon = (string)variant.Attribute("deviceIcon"),
                        DeviceSymbol = (string)variant.Attribute("deviceSymbol"),
                        Name = Text(Find(variant, "Name")),
                        Description = Text(Find(variant, "Description")),
                    });
                }
            }

            var profile = Find(root, "CommNetworkProfile");
            if (profile != null)
            {
                CommNetworkProfile = new CommNetworkProfile_t
                {
                    IoLinkRevision = (string)profile.Attribute("iolinkRevision") == "V1.0" ? IODDVersion.IODD10 : IODDVersion.IODD11,
                };
            }

            var events = Find(root, "EventCollection");
            if (events != null)
            {
                EventCollection = new EventCollection_t();
                foreach (var e in All(events, "Event"))
                {
                    EventCollection.Events.Add(new Event_t { Code = (ushort)(uint)e.Attribute("code"), Name = Text(Find(e, "Name")) });
                }
            }

            var errors = Find(root, "ErrorTypeCollection");
            if (errors != null)
            {
                ErrorCollection = new ErrorTypeCollection_t();
                foreach (var e in All(errors, "ErrorType"))
                {
                    ErrorCollection.ErrorTypes.Add(new ErrorType_t
                    {
                        Code = (ushort)(uint)e.Attribute("code"),
                        AdditionalCode = (ushort)(uint)e.Attribute("additionalCode"),
                        Name = Text(Find(e, "Name")),
                    });
                }
            }

            ReadDeviceFunction(root, standard);
        }

        /// <summary>Reads the texts of the primary language; the chosen language overwrites the texts it has.</summary>
        private void AddTexts(XElement root, string language)
        {
            var textCollection = Find(root, "ExternalTextCollection");
            if (textCollection != null)
            {
                var sets = textCollection.Elements().Where(e => e.Name.LocalName == "PrimaryLanguage")
                    .Concat(textCollection.Elements().Where(e => e.Name.LocalName == "Language" && (string)e.Attribute(XNamespace.Xml + "lang") == language));
                foreach (var text in sets.SelectMany(s => s.Elements().Where(e => e.Name.LocalName == "Text")))
                {
                    texts[(string)text.Attribute("id")] = (string)text.Attribute("value");
                }
            }
        }

        private static XElement Find(XElement parent, string name)
        {
            return All(parent, name).FirstOrDefault();
        }

        private static IEnumerable<XElement> All(XElement parent, string name)
        {
            return parent.Descendants().Where(e => e.Name.LocalName == name);
        }

        /// <summary>The text an element names by textId; null when there is no element.</summary>
        private Text_t Text(XElement element)
        {
            if (element == null)
            {
                return null;
            }
            string value;
            texts.TryGetValue((string)element.Attribute("textId") ?? string.Empty, out value);
            return new Text_t { Value = value };
        }
    }
}
