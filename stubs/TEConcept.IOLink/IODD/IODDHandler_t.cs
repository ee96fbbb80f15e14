// Stand-in for the TEConcept.IOLink IODD interpreter library, which is not served.
// Reads the parts of an IODD XML file (or a standard-definitions file) that the callers use.
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using TEConcept.IOLink.IODD.Types;

namespace TEConcept.IOLink.IODD
{
    /// <summary>Parses IODD files.</summary>
    public static class IODDHandler_t
    {
        /// <summary>The last parsed file, re-read by SetNewLanguage.</summary>
        private static XDocument lastDocument;

        /// <summary>Gets or sets whether IODD-StandardDefinitions1.0.1 is loaded.</summary>
        public static bool IsStandard10Parsed { get; set; }

        /// <summary>Gets or sets whether IODD-StandardDefinitions1.1 is loaded.</summary>
        public static bool IsStandard11Parsed { get; set; }

        /// <summary>Gets or sets whether IODD-StandardUnitDefinitions1.1 is loaded.</summary>
        public static bool IsStandardUnit11Parsed { get; set; }

        /// <summary>The standard definitions (variables and their texts, units) the IODD files refer to.</summary>
        internal static XDocument Standard10 { get; private set; }

        internal static XDocument Standard11 { get; private set; }

        internal static XDocument StandardUnit11 { get; private set; }

        /// <summary>Whether all three standard definition files are loaded.</summary>
        public static bool IsStandardDefinitionsLoaded()
        {
            return IsStandard10Parsed && IsStandard11Parsed && IsStandardUnit11Parsed;
        }

        /// <summary>Loads the standard definition files; a file that can't be read stays not loaded.</summary>
        public static void ParseStandardDefinition(string standard11Path, string standard10Path, string standardUnit11Path)
        {
            Standard11 = Load(standard11Path);
            Standard10 = Load(standard10Path);
            StandardUnit11 = Load(standardUnit11Path);
            IsStandard11Parsed = Standard11 != null;
            IsStandard10Parsed = Standard10 != null;
            IsStandardUnit11Parsed = StandardUnit11 != null;
        }

        private static XDocument Load(string path)
        {
            try
            {
                return XDocument.Load(path);
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return null;
            }
        }

        /// <summary>Parses an IODD file with English texts. errorText is empty on success.</summary>
        public static IOLinkDeviceDescription_t Parse(string path, out string errorText)
        {
            try
            {
                lastDocument = XDocument.Load(path);
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                errorText = ex.Message;
                return null;
            }
            errorText = string.Empty;
            return new IOLinkDeviceDescription_t(lastDocument.Root, "en");
        }

        /// <summary>Gives the last parsed file again with the texts of the language.</summary>
        public static IOLinkDeviceDescription_t SetNewLanguage(string language, out string errorText)
        {
            if (lastDocument == null)
            {
                errorText = "No IODD has been parsed.";
                return null;
            }
            errorText = string.Empty;
            return new IOLinkDeviceDescription_t(lastDocument.Root, language);
        }
    }
}
