/*
 * Holds one IO-Link device description with its per-language copies, image directory and source
 * file name, and makes it serializable by DataContract. Key joins vendor id, device id and
 * document version. Key is not a data member, so the constructor sets it and OnDeserialized
 * rebuilds it after loading. GetKnownTypes supplies the serializer with the description library's
 * types.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Serialization;

using TEConcept.IOLink.IODD;
using TEConcept.IOLink.IODD.Types;

namespace BelriNor.Model.Managers
{
    [Serializable]
    [DataContract(IsReference = true)]
    [KnownType("GetKnownTypes")]
    public class IODDInfo
    {
        [DataMember]
        public Dictionary<string, IOLinkDeviceDescription_t> EachLanguageDescriptions { get; private set; } = new Dictionary<string, IOLinkDeviceDescription_t>();

        public IODDInfo(IOLinkDeviceDescription_t description)
        {
            CurrentDescription = description;
            // For vendor 310, device 5 and version V1.0, the key is 310-5-V1.0.
            Key = $"{CurrentDescription.DeviceIdentity.VendorId}-{CurrentDescription.DeviceIdentity.DeviceId}-{CurrentDescription.DocumentInfo.Version}";
        }

        public string Key { get; private set; }

        [DataMember]
        public IOLinkDeviceDescription_t CurrentDescription { get; set; }

        /// <summary>
        /// IODDに画像ファイル情報が記載されていないとき、画像ファイルが存在するディレクトリ名はここに記入する
        /// </summary>
        [DataMember]
        public string ImageFileDirectoryName { get; set; }

        /// <summary>
        /// IODD Packageの元のファイル名
        /// </summary>
        [DataMember]
        public string FileName { get; set; }

        private static Type[] GetKnownTypes()
        {
            // The library is the one already loaded for the description types, so the registered
            // types match those in the graph.
            var assembly = typeof(IOLinkDeviceDescription_t).Assembly;

            List<Type> serializableTypes = new List<Type>();

            // Every type marked serializable in that assembly is registered, whether or not a
            // given graph uses it.
            foreach (var t in assembly.GetTypes())
            {
                if (t.IsSerializable)
                {
                    serializableTypes.Add(t);
                }
            }

            // RegexOptions lives in a different assembly, so the scan above does not pick it up
            // and it is added by hand.
            serializableTypes.Add(typeof(System.Text.RegularExpressions.RegexOptions));

            return serializableTypes.ToArray();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Key = $"{CurrentDescription.DeviceIdentity.VendorId}-{CurrentDescription.DeviceIdentity.DeviceId}-{CurrentDescription.DocumentInfo.Version}";
        }
    }

    public class PollingEventArgs
    {
        public bool Running { get; set; }
    }
}
