using System;
using System.Runtime.Serialization;

namespace CommonUI.UserControls.PropertyGrid
{
    /// <summary>
    /// IO-Linkのパラメータの識別情報（Index、Subindex）
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    public class IOLinkIdentity
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="name">名前</param>
        /// <param name="index">Index</param>
        /// <param name="subindex">Subindex</param>
        /// <param name="flag">フラグ（呼び出し側はすべてfalse）</param>
        public IOLinkIdentity(string name, ushort index, byte subindex, bool flag)
        {
            Name = name;
            Index = index;
            Subindex = subindex;
            Flag = flag;
        }

        /// <summary>
        /// 名前
        /// </summary>
        [DataMember]
        public string Name { get; private set; }

        /// <summary>
        /// Index
        /// </summary>
        [DataMember]
        public ushort Index { get; private set; }

        /// <summary>
        /// Subindex
        /// </summary>
        [DataMember]
        public byte Subindex { get; private set; }

        /// <summary>
        /// フラグ
        /// </summary>
        [DataMember]
        public bool Flag { get; private set; }
    }
}
