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
