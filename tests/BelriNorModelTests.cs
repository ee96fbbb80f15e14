/*
 * Tests model helpers: the settings folders and password hash, the sign-in lockout, PXPoint
 * geometry and polar sampling, and the bit extractors that read typed fields from process data.
 * The static constructor points the per-user configuration folder at a fresh temp directory before
 * AppPath is first used, so the settings test writes only there and deletes it afterwards.
 * Geometry results are compared with a tolerance, either through RoundedComparer or with a decimal
 * precision.
 */
namespace Tests
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;

    using AldaTia.Utilities.Helpers;
    using BelriNor.Model;
    using BelriNor.Model.Managers;
    using BelriNor.Utilities.BitExtractors;
    using BelriNor.Utilities.Helpers;
    using Xunit;

    public class BelriNorModelTests
    {
        /// <summary>
        /// A new folder name on every run keeps runs from seeing each other's settings.
        /// </summary>
        private static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "belrinor-" + Guid.NewGuid().ToString("N"));

        static BelriNorModelTests()
        {
            // AppPath reads ApplicationData once, on first use: under Mono that is $XDG_CONFIG_HOME.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
        }

        private static ObservableCollection<PXPoint> Polar(params double[] radiusAndAngle)
        {
            // Takes radius and angle pairs: point i gets index i, radius radiusAndAngle[2i] and
            // angle radiusAndAngle[2i+1]. An odd trailing value is ignored.
            return new ObservableCollection<PXPoint>(Enumerable.Range(0, radiusAndAngle.Length / 2).Select(i => new PXPoint(0, 0, i, radiusAndAngle[2 * i], radiusAndAngle[2 * i + 1])));
        }

        [Fact]
        public void StartUp_CreatesTheUserFoldersAndTheWriteLockPasswordIsSavedAsItsHash()
        {
            // CreatePath makes the folders. The asserts below show that setting WriteLockPassword
            // writes the settings file, which is then read back from disk.
            AppPath.Instance.CreatePath();
            // Uses an empty salt and ASCII encoding. The expected value below is fixed, so any
            // change to the hashing makes the test fail.
            string hash = HashHelper.CreateHash("1234", string.Empty, Encoding.ASCII);
            AppSettings.Instance.WriteLockPassword = hash;

            string root = Path.Combine(ConfigHome, "Lorvolin Industry Sensor", "HL-G2 Configuration Tool");
            Assert.True(new[] { "System", "User", "Log" }.All(folder => Directory.Exists(Path.Combine(root, folder))));
            Assert.Equal("03AC674216F3E15C761EE1A5E255F067953623C8B388B4459E13F978D7C846F4", hash);
            var saved = (AppSettings)FileHelper.Deserialize<AppSettings>(Path.Combine(root, "System", "appSettings.config"));
            Assert.Equal(hash, saved.WriteLockPassword);
            Directory.Delete(ConfigHome, true);
        }

        [Fact]
        public void PasswordLimiter_LocksAfterTheSetNumberOfMissesUntilTheTimeRunsOut()
        {
            // Three misses lock the limiter for 200 ms.
            var limiter = new PasswordSecureLimiter(3, 200);
            for (int i = 0; i < 2; i++)
            {
                // Each miss is counted, then SetLimitedParam decides whether the count has reached
                // the limit.
                limiter.AddAttemptNum();
                limiter.SetLimitedParam();
            }
            Assert.False(limiter.IsLimited);

            limiter.AddAttemptNum();
            limiter.SetLimitedParam();
            Assert.True(limiter.IsLimited);
            // 300 ms is past the 200 ms lock, so the lock lapses on its own.
            Thread.Sleep(300);
            Assert.False(limiter.IsLimited);

            // The miss count survives the lapse: calling SetLimitedParam again without a new miss
            // locks at once.
            limiter.SetLimitedParam();
            Assert.True(limiter.IsLimited);
            // Clearing resets the count, so one more miss stays below three.
            limiter.ClearLimitedParam();
            limiter.AddAttemptNum();
            limiter.SetLimitedParam();
            Assert.False(limiter.IsLimited);
        }

        [Fact]
        public void PXPoint_ConvertsBetweenCartesianAndSensorAnglesUnderTheMountAngle()
        {
            // A point straight ahead on +y has radius 1000 at 180 degrees. Angle 270 maps to +x, a
            // 90 degree mount turns 180 to +x as well, and Th -30 is stored as 330.
            var ahead = new PXPoint(0, 1000, 0);
            var right = new PXPoint(0, 0, 1, 1000, 270);
            var mounted = new PXPoint(0, 0, 2, 1000, 180, 90);
            var wrapped = new PXPoint(0, 0, 3, 1000, 0) { Th = -30 };

            Assert.Equal(new[] { 1000.0, 180 }, new[] { ahead.R, ahead.Th }, new RoundedComparer());
            Assert.Equal(new[] { 1000.0, 0 }, new[] { right.X, right.Y }, new RoundedComparer());
            Assert.Equal(new[] { 1000.0, 0 }, new[] { mounted.X, mounted.Y }, new RoundedComparer());
            Assert.Equal(330, wrapped.Th);
        }

        [Fact]
        public void PXPoint_HitTestCountsInsideAndEdgeButNotOutside()
        {
            var square = new ObservableCollection<PXPoint> { new PXPoint(-100, 100, 0), new PXPoint(100, 100, 1), new PXPoint(100, 300, 2), new PXPoint(-100, 300, 3) };

            Assert.True(PXPoint.HitTest(new PXPoint(10, 200, 0), square));
            Assert.True(PXPoint.HitTest(new PXPoint(0, 100, 0), square));
            Assert.False(PXPoint.HitTest(new PXPoint(150, 200, 0), square));
            Assert.False(PXPoint.HitTest(new PXPoint(0, 50, 0), square));
        }

        [Fact]
        public void PXPoint_PolygonGivesTheEdgeRadiusAtEachAngleAndZeroOutside()
        {
            // Three corners of the straight edge y = 1000: radius 1000 / -cos(angle) between 135 and 225 degrees.
            var edge = Polar(1000 * Math.Sqrt(2), 135, 1000, 180, 1000 * Math.Sqrt(2), 225);

            // Polygon output samples 40 to 320 degrees in 0.5 degree steps, 561 points, with index
            // k at 40 + 0.5k. Example: index 280 is 180 degrees, where the edge radius is 1000.
            var polygon = PXPoint.PolarConverterForPolygon(edge);
            var teaching = PXPoint.PolarConverterForTeaching(edge);

            Assert.Equal(Enumerable.Range(0, 561), polygon.Select(p => p.Index));
            foreach (var p in polygon)
            {
                double angle = 40 + 0.5 * p.Index;
                // Outside 135 to 225 degrees the edge has no radius, so 0 is expected. At 135
                // degrees the radius is 1000 / cos 45, about 1414.
                Assert.Equal(angle >= 135 && angle <= 225 ? -1000 / Math.Cos(angle * Math.PI / 180) : 0, p.R, 6);
            }
            // Teaching output has 12 points 7 degrees apart, from 43.5 + 7 × 14 = 141.5 up to
            // 218.5, indexed from 0.
            Assert.Equal(Enumerable.Range(14, 12).Select(k => 43.5 + 7 * k), teaching.Select(p => Math.Round(p.Th, 6)));
            Assert.Equal(Enumerable.Range(0, 12), teaching.Select(p => p.Index));
        }

        [Fact]
        public void BitExtractors_ReadTheirFieldsFromTheProcessDataAndExtendTheSign()
        {
            var data = new byte[] { 0x8B, 0x13, 0x84, 0x6D, 0x01, 0x00, 0x00, 0x20, 0x40, 0x41, 0x42, 0x00, 0x00 };

            var fields = new IBitExtractor[]
            {
                new BitExtractorBoolean(0), new BitExtractorUInteger8(3, 1), new BitExtractorInteger16(9, 4),
                new BitExtractorInteger32(20, 13), new BitExtractorFloat32(40), new BitExtractorString(4, 72, Encoding.UTF8),
            };
            // Every extractor reads the same array, but Data must be set on each one separately.
            foreach (var field in fields)
            {
                field.Data = data;
            }

            // GetValue<object> returns each field boxed in its own type, so the expected array
            // mixes bool, byte, short, int, float and string.
            Assert.Equal(new object[] { true, (byte)5, (short)-200, -300000, 2.5f, "AB" }, fields.Select(e => e.GetValue<object>()));

            // A 32-bit field four bits into the data spans five bytes.
            var wide = new BitExtractorInteger32(32, 4) { Data = new byte[5] };
            wide.SetValue(-2);
            Assert.Equal(new byte[] { 0xE0, 0xFF, 0xFF, 0xFF, 0x0F }, wide.Data);
            Assert.Equal(-2, wide.GetValue<int>());
        }

        [Fact]
        public void TimeExtractor_ReadsSecondsSince1900OrSince2036AndTheFraction()
        {
            var data = new byte[16];
            // BitConverter writes in host byte order. At offset 0, bytes 0 to 3 hold the fraction
            // 0x80000000, which is half a second. Bytes 4 to 7 hold 3155673600, the seconds from
            // 1900 to 2000.
            BitConverter.GetBytes(0x80000000u).CopyTo(data, 0);
            BitConverter.GetBytes(3155673600u).CopyTo(data, 4);
            // At bit offset 64 the fraction is 0 and the seconds value is 100. A value this small
            // counts from 2036-02-07 06:28:16, so it reads as 06:29:56.
            BitConverter.GetBytes(100u).CopyTo(data, 12);

            Assert.Equal(new DateTime(2000, 1, 1, 0, 0, 0, 500), new BitExtractorTime(0) { Data = data }.GetValue<DateTime>());
            Assert.Equal(new DateTime(2036, 2, 7, 6, 29, 56), new BitExtractorTime(64) { Data = data }.GetValue<DateTime>());

            var time = new BitExtractorTime(0) { Data = new byte[8] };
            time.SetValue(new DateTime(2000, 1, 1, 0, 0, 0, 500));
            // A write followed by a read can lose part of a millisecond in the fraction, so a 1 ms
            // window is allowed.
            Assert.InRange(time.GetValue<DateTime>(), new DateTime(2000, 1, 1, 0, 0, 0, 499), new DateTime(2000, 1, 1, 0, 0, 0, 500));
        }

        /// <summary>
        /// Every value hashes to 0, so comparison always falls through to Equals, where values
        /// within 1e-6 count as equal.
        /// </summary>
        private sealed class RoundedComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double x, double y)
            {
                return Math.Abs(x - y) < 1e-6;
            }

            public int GetHashCode(double value)
            {
                return 0;
            }
        }
    }
}
