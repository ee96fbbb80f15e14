/*
 * Works out the folder and file locations the program uses: per-user application data folders for
 * system, user and log data, machine-wide folders for a cache, product images and spreadsheet
 * templates, and files shipped beside the executable for the manual and IODD definitions. The base
 * folders are combined once, when the single shared instance is first built. Each property
 * combines its path again on every read, so culture-dependent paths follow the current culture at
 * the moment of the call. CreatePath makes only the three per-user folders; every other location
 * is returned without checking that it exists.
 */
using System;
using System.IO;
using System.Globalization;

namespace BelriNor.Model
{
    public class AppPath
    {
        #region const

        /// <summary>Manual</summary>
        private const string ManualDirectory = @"Manual";

        /// <summary>Manual.pdf</summary>
        private const string ManualFilename = @"Manual.pdf";

        /// <summary>
        /// The first pair forms the per-user base folder under ApplicationData; the portal pair is
        /// used under both ApplicationData and CommonApplicationData.
        /// </summary>
        private const string AppDataTopFolder = @"Lorvolin Industry Sensor";
        private const string AppDataSubFolder = @"HL-G2 Configuration Tool";
        private const string AppDataPortalTopFolder = @"Lorvolin Industry Common";
        private const string AppDataPortalSubFolder = @"ZentaVex";

        #endregion
        private static AppPath instance;
        /// <summary>
        /// Field initializers run once, when Instance first constructs the object, so these base
        /// folders stay fixed for the life of the process.
        /// </summary>
        private readonly string appDataBasePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDataTopFolder, AppDataSubFolder);
        private readonly string appDataPortalBasePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDataPortalTopFolder, AppDataPortalSubFolder);
        private readonly string commonAppDataPortalPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AppDataPortalTopFolder, AppDataPortalSubFolder);
        /// <summary>
        /// Folder of the assembly containing this code, which is the root for the manual and the
        /// Iodd files.
        /// </summary>
        private readonly string executingAssemblyPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Private, so the object can only be obtained through Instance.
        /// </summary>
        private AppPath()
        {
        }

        public static AppPath Instance
        {
            get
            {
                // Built on the first read and the same object is returned on every later read.
                if (instance == null)
                {
                    instance = new AppPath();
                }
                return instance;
            }
        }

        #region path 

        // system path
        public string SystemPath
        {
            get
            {
                return System.IO.Path.Combine(appDataBasePath, "System");
            }
        }

        // user path 
        public string UserPath
        {
            get
            {
                return System.IO.Path.Combine(appDataBasePath, "User");
            }
        }

        // error log path 
        public string ErrorLogPath
        {
            get
            {
                return System.IO.Path.Combine(appDataBasePath, "Log");
            }
        }

        public string PortalCachePath
        {
            get 
            {
                // Machine-wide rather than per user: rooted at the CommonApplicationData portal
                // base, then System_hlg\Cache.
                return System.IO.Path.Combine(commonAppDataPortalPath, "System_hlg","Cache");
            }
        }

        public string PortalProductImgPath 
        {
            get
            {
               // Derived from PortalCachePath, so product images always sit inside the cache
               // folder, under _System\ProductImg.
               return System.IO.Path.Combine(PortalCachePath , "_System" , "ProductImg");
            }
        }

        // manual path 
        public string ManualPath
        {
            get
            {
                // Example: with current culture ja-JP this gives <exe
                // folder>\Manual\ja-JP\Manual.pdf.
                return System.IO.Path.Combine(executingAssemblyPath, ManualDirectory, CultureInfo.CurrentCulture.Name, ManualFilename);
            }
        }

        /// <summary>
        /// Standard_Definitionsの親パス
        /// </summary>
        public string IODDStandardDefinitionsPath
        {
            get
            {
                return System.IO.Path.Combine(executingAssemblyPath, "Iodd", "StandardDefinitions" );
            }
        }

        /// <summary>
        /// IODD登録情報ファイルのpath
        /// </summary>
        public string IODDFileRegistPath
        {
            get
            {
                return System.IO.Path.Combine(executingAssemblyPath, @"Iodd", "IoddFiles.xml");
            }
        }

        /// <summary>
        /// デバイス選択項目ファイルのpath
        /// </summary>
        public string IODDDeviceSelectItemsFilePath
        {
            get
            {
                return System.IO.Path.Combine(executingAssemblyPath, @"Iodd", "DeviceSelectItems.xml");
            }
        }

        // MockPath
        public string MockPath
        {
            get
            {
                // Rooted at the per-user portal base, unlike the cache and templates, which use
                // the machine-wide one.
                return System.IO.Path.Combine(appDataPortalBasePath, @"MockDevs\");
            }
        }

        #endregion

        /// <summary>
        /// exeの所在パス
        /// </summary>
        public string ExecutingAssemblyPath
        {
            get
            {
                // The same directory that ManualPath and the Iodd paths are combined from.
                return this.executingAssemblyPath;
            }
        }

        /// <summary>excelTemplate folder</summary>
        public string ExcelFormatPath
        {
            get
            {
                // The culture name is the last segment, so en-US gives <common portal
                // base>\ExcelTemplate\en-US.
                return System.IO.Path.Combine(commonAppDataPortalPath, @"ExcelTemplate\", CultureInfo.CurrentCulture.Name);
            }
        }

        /// <summary>
        /// create path
        /// </summary>
        public void CreatePath()
        {
            // Each check reads the property again, and Directory.CreateDirectory also creates any
            // missing parent folders, such as the per-user base folder itself.
            if (!System.IO.Directory.Exists(SystemPath))
            {
                System.IO.Directory.CreateDirectory(SystemPath);
            }

            if (!System.IO.Directory.Exists(UserPath))
            {
                System.IO.Directory.CreateDirectory(UserPath);
            }

            if (!System.IO.Directory.Exists(ErrorLogPath))
            {
                System.IO.Directory.CreateDirectory(ErrorLogPath);
            }
        }
    }
}
