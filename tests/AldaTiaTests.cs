/*
 * Tests the AldaTia file, copy, checksum, conversion and log helpers. xUnit makes a new class
 * instance for each test, so each test works in its own temporary folder, which the constructor
 * creates and Dispose deletes. The file tests round-trip a SampleData graph through FileHelper in
 * plain, gzip and protected XML form. They check the stored version and the errors for a newer
 * major version, an altered protected file and a truncated one.
 */
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Runtime.Serialization;
    using System.Text;

    using AldaTia.Logs;
    using AldaTia.Utilities.Helpers;
    using Xunit;

    /// <summary>
    /// The protected XML test rewrites the Name text inside the file, and the deep copy test grows
    /// Values to see whether the copy shares the list.
    /// </summary>
    [DataContract]
    [Serializable]
    public class SampleData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<int> Values { get; set; }
    }

    public class AldaTiaTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form (32 hex digits, no hyphens) makes the folder name unique, so
        /// instances running side by side never share a folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "aldatia-" + Guid.NewGuid().ToString("N"));

        public AldaTiaTests()
        {
            Directory.CreateDirectory(this.folder);
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        private static SampleData Sample()
        {
            return new SampleData { Name = "unit", Values = new List<int> { 1, 2, 3 } };
        }

        [Theory]
        [InlineData(FileHelper.SerializeFormat.Normal)]
        [InlineData(FileHelper.SerializeFormat.Gzip)]
        public void SerializeRoundTripKeepsVersionAndData(FileHelper.SerializeFormat format)
        {
            var path = Path.Combine(this.folder, "project.xml");
            Assert.True(FileHelper.Serialize(Sample(), path, format, new Version(1, 2, 0, 0), "9.9"));
            // A gzip stream begins with the magic byte 0x1F, and an XML file does not, so the
            // first byte shows whether the chosen format compressed the file.
            Assert.Equal(format == FileHelper.SerializeFormat.Gzip, File.ReadAllBytes(path)[0] == 0x1F);
            Assert.Equal(new Version(1, 2, 0, 0), FileHelper.GetXmlFileVersion(path));

            object result;
            Assert.Equal(FileHelper.DeserializeErrors.None, FileHelper.Deserialize<SampleData>(path, out result, format, new Version(1, 2, 0, 0)));
            Assert.Equal(new[] { 1, 2, 3 }, ((SampleData)result).Values);

            Assert.Equal(FileHelper.DeserializeErrors.MajorFileVersionNewMismatch, FileHelper.Deserialize<SampleData>(path, out result, format, new Version(0, 2, 0, 0)));
        }

        [Fact]
        public void ProtectedXmlDetectsTamperingAndDamagedFileFails()
        {
            var path = Path.Combine(this.folder, "protected.xml");
            Assert.True(FileHelper.Serialize(Sample(), path, FileHelper.SerializeFormat.ProtectedXml));
            Assert.Equal(FileHelper.CheckXmlFileHashResultType.HashFileCheckOk, FileHelper.CheckXmlFileHash(path));

            // The edited file is still well-formed XML, so the failure must come from the stored
            // hash no longer matching, not from parsing.
            File.WriteAllText(path, File.ReadAllText(path).Replace(">unit<", ">other<"));
            object result = null;
            Assert.Equal(FileHelper.DeserializeErrors.HashVerificationError, FileHelper.Deserialize<SampleData>(path, ref result, FileHelper.SerializeFormat.ProtectedXml));

            File.WriteAllText(path, "<SampleData><Name>broken");
            Assert.Equal(FileHelper.DeserializeErrors.DeserializeException, FileHelper.Deserialize<SampleData>(path, out result));
        }

        [Fact]
        public void DeepCopyMakesAnIndependentGraph()
        {
            var source = Sample();
            var copy = DeepCopyHelper.DeepCopy(source);
            // Adding to the copy's list while the source keeps 3 items shows that the list was
            // copied, not shared.
            copy.Values.Add(4);
            Assert.Equal(3, source.Values.Count);
            Assert.True(source.ValueEquals(DeepCopyHelper.DeepCopy(source)));
            Assert.False(source.ValueEquals(copy));
        }

        [Fact]
        public void CrcsGiveTheirCheckValues()
        {
            var data = Encoding.ASCII.GetBytes("123456789");
            // For the ASCII digits 1 to 9 these are the usual check values of CRC-16/MODBUS (seed
            // 0xFFFF), CRC-16/CCITT-FALSE and CRC-32. BitConverter reads the returned bytes in the
            // machine's byte order.
            Assert.Equal(0x4B37, BitConverter.ToUInt16(CRCHelper.GetCRCModbus(data, 0, data.Length, 0xFFFF), 0));
            Assert.Equal(0x29B1, BitConverter.ToUInt16(CRCHelper.GetCRC(data, 0, data.Length), 0));
            // The CRC-32 comes back before its final inversion, so the test inverts it. That raw
            // register can then be fed back in as a seed.
            Assert.Equal(0xCBF43926u, ~BitConverter.ToUInt32(CRCHelper.GetCRC32(data, 0, data.Length, 0xFFFFFFFF), 0));

            // Fed in two parts, the running CRC-32 gives the same value as in one.
            var first = BitConverter.ToUInt32(CRCHelper.GetCRC32(data, 0, 4, 0xFFFFFFFF), 0);
            // Bytes 4 to 8 (offset 4, length 5) continue from the first four, seeded with that
            // part's uninverted register.
            Assert.Equal(0xCBF43926u, ~BitConverter.ToUInt32(CRCHelper.GetCRC32(data, 4, 5, first), 0));
        }

        [Fact]
        public void ConvertHelperConvertsAddressesAndNumbers()
        {
            Assert.Equal(new byte[] { 192, 168, 0, 10 }, "192.168.0.10".ToIPAddress().ToBytes());
            Assert.Equal("00:1A:2B:3C:4D:5E", ConvertHelper.ToString("00:1A:2B:3C:4D:5E".ToMacAddress()));
            // true gives big-endian order, so 0x1234 becomes 0x12, 0x34. The next line reads the
            // same bytes with false as little-endian, giving 0x3412.
            Assert.Equal(new byte[] { 0x12, 0x34 }, ((ushort)0x1234).ToBytes(true));
            Assert.Equal(0x3412, new byte[] { 0x12, 0x34 }.ToUshort(false));
            // GetSubArray(1, 4) keeps bytes 1 to 4 (0x12 0x34 0x56 0x78), which read big-endian
            // give 0x12345678.
            Assert.Equal(0x12345678u, new byte[] { 0, 0x12, 0x34, 0x56, 0x78 }.GetSubArray(1, 4).ToUint(true));
        }

        [Fact]
        public void StringListsParseOrComeBackEmpty()
        {
            // Spaces around items are accepted. One item that is not a number makes the whole
            // result empty rather than a partial list.
            Assert.Equal(new[] { 3, 14, 15 }, "3, 14,15".ToIntegerList());
            Assert.Empty("3,x".ToIntegerList());
        }

        [Fact]
        public void LogWritesDatedLinesIntoLogFilePath()
        {
            // LogFilePath is static, so it is reset in finally, even if logging throws, so that
            // later tests stop pointing at a folder that Dispose deletes.
            ConetLog.LogFilePath = this.folder;
            try
            {
                ConetLog.Print(LogLevels.ERR, LogTypes.Application, "first");
                ConetLog.Assert(false, LogTypes.Debug, "second");
            }
            finally
            {
                ConetLog.LogFilePath = null;
            }

            // Tests running beside this one may log into the same file meanwhile.
            var lines = File.ReadAllLines(Path.Combine(this.folder, DateTime.Now.ToString("yyyyMMdd") + ".log"));
            // The ERR level is written as Error, separated from the log type by a tab, with the
            // message at the end of the line. A failed Assert writes its message after "Assert: ".
            Assert.Contains(lines, x => x.Contains("Error\tApplication") && x.EndsWith("first"));
            Assert.Contains(lines, x => x.EndsWith("Assert: second"));
        }
    }
}
