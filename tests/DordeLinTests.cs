/*
 * Tests DordeLin.Database against a per-test copy of the product database that ships with the
 * build. Each test copies Default.db into a fresh temp folder and opens it, then reads products
 * keyed by id and notifications keyed by product id and then code. OpenWithCulture changes the
 * process default culture only around construction and Open. The collection attribute keeps these
 * tests from running alongside others that would see that change.
 */
namespace Tests
{
    using System;
    using System.Globalization;
    using System.IO;

    using DordeLin;
    using Solriro.Models;
    using Xunit;
    using static Solriro.Types.ConetEnums;

    /// <summary>
    /// The tests set the process default culture, so they run apart from every other test.
    /// </summary>
    [CollectionDefinition("DordeLin culture", DisableParallelization = true)]
    public class DordeLinCultureCollection
    {
    }

    /// <summary>
    /// DordeLin.Database on a copy of the product database that the build puts in System/Cache.
    /// </summary>
    [Collection("DordeLin culture")]
    public class DordeLinTests : IDisposable
    {
        /// <summary>
        /// Product id used as a key in both the product and notification tables.
        /// </summary>
        private const int Hlg203Lan = 0x6310;

        private readonly string folder = Path.Combine(Path.GetTempPath(), "dordelin-" + Guid.NewGuid().ToString("N"));

        public DordeLinTests()
        {
            Directory.CreateDirectory(this.folder);
            var shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "System", "Cache", "Default.db");
            // Working on a copy leaves the shipped file untouched.
            File.Copy(shipped, Path.Combine(this.folder, "Default.db"));
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        private Database OpenWithCulture(string culture)
        {
            // DefaultThreadCurrentCulture is process-wide, so it is restored in finally even if
            // Open fails.
            var previous = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(culture);
            try
            {
                // The culture in force at this point decides which title text is loaded. The
                // Japanese database keeps its Japanese titles even after the culture is restored.
                var database = new Database(this.folder);
                Assert.True(database.Open("Default.db"));
                return database;
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = previous;
            }
        }

        [Fact]
        public void OpenLoadsProductsAndNotificationsOfTheShippedDatabase()
        {
            var database = this.OpenWithCulture("en-US");
            try
            {
                var product = database.GetProducts()[Hlg203Lan];
                Assert.Equal("HLG-203 (LAN)", product.Name);
                Assert.Equal(CommunicationProtocols.Tcp, product.Protocol);
                Assert.True(product.CanChangeIp);
                Assert.Equal("SC-HG1-485", database.GetProducts()[0x020300].Name);

                Notification error = database.GetNotifications()[Hlg203Lan][1];
                Assert.Equal("E1", error.DisplayCode);
                Assert.Equal(DeviceNotifyTypes.Error, error.Type);
                Assert.Equal("Internal access error", error.Title);
                Assert.Equal(2, error.Content.Split('\n').Length);
                Assert.Equal(DeviceNotifyTypes.Notification, database.GetNotifications()[0x34014][3008].Type);
            }
            finally
            {
                database.Close();
            }
        }

        [Fact]
        public void NotificationsTakeTheTitleColumnsOfTheCultureAndFallBackToEnglish()
        {
            var japanese = this.OpenWithCulture("ja-JP");
            // Both databases open the same copy, and en-GB gets the English title.
            var british = this.OpenWithCulture("en-GB");
            try
            {
                Assert.Equal("内部アクセスエラー", japanese.GetNotifications()[Hlg203Lan][1].Title);
                Assert.StartsWith("電源を入れ直してください。\n", japanese.GetNotifications()[Hlg203Lan][1].Content);
                Assert.Equal("Internal access error", british.GetNotifications()[Hlg203Lan][1].Title);
            }
            finally
            {
                japanese.Close();
                british.Close();
            }
        }

        [Fact]
        public void OpenOfAMissingFileFailsAndLeavesNoCache()
        {
            var database = new Database(this.folder);

            // Opening a missing file fails, leaves both caches null and does not create the file.
            Assert.False(database.Open("Missing.db"));
            Assert.Null(database.GetProducts());
            Assert.Null(database.GetNotifications());
            Assert.False(File.Exists(Path.Combine(this.folder, "Missing.db")));
        }
    }
}
