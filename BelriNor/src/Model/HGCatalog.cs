/*
 * Declares fixed model-name strings as constants and a ModelName data member with a private
 * setter, so outside code can read it but not assign it, while data-contract deserialization can
 * still fill it.
 */
using System;
using System.Runtime.Serialization;

namespace BelriNor.Model
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class HGCatalog
    {
        public const string ScHg1485Name = "SC-HG1-485";
        public const string ScHg1UsbName = "SC-HG1-USB";
        public const string HGTC101Name = "HG-TC101";
        public const string HGTC101PName = "HG-TC101-P";
        public const string HGTC111Name = "HG-TC111";
        public const string HGTC111PName = "HG-TC111-P";
        public const string HGTC113Name = "HG-TC113";

        /// <summary>
        /// 機番
        /// </summary>
        [DataMember]
        public string ModelName { get; private set; }
    }
}
