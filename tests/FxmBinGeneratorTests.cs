namespace SE.FXM.BinaryGenerator.Tests
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using Xunit;

    /// <summary>Generates device files from samples/Configuration.xml and variations of it.</summary>
    public class FxmBinGeneratorTests
    {
        /// <summary>Offset of the first section body: 192 header bytes and 13 table entries.</summary>
        private const int BodiesStart = 192 + 13 * 28;

        [Fact]
        public void FullConfigurationGivesTheDeviceFile()
        {
            var config = Sample();
            Assert.True(new FxmBinGenerator().GenerateBinary(config.ToString(), out var binary, out var error));
            Assert.Null(error);

            Assert.Equal("BFXM", Encoding.ASCII.GetString(binary, 4, 4));
            Assert.Equal(13, BitConverter.ToUInt16(binary, 66));
            Assert.Equal("LineA-Adapter", Encoding.ASCII.GetString(binary, 80, 32).TrimEnd('\0'));

            // Table entries: id, name in 20 bytes, version fraction then integer, offset, size, enabled.
            var sections = config.Root.Elements().Skip(2).ToList();
            var versions = new byte[] { 0, 1, 2, 1, 0, 1, 0, 1, 1, 1, 15, 2, 0, 1, 0, 1, 0, 1, 0, 1, 3, 1, 0, 1, 0, 1 };
            var sizes = new ushort[] { 48, 18, 158, 26, 24, 18, 36, 20, 12, 9, 88, 52, 44 };
            var offset = 0;
            for (var k = 0; k < 13; k++)
            {
                var entry = 192 + 28 * k;
                Assert.Equal((byte)(int)sections[k].Attribute("id"), binary[entry]);
                Assert.Equal((string)sections[k].Attribute("name"), Encoding.ASCII.GetString(binary, entry + 1, 20).TrimEnd('\0'));
                Assert.Equal(versions.Skip(2 * k).Take(2), binary.Skip(entry + 21).Take(2));
                Assert.Equal(offset, BitConverter.ToUInt16(binary, entry + 23));
                Assert.Equal(sizes[k], BitConverter.ToUInt16(binary, entry + 25));
                Assert.Equal((bool)sections[k].Attribute("enabled") ? 1 : 0, binary[entry + 27]);
                offset += sizes[k];
            }

            Assert.Equal(BodiesStart + offset, binary.Length);
            // The dual master body: masterMode, then the active address in network order.
            Assert.Equal(new byte[] { 1, 192, 0, 2, 10 }, binary.Skip(BodiesStart).Take(5));
        }

        [Fact]
        public void BadConfigurationIsRefused()
        {
            AssertRefused("<Configuration><Header>", "XML");
            AssertRefused(Sample(c => c.Descendants("Device").First().SetAttributeValue("deviceAddress", 300)), "byte");
            AssertRefused(Sample(c => c.Descendants("DualMasterSettings").First().SetAttributeValue("activeIP", "192.0.2")), "IPv4");
            AssertRefused(Sample(c => c.Descendants("DataBlock").First().SetAttributeValue("extendedInfo", "0102030")), "hex");
        }

        [Fact]
        public void ReadyHeaderBitsFollowTheLists()
        {
            // Classes 1|2, configured Class1, profiles DID|DIDR|CIMR, configured DIDR, services
            // QOS|RSTP|CCOTF of which QOS and CCOTF are configured, no IO error.
            Assert.Equal(new byte[] { 3, 1, 19, 3, 11, 0, 0, 0, 9, 0, 0, 0, 0 }, Generate(Sample()).Skip(144).Take(13));

            var changed = Generate(Sample(c =>
            {
                var ready = c.Root.Element("ReadyHeader");
                ready.Element("DeviceClassifications").Remove();
                ready.SetAttributeValue("configuredClass", "Class2");
                ready.Element("DeviceProfiles").Add(Named("DeviceProfile", "DIMR"), Named("DeviceProfile", "CIDR"));
                ready.Element("Services").Add(Named("Service", "RedundantOwner", true), Named("Service", "PRP", false));
                ready.Element("IOError").Value = "true";
            }));
            Assert.Equal(new byte[] { 2, 2, 31, 3, 31, 0, 0, 0, 13, 0, 0, 0, 1 }, changed.Skip(144).Take(13));
        }

        [Fact]
        public void SectionBodiesCarryTheSettingBits()
        {
            var binary = Generate(Sample());

            // FDR: enabled, removeFileOnServer, syncDirection 1, storedMode, syncMode 2 in bit 2 up.
            Assert.Equal(0x80E8, BitConverter.ToUInt16(binary, Body(binary, 1)));
            // QOS: CIP urgent packs DSCP 55, 802.1Q tag 6 and queue 3.
            Assert.Equal(0x3763, BitConverter.ToUInt16(binary, Body(binary, 3) + 2));
            // Security: the switches set, then the hash length, the salt's length and its bytes.
            var security = Body(binary, 5);
            Assert.Equal(2u | 4 | 8 | 16 | 64 | 128, BitConverter.ToUInt32(binary, security));
            Assert.Equal(4, BitConverter.ToInt32(binary, security + 4));
            Assert.Equal(Convert.FromHexString("0800A1B2C3D4E5F60718"), binary.Skip(security + 8).Take(10));
            // ACL: the count, then a subnet entry for eipServer|snmp and a host entry for all four.
            var acl = Body(binary, 6);
            Assert.Equal(2, BitConverter.ToUInt16(binary, acl));
            Assert.Equal(new[] { 1, 0 }, new[] { 4, 20 }.Select(i => (int)BitConverter.ToUInt16(binary, acl + i)));
            Assert.Equal(new uint[] { 6, 15 }, new[] { 16, 32 }.Select(i => BitConverter.ToUInt32(binary, acl + i)));
            // EtherNet/IP: redundant owner|signature|hsby checks with plcStopBehavior 1, two assemblies.
            var eip = Body(binary, 10);
            Assert.Equal(32u | 16 | 4 | 1, BitConverter.ToUInt32(binary, eip));
            Assert.Equal(2, binary[eip + 8]);
        }

        [Fact]
        public void DataBlocksFollowTheirEntrySize()
        {
            // Entries of 20 bytes: extendedInfo fills the 4 extra bytes, or zeros when it is left out.
            var binary = Generate(Sample());
            var blocks = Body(binary, 11);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, binary.Skip(blocks + 12 + 16).Take(4));
            Assert.Equal(new byte[4], binary.Skip(blocks + 12 + 20 + 16).Take(4));

            // Entries of 16 bytes leave extendedInfo out.
            binary = Generate(Sample(c => c.Descendants("DataBlocks").First().SetAttributeValue("blockEntrySize", 16)));
            Assert.Equal(12 + 2 * 16, BitConverter.ToUInt16(binary, 192 + 28 * 11 + 25));
        }

        [Fact]
        public void OddCustomDataIsPaddedInFront()
        {
            var binary = Generate(Sample(c => c.Descendants("CustomData").First().SetAttributeValue("value", "ABC")));
            var fieldBus = Body(binary, 12);
            Assert.Equal(2u, BitConverter.ToUInt32(binary, fieldBus + 3));
            Assert.Equal(new byte[] { 0x0A, 0xBC }, binary.Skip(fieldBus + 16 + 3 * 8));
        }

        [Fact]
        public void VersionsAreTheSameInAnyCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var binary = Generate(Sample());
                // fwVersion 2.15 in the header and the security section's 2.15 in the table.
                Assert.Equal(new byte[] { 15, 2 }, binary.Skip(58).Take(2));
                Assert.Equal(new byte[] { 15, 2 }, binary.Skip(192 + 28 * 5 + 21).Take(2));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>Loads the sample configuration and applies a change to it.</summary>
        private static XDocument Sample(Action<XDocument> change = null)
        {
            var config = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Configuration.xml"));
            change?.Invoke(config);
            return config;
        }

        /// <summary>Generates the device file with a fresh generator, which each generation needs.</summary>
        private static byte[] Generate(XDocument config)
        {
            Assert.True(new FxmBinGenerator().GenerateBinary(config.ToString(), out var binary, out var error), error);
            return binary;
        }

        /// <summary>Returns where the body of the k-th section starts, as its table entry says.</summary>
        private static int Body(byte[] binary, int k)
        {
            return BodiesStart + BitConverter.ToUInt16(binary, 192 + 28 * k + 23);
        }

        /// <summary>Makes a list item with a name and, for a service, whether it is configured.</summary>
        private static XElement Named(string element, string name, bool? configured = null)
        {
            return new XElement(element, new XAttribute("name", name), configured == null ? null : new XAttribute("configured", configured));
        }

        /// <summary>Checks that generation fails with no binary and an error text that names the fault.</summary>
        private static void AssertRefused(object config, string errorPart)
        {
            Assert.False(new FxmBinGenerator().GenerateBinary(config.ToString(), out var binary, out var error));
            Assert.Null(binary);
            Assert.Contains(errorPart, error);
        }
    }
}
