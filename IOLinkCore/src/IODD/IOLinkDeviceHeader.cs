/*
 * Describes one IODD catalog entry: identity and display fields copied from the file, user state
 * such as favorite and recent use, and derived keys. Directory builds a relative vendor, device
 * and version path, and each of the three image properties loads its file from baseDirectory plus
 * that path on first access and caches the result. The cached images and baseDirectory are not
 * data members, so a deserialized header has no base directory until SetBaseDirectory is called,
 * and it loads its images again on demand.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.Serialization;
using TEConcept.IOLink.IODD.Types;
using IOLinkCore.Commons.Tools;

namespace IOLinkCore.IODD
{
    /// <summary>
    /// デバイスのカタログファイルヘッダ
    /// </summary>
    [Serializable]
    [DataContract(IsReference=true)]
    public class IOLinkDeviceHeader
    {
        /// <summary>
        /// Caches for the image properties; null means the image has not been loaded yet or the
        /// last load failed.
        /// </summary>
        private ImageSource deviceIconImage = null;
        private ImageSource deviceSymbolImage = null;
        private ImageSource vendorLogoImage = null;
        private string baseDirectory = null;

        /// <summary>
        /// Defaults to VERSION_1_0 when not set, and is part of both unique keys and of Directory.
        /// </summary>
        [DataMember]
        public IODDVersion IOLinkVersion { get; set; } = IODDVersion.VERSION_1_0;
		
        /// <summary>
        /// コンストラクタ
        /// </summary>
		public IOLinkDeviceHeader()
		{
		}

        /// <summary>
        /// Builds a placeholder header with only the identity fields set and IsDummy true; the
        /// display fields stay null.
        /// </summary>
        public IOLinkDeviceHeader(ushort vendorId, uint deviceId, string productId)
        {
            IsDummy = true;
            VendorId = vendorId;
            DeviceId = deviceId;
            ProductId = productId;
        }

        /// <summary>
        /// ファイル名
        /// </summary>
        [DataMember]
        public string FileName { get; set; }
        /// <summary>
        /// ファイルのリリース日
        /// </summary>
        [DataMember]
        public DateTime ReleaseDate { get; set; }
        /// <summary>
        /// ベンダーID
        /// </summary>
        [DataMember]
        public ushort VendorId { get; set; }
        /// <summary>
        /// デバイスID
        /// </summary>
        [DataMember]
        public uint DeviceId { get; set; }
        /// <summary>
        /// 製品ID
        /// </summary>
        [DataMember]
        public string ProductId  { get; set; }
        /// <summary>
        /// ベンダー名
        /// </summary>
        [DataMember]
        public string VendorName { get; set; }
        /// <summary>
        /// ベンダーテキスト
        /// </summary>
        [DataMember]
        public string VendorText { get; set; }
        /// <summary>
        /// ベンダーURL
        /// </summary>
        [DataMember]
        public string VendorUrl { get; set; }
        /// <summary>
        /// 製品ファミリー
        /// </summary>
        [DataMember]
        public string DeviceFamily { get; set; }
        /// <summary>
        /// デバイス名
        /// </summary>
        [DataMember]
        public string DeviceName { get; set; }
        /// <summary>
        /// デバイスアイコンファイル名
        /// </summary>
        [DataMember]
        public string DeviceIcon { get; set; }

        /// <summary>
        /// デバイスシンボルファイル名
        /// </summary>
        [DataMember]
        public string DeviceSymbol { get; set; }

        /// <summary>
        /// ベンダーロゴファイル名
        /// </summary>
        [DataMember]
        public string VendorIcon { get; set; }
        /// <summary>
        /// 製品名
        /// </summary>
        [DataMember]
        public string ProductName { get; set; }
        /// <summary>
        /// 説明
        /// </summary>
        [DataMember]
        public string Description { get; set; }
        /// <summary>
        /// IODDファイルの登録日
        /// </summary>
        [DataMember]
        public DateTime ImportedDate { get; set; }
        /// <summary>
        /// Favoriteフラグ
        /// </summary>
        [DataMember]
        public bool IsFavorite { get; set; }
        /// <summary>
        /// 最近使ったデバイス
        /// </summary>
        [DataMember]
        public DateTime RecentlyDate { get; set; }

        /// <summary>
        /// IODDファイルが無いダミー
        /// </summary>
        [DataMember]
        public bool IsDummy { get; set; }

        /// <summary>
        /// プロダクトの一意キー（IODDのバージョン含む）
        /// </summary>
        public string ProductUniqueKey
        {
            // Extends IoddUniqueKey with ProductId, so variants described by one IODD share an
            // IoddUniqueKey but get distinct product keys when their ProductIds differ.
            get { return string.Format("{0}-{1}-{2}-{3}", VendorId, DeviceId, IOLinkVersion, ProductId); }
        }

        /// <summary>
        /// IODDの一意キー（IODDのバージョン含む）
        /// </summary>
        public string IoddUniqueKey
        {
            get { return string.Format("{0}-{1}-{2}", VendorId, DeviceId, IOLinkVersion); }
        }

        /// <summary>
        /// ディレクトリ
        /// </summary>
        public string Directory
        {
            // Relative folder of this IODD's files; with VendorId 310 and DeviceId 1234 it reads
            // 310\1234\ followed by the version text.
            get { return string.Format("{0}\\{1}\\{2}", VendorId, DeviceId, IOLinkVersion); }
        }

        /// <summary>
        /// Because a failed load stores null again, each get retries the load while the file name
        /// is set and the cache is still empty.
        /// </summary>
        public ImageSource DeviceIconImage
        {
            get
            {
                if (deviceIconImage == null)
                {
                    if (DeviceIcon != null)
                        deviceIconImage = CreateBitmapImage(DeviceIcon);
                }
                return deviceIconImage;
            }
        }

        public ImageSource DeviceSymbolImage
        {
            get
            {
                if (deviceSymbolImage == null)
                {
                    if (DeviceSymbol != null)
                        deviceSymbolImage = CreateBitmapImage(DeviceSymbol);
                }
                return deviceSymbolImage;
            }
        }

        public ImageSource VendorLogoImage
        {
            get
            {
                if (vendorLogoImage == null)
                {
                    if (VendorIcon != null)
                        vendorLogoImage = CreateBitmapImage(VendorIcon);
                }
                return vendorLogoImage;
            }
        }
        private BitmapImage CreateBitmapImage(string filename)
        {
            // baseDirectory is null until SetBaseDirectory is called, and string concatenation
            // treats null as empty, so until then the path begins with a backslash.
            string path = baseDirectory + "\\" + Directory + "\\" + filename;
            try
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad makes the image read all its data during EndInit, so the file stream
                    // can be closed when the using block ends.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = fs;
                    image.EndInit();
                    return image;
                }
            }
            catch(Exception)
            {
                // Any failure, such as a missing file or an unreadable image, is caught and
                // reported as null.
                return null;
            }
        }
        #region パブリックメソッド

        /// <summary>
        /// MemberwiseClone copies field references, so the copy shares the cached image objects and
        /// baseDirectory with the original.
        /// </summary>
        public IOLinkDeviceHeader Clone()
		{
			return (IOLinkDeviceHeader)MemberwiseClone();
		}

        /// <summary>
        /// IOLinkDevciceCatalog.xmlの保存されているディレクトリのセット
        /// </summary>
        /// <param name="directory">実行ファイルからのファイル保存場所の相対パス</param>
        public void SetBaseDirectory(string directory)
        { baseDirectory = directory; }

        #endregion
    }
}
