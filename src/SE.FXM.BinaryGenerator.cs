/*
 * Turns an XML configuration into the FXM binary. The XML is deserialized into a Configuration,
 * and CreateSections then writes an 80-byte header, a 112-byte ready header and thirteen section
 * bodies, one after another, into a memory stream. Each section writer measures its own body and
 * calls UpdateSectionTable, which appends a 28-byte entry to the shared sectionData list, so the
 * entries follow the call order in CreateSections. GenerateBinary then splices that table in
 * between the 192 header bytes and the bodies, giving header, table, bodies. Every writer reads
 * the configDoc field, which GenerateBinary sets before CreateSections runs.
 */
namespace SE.FXM.BinaryGenerator
{
    using System;
    using System.Collections.Generic;
    using System.CodeDom.Compiler;
    using System.IO;
    using System.Text;
    using System.Xml.Serialization;
    using System.Linq;
    using System.Diagnostics;

    /// <summary>
    /// Holds the deserialized configuration and the growing section table between the calls of one
    /// generation run.
    /// </summary>
    public class FxmBinGenerator
    {
        /// <summary>
        /// The section table being built. UpdateSectionTable adds 28 bytes per section in write
        /// order, CreateSections divides its count by 28 to get the section count, and
        /// GenerateBinary copies it in at offset 192. Nothing removes entries from it.
        /// </summary>
        private readonly List<byte> sectionData = new List<byte>();
        /// <summary>
        /// Set by GenerateBinary and read by every section writer. If an element is missing from
        /// the XML, a null is left here or below it, and the writer that reaches it throws;
        /// GenerateBinary turns that into a false return.
        /// </summary>
        private Configuration configDoc;

        /// <summary>Function to generate binary from config Xml.</summary>
        /// <param name="configurationXml">FXM config Xml</param>
        /// <param name="binary">Binary for the given config Xml</param>
        /// <param name="errorBuffer">Error description if not able to generate</param>
        public bool GenerateBinary(string configurationXml, out byte[] binary, out string errorBuffer)
        {
            var serializer = new XmlSerializer(typeof(Configuration));
            byte[] stdBinData = null;
            BinaryReader br = null;

            try
            {
                var encoding = new UTF8Encoding();
                // The string is re-encoded as UTF-8 bytes so the serializer can read it from a
                // stream. A null string throws here and is reported through errorBuffer like any
                // other failure.
                var bytes = encoding.GetBytes(configurationXml);
                var stream = new MemoryStream(bytes);
                configDoc = serializer.Deserialize(stream) as Configuration;

                // File size = 192 byte header + 28 bytes for each section + the section bodies
                var sectionBinData = CreateSections();
                // Output size is the stream (192 header bytes plus all bodies) plus the table.
                // With 13 sections the table is 13 × 28 = 364 bytes, so a stream of 192 + B bytes
                // gives a file of 556 + B bytes.
                stdBinData = new byte[sectionBinData.Length + sectionData.Count];

                var memoryStream = new MemoryStream(sectionBinData);
                br = new BinaryReader(memoryStream);
                // The first 192 stream bytes are the header and the ready header, copied to the
                // front unchanged.
                br.Read(stdBinData, 0, 192);
                // The table goes right after the headers. This is why UpdateSectionTable counts
                // each body start from the end of the 192 bytes, which makes it relative to the
                // first body rather than a file offset.
                sectionData.CopyTo(stdBinData, 192);
                // The reader already sits at 192 after the first Read, so this copies the
                // remaining section bodies, in order, after the table.
                br.Read(stdBinData, 192 + sectionData.Count, sectionBinData.Length - 192);
            }
            catch (Exception ex)
            {
                // XmlSerializer usually puts the detail of a parse failure in InnerException, so
                // both messages are kept. errorBuffer reads "outer [inner]", with empty brackets
                // when there is no inner exception.
                var innerMessage = null != ex.InnerException ? ex.InnerException.Message : string.Empty;
                Trace.WriteLine(ex.Message + "  " + innerMessage);
                errorBuffer = ex.Message + " [" + innerMessage + "]";
                binary = null;
                return false;
            }
            finally
            {
                // Closing the reader also closes the memory stream under it. br is still null if
                // the failure came before the reader was made.
                if (null != br)
                {
                    br.Close();
                }
            }

            // On success errorBuffer is null and binary holds the whole file.
            errorBuffer = null;
            binary = stdBinData;
            return true;
        }

        /// <summary>Creates all sections for the FXM file and returns as byte array</summary>
        /// <returns>Byte array containing all sections</returns>
        private byte[] CreateSections()
        {
            // One stream holds the header at 0, the ready header at 80 and the bodies from 192 on.
            // The table is kept apart in sectionData.
            var memoryStream = new MemoryStream();
            var writer = new BinaryWriter(memoryStream);
            byte[] binData;

            try
            {
                this.CreateHeader(writer);
                this.CreateReadyHeader(writer);
                // Each section writer from here on appends at the end of the stream and measures
                // its body from the length before and after. They must run after both headers and
                // one at a time, and reordering them reorders the bodies and the table alike.
                this.CreateDualMasterSection(writer);
                this.CreateFDRSection(writer);
                this.CreateSNMPSection(writer);
                this.CreateQOSSection(writer);
                this.CreateSNTPSection(writer);
                this.CreateSecuritySection(writer);
                this.CreateACLSection(writer);
                this.CreateLLDPSection(writer);
                this.CreateSyslogServerSection(writer);
                this.CreateCCOTFSection(writer);
                this.CreateEIPSection(writer);
                this.CreateDataCrossingSection(writer);
                this.CreateFieldBusSection(writer);
                // The array is taken before the finally block closes the writer and the stream.
                binData = memoryStream.ToArray();

                // update section count in header
                ushort sectionCount = (ushort)(sectionData.Count / 28);
                // The count is patched into bytes 66 and 67 of the header once all sections exist.
                // BitConverter uses the machine's byte order, low byte first on little-endian
                // hosts, so 13 sections (364 / 28) become 0D 00.
                var temp = BitConverter.GetBytes(sectionCount);
                binData[66] = temp[0];
                binData[67] = temp[1];
            }
            finally
            {
                writer.Close();
                memoryStream.Close();
            }

            return binData;
        }

        /// <summary>Writes the header section for file FXM.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        private void CreateHeader(BinaryWriter writer)
        {
            // The 80-byte header is written field by field from offset 0. CreateSections later
            // overwrites bytes 66 and 67 with the section count, so every field before that offset
            // must keep its size.
            writer.Write(0);
            FXMHelper.PaddedWrite(writer, "BFXM", 4);
            writer.Write(0);
            writer.Write(0);

            // Device Info
            FXMHelper.PaddedWrite(writer, configDoc.Header.DeviceInfo.productIdentifier, 16);
            writer.Write(new byte[] { 1, 0 });
            FXMHelper.PaddedWrite(writer, configDoc.Header.ConfigInfo.creatorInfo, 16);
            FXMHelper.WriteVersion(writer, configDoc.Header.ConfigInfo.createrVersion);
            writer.Write(configDoc.Header.DeviceInfo.productCode);
            FXMHelper.WriteVersion(writer, configDoc.Header.DeviceInfo.hardwareId);
            FXMHelper.WriteVersion(writer, configDoc.Header.DeviceInfo.fwVersion);
            writer.Write(0u);
            writer.Write(configDoc.Header.DeviceInfo.CCOTFCounter);
            writer.Write((ushort)0);
            writer.Write((ushort)0);

            // Config Info
            FXMHelper.WriteVersion(writer, configDoc.ReadyHeader.version);
            // 112 is the size of the ready header written next: 64 name bytes, 13 bytes of
            // classes, profiles, services and error, and 35 reserved. UpdateSectionTable subtracts
            // the same 112.
            writer.Write((ushort)112);
            FXMHelper.WriteReservedBytes(writer, 6);
        }

        /// <summary>Writes the ready header section for file FXM.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        private void CreateReadyHeader(BinaryWriter writer)
        {
            // The seek puts the ready header at 80 whatever length the header came out. The header
            // must fit in those 80 bytes or its tail is overwritten.
            writer.Seek(80, SeekOrigin.Begin);

            FXMHelper.PaddedWrite(writer, configDoc.ReadyHeader.deviceName, 32);
            FXMHelper.PaddedWrite(writer, configDoc.ReadyHeader.tagName, 32);

            // Bit 0 marks Class1 and bit 1 marks Class2. A repeated class sets the same bit again.
            byte classification = 0;
            List<DeviceClass> dc = configDoc.ReadyHeader.DeviceClassifications;
            foreach (DeviceClass d in dc)
            {
                if (d.name == DeviceClassType.Class1)
                {
                    classification |= 1;
                }
                else if (d.name == DeviceClassType.Class2)
                {
                    classification |= 2;
                }
            }

            // An empty DeviceClassifications list falls back to Class2 alone, so the byte written
            // is 1, 2 or 3 and never 0.
            if (classification == 0)
            {
                classification = 2;
            }

            writer.Write(classification);

            // Only Class1 gives 1; every other configured class gives 2.
            byte configclass = 0;
            if (configDoc.ReadyHeader.configuredClass == DeviceClassType.Class1)
            {
                configclass |= 1;
            }
            else
            {
                configclass |= 2;
            }

            writer.Write(configclass);

            // Profile mask: DID 1, DIDR 2, CIDR 4, DIMR 8, CIMR 16. A list holding DID and CIMR
            // gives 17.
            byte profile = 0;
            List<DeviceProfile> dp = configDoc.ReadyHeader.DeviceProfiles;
            foreach (DeviceProfile d in dp)
            {
                if (d.name == DeviceProfileType.DID)
                {
                    profile |= 1;
                }

                if (d.name == DeviceProfileType.DIDR)
                {
                    profile |= 2;
                }

                if (d.name == DeviceProfileType.CIDR)
                {
                    profile |= 4;
                }

                if (d.name == DeviceProfileType.DIMR)
                {
                    profile |= 8;
                }

                if (d.name == DeviceProfileType.CIMR)
                {
                    profile |= 16;
                }
            }

            // The configured profile written right after this mask is the enum's declaration index
            // (CIDR 0, CIMR 1, DID 2, DIDR 3, DIMR 4), not its bit in the mask.
            writer.Write(profile);

            // Configured Profile 
            writer.Write((byte)configDoc.ReadyHeader.configuredProfile);

            // service capabilities
            uint svcCapabilities = 0;
            // Service mask: QOS 1, RSTP 2, RedundantOwner 4, CCOTF 8, PRP 16. This first word
            // lists every service in the list, configured or not.
            List<Service> s = configDoc.ReadyHeader.Services;
            foreach (Service svc in s)
            {
                if (svc.name == ServiceType.QOS)
                {
                    svcCapabilities |= 1u;
                }

                if (svc.name == ServiceType.RSTP)
                {
                    svcCapabilities |= 2u;
                }

                if (svc.name == ServiceType.RedundantOwner)
                {
                    svcCapabilities |= 4u;
                }

                if (svc.name == ServiceType.CCOTF)
                {
                    svcCapabilities |= 8u;
                }

                if (svc.name == ServiceType.PRP)
                {
                    svcCapabilities |= 16u;
                }
            }

            writer.Write(svcCapabilities);

            // configured services
            uint cfgdServices = 0;
            // Same bits, but set only for services whose configured attribute is true, so this
            // word is always a subset of the one above.
            foreach (Service svc in s)
            {
                if (svc.name == ServiceType.QOS && svc.configured)
                {
                    cfgdServices |= 1u;
                }

                if (svc.name == ServiceType.RSTP && svc.configured)
                {
                    cfgdServices |= 2u;
                }

                if (svc.name == ServiceType.RedundantOwner && svc.configured)
                {
                    cfgdServices |= 4u;
                }

                if (svc.name == ServiceType.CCOTF && svc.configured)
                {
                    cfgdServices |= 8u;
                }

                if (svc.name == ServiceType.PRP && svc.configured)
                {
                    cfgdServices |= 16u;
                }
            }

            writer.Write(cfgdServices);

            // Check for error
            var error = Convert.ToByte(configDoc.ReadyHeader.IOError);
            // IOError becomes 0 or 1. The 35 reserved bytes after it bring the ready header to 112
            // bytes, ending at offset 192.
            writer.Write(error);
            FXMHelper.WriteReservedBytes(writer, 35);
        }

        /// <summary>Writes the dual master section for file FXM.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        private void CreateDualMasterSection(BinaryWriter writer)
        {
            // This is the start of the body. A zero-offset Seek only reports the position, which
            // equals the stream length here because every body is appended at the end.
            var logicalStreamLength = writer.Seek(0, SeekOrigin.Current);

            writer.Write(configDoc.DualMaster.DualMasterSettings.masterMode);
            writer.Write(FXMHelper.GetBytesFromIPAddress(configDoc.DualMaster.DualMasterSettings.activeIP));
            writer.Write(FXMHelper.GetBytesFromIPAddress(configDoc.DualMaster.DualMasterSettings.standbyIP));
            FXMHelper.PaddedWrite(writer, configDoc.DualMaster.DualMasterSettings.deviceNameA, 16);
            FXMHelper.PaddedWrite(writer, configDoc.DualMaster.DualMasterSettings.deviceNameB, 16);
            FXMHelper.WriteReservedBytes(writer, 7);

            // UpdateSectionTable must run right after the body is written, because it works out
            // the body's start as the current position minus this size.
            var totalLength = writer.Seek(0, SeekOrigin.Current);
            this.UpdateSectionTable(
                configDoc.DualMaster.id,
                configDoc.DualMaster.name,
                (double)configDoc.DualMaster.version,
                configDoc.DualMaster.enabled,
                (ushort)(totalLength - logicalStreamLength),
                writer);
        }

        /// <summary>Writes the FDR section for file FXM.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        private void CreateFDRSection(BinaryWriter writer)
        {
            // From FDR on, bodies are measured with BaseStream.Length. That matches the position,
            // since bodies only ever append.
            var initialLength = writer.BaseStream.Length;

            // Flag word: enabled sets bit 15 (32768), manualUpdateTrigger bit 9,
            // removeFileOnServer bit 7, storedMode bit 5 and enableServedMode bit 4. syncDirection
            // sets bit 6 only when it is exactly 1.
            ushort flags = 0;
            if (configDoc.FDR.enabled) flags |= 32768;
            if (configDoc.FDR.FDRSettings.manualUpdateTrigger) flags |= 512;
            if (configDoc.FDR.FDRSettings.removeFileOnServer) flags |= 128;
            if (configDoc.FDR.FDRSettings.syncDirection == 1) flags |= 64;
            if (configDoc.FDR.FDRSettings.storedMode) flags |= 32;
            if (configDoc.FDR.FDRSettings.enableServedMode) flags |= 16;
            // syncMode fills bits 2 and 3, so syncMode 2 gives 2 << 2 = 8. Values above 3 reach
            // bit 4 and up and merge with the flags set above.
            flags |= (ushort)(configDoc.FDR.FDRSettings.syncMode << 2);

            writer.Write(flags);
            writer.Write(FXMHelper.GetBytesFromIPAddress(configDoc.FDR.FDRSettings.serverIP1));
            writer.Write(FXMHelper.GetBytesFromIPAddress(configDoc.FDR.FDRSettings.serverIP2));
            writer.Write(configDoc.FDR.FDRSettings.controlInterval);

            FXMHelper.WriteReservedBytes(writer, 6);

            var finalLength = writer.BaseStream.Length;

            this.UpdateSectionTable(
                configDoc.FDR.id, 
                configDoc.FDR.name,
                (double)configDoc.FDR.version, 
                configDoc.FDR.enabled, 
                (ushort)(finalLength - initialLength), 
                writer);
        }

        /// <summary>Writes the SNMP section for file FXM.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        private void CreateSNMPSection(BinaryWriter writer)
        {
            long initialLength = writer.BaseStream.Length;

            // Two manager addresses and 2 reserved bytes come first. Then come fixed-width text
            // fields through PaddedWrite: three 32-byte agent strings and three 16-byte community
            // names.
            writer.Write(FXMHelper.GetBytesFromIPAddress(configDoc.SNMP.SNMPSettings.ipAddressManager1));
            writer.Write(FXMHelper.GetBytesFromIPAddress(configDoc.SNMP.SNMPSettings.ipAddressManager2));
            FXMHelper.WriteReservedBytes(writer, 2);

            FXMHelper.PaddedWrite(writer, configDoc.SNMP.SNMPSettings.AgentSettings.sysName, 32);
            FXMHelper.PaddedWrite(writer, configDoc.SNMP.SNMPSettings.AgentSettings.sysLocation, 32);
            FXMHelper.PaddedWrite(writer, configDoc.SNMP.SNMPSettings.AgentSettings.sysContact, 32);
            FXMHelper.PaddedWrite(writer, configDoc.SNMP.SNMPSettings.CommunityNames.getCommunityName, 16);
            FXMHelper.PaddedWrite(writer, configDoc.SNMP.SNMPSettings.CommunityNames.setCommunityName, 16);
            FXMHelper.PaddedWrite(writer, configDoc.SNMP.SNMPSettings.CommunityNames.trapCommunityName, 16);

            // Trap mask, one bit per trap in the order below, from cold start 1 up to enterprise
            // 64. All seven set gives 127.
            byte controlTrap = 0;
            if (configDoc.SNMP.SNMPSettings.ControlTrapSettings.coldStartTrap)
            {
                controlTrap |= 1;
            }

            if (configDoc.SNMP.SNMPSettings.ControlTrapSettings.warmStartTrap)
            {
                controlTrap |= 2;
            }

            if (configDoc.SNMP.SNMPSettings.ControlTrapSettings.linkDownTrap)
            {
                controlTrap |= 4;
            }

            if (configDoc.SNMP.SNMPSettings.ControlTrapSettings.linkUpTrap)
            {
                controlTrap |= 8;
            }

            if (configDoc.SNMP.SNMPSettings.ControlTrapSettings.authenticationFailureTrap)
            {
                controlTrap |= 16;
            }

            if (configDoc.SNMP.SNMPSettings.ControlTrapSettings.egpNeighbourLostTrap)
            {
                controlTrap |= 32;
            }

            if (configDoc.SNMP.SNMPSettings.ControlTrapSettings.enterpriseTrap)
            {
                controlTrap |= 64;
            }

            writer.Write(controlTrap);
            FXMHelper.WriteReservedBytes(writer, 3);

            long finalLength = writer.BaseStream.Length;
            UpdateSectionTable(
                configDoc.SNMP.id,
                configDoc.SNMP.name,
                (double)configDoc.SNMP.version,
                configDoc.SNMP.enabled,
                (ushort)(finalLength - initialLength), 
                writer);
        }

        /// <summary>Writes the Syslog server section for file FXM.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        private void CreateSyslogServerSection(BinaryWriter writer)
        {
            var initialLength = writer.BaseStream.Length;

            // Address, then the port as two bytes and the protocol as one, then 5 reserved bytes.
            writer.Write(FXMHelper.GetBytesFromIPAddress(configDoc.SyslogServer.SyslogServerSettings.serverIP));
            writer.Write(configDoc.SyslogServer.SyslogServerSettings.port);
            writer.Write(configDoc.SyslogServer.SyslogServerSettings.protocol);
            FXMHelper.WriteReservedBytes(writer, 5);

            var finalLength = writer.BaseStream.Length;
            this.UpdateSectionTable(
                configDoc.SyslogServer.id,
                configDoc.SyslogServer.name,
                (double)configDoc.SyslogServer.version, 
                configDoc.SyslogServer.enabled,
                (ushort)(finalLength - initialLength), 
                writer);
        }

        /// <summary>Writes the CCOTF section for file FXM.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        private void CreateCCOTFSection(BinaryWriter writer)
        {
            var initialLength = writer.BaseStream.Length;

            // A two-byte counter, a one-byte type and 6 reserved bytes make a fixed 9-byte body.
            writer.Write(configDoc.CCOTF.CCOTFSettings.ccotfCounter);
            writer.Write(configDoc.CCOTF.CCOTFSettings.ccotfType);
            FXMHelper.WriteReservedBytes(writer, 6);

            var finalLength = writer.BaseStream.Length;
            this.UpdateSectionTable(
                configDoc.CCOTF.id,
                configDoc.CCOTF.name,
                (double)configDoc.CCOTF.version,
                configDoc.CCOTF.enabled,
                (ushort)(finalLength - initialLength),
                writer);
        }

        /// <summary>Writes the QOS section for file FXM.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        private void CreateQOSSection(BinaryWriter writer)
        {
            var initialLength = writer.BaseStream.Length;

            // Body layout: 2 reserved bytes, eight 16-bit priority words, a version word of 1, two
            // port priority bytes and 4 reserved bytes, 26 bytes in all.
            writer.Write((ushort)0); // 2 byte reserved 

            // CIP urgent(implicit class 1 IO data)
            ushort cipUrgent = 0x3763; 
            // Each word packs the DSCP priority into bits 8 to 15, the 802.1Q tag into bits 4 to 7
            // and the queue into bits 0 to 3. DSCP 10, tag 2 and queue 1 give (10 << 8) | (2 << 4)
            // | 1 = 0x0A21. Tag and queue are not masked, so a value above 15 overlaps the field
            // above it.
            cipUrgent = configDoc.QOS.QOSSettings.CIPUrgent.DSCPPriority.value;
            cipUrgent <<= 4;
            cipUrgent |= configDoc.QOS.QOSSettings.CIPUrgent.Tag8021Q.value;
            cipUrgent <<= 4;
            cipUrgent |= configDoc.QOS.QOSSettings.CIPUrgent.Queue.value;
            writer.Write(cipUrgent);

            // CIP scheduled
            ushort cipScheduled = 0x2F52;
            cipScheduled = configDoc.QOS.QOSSettings.CIPScheduled.DSCPPriority.value;
            cipScheduled <<= 4;
            cipScheduled |= configDoc.QOS.QOSSettings.CIPScheduled.Tag8021Q.value;
            cipScheduled <<= 4;
            cipScheduled |= configDoc.QOS.QOSSettings.CIPScheduled.Queue.value;
            writer.Write(cipScheduled);

            // CIP high priority
            ushort cipHigh = 0x2B52;
            cipHigh = configDoc.QOS.QOSSettings.CIPHigh.DSCPPriority.value;
            cipHigh <<= 4;
            cipHigh |= configDoc.QOS.QOSSettings.CIPHigh.Tag8021Q.value;
            cipHigh <<= 4;
            cipHigh |= configDoc.QOS.QOSSettings.CIPHigh.Queue.value;
            writer.Write(cipHigh);

            // CIP low priority
            ushort cipLow = 0x1F31;
            cipLow = configDoc.QOS.QOSSettings.CIPLow.DSCPPriority.value;
            cipLow <<= 4;
            cipLow |= configDoc.QOS.QOSSettings.CIPLow.Tag8021Q.value;
            cipLow <<= 4;
            cipLow |= configDoc.QOS.QOSSettings.CIPLow.Queue.value;
            writer.Write(cipLow);
            
            // CIP explicit (class 3)
            ushort cipExplicit = 0x1B31;
            cipExplicit = configDoc.QOS.QOSSettings.CIPExplicit.DSCPPriority.value;
            cipExplicit <<= 4;
            cipExplicit |= configDoc.QOS.QOSSettings.CIPExplicit.Tag8021Q.value;
            cipExplicit <<= 4;
            cipExplicit |= configDoc.QOS.QOSSettings.CIPExplicit.Queue.value; 
            writer.Write(cipExplicit);

            // PTP general
            ushort ptpGeneral = 0x2F52;
            ptpGeneral = configDoc.QOS.QOSSettings.PTPGeneral.DSCPPriority.value;
            ptpGeneral <<= 4;
            ptpGeneral |= configDoc.QOS.QOSSettings.PTPGeneral.Tag8021Q.value;
            ptpGeneral <<= 4;
            ptpGeneral |= configDoc.QOS.QOSSettings.PTPGeneral.Queue.value;
            writer.Write(ptpGeneral);
            
            // PTP event
            ushort ptpEvent = 0x3B73;
            ptpEvent = configDoc.QOS.QOSSettings.PTPEvent.DSCPPriority.value;
            ptpEvent <<= 4;
            ptpEvent |= configDoc.QOS.QOSSettings.PTPEvent.Tag8021Q.value;
            ptpEvent <<= 4;
            ptpEvent |= configDoc.QOS.QOSSettings.PTPEvent.Queue.value;
            writer.Write(ptpEvent);

            // Default outbound
            ushort defaultOut = 0;
            // The default outbound word uses the same packing as the seven words before it.
            defaultOut = configDoc.QOS.QOSSettings.DefaultOutbound.DSCPPriority.value;
            defaultOut <<= 4;
            defaultOut |= configDoc.QOS.QOSSettings.DefaultOutbound.Tag8021Q.value;
            defaultOut <<= 4;
            defaultOut |= configDoc.QOS.QOSSettings.DefaultOutbound.Queue.value;
            writer.Write(defaultOut);

            writer.Write((ushort)1); // 2 byte version

            // Port Setting
            writer.Write(configDoc.QOS.PortSettings.port1Priority);
            writer.Write(configDoc.QOS.PortSettings.port2Priority);
            FXMHelper.WriteReservedBytes(writer, 4);

            var finalLength = writer.BaseStream.Length;
            this.UpdateSectionTable(
                configDoc.QOS.id,
                configDoc.QOS.name,
                (double)configDoc.QOS.version,
                configDoc.QOS.enabled,
                (ushort)(finalLength - initialLength),
                writer);
        }

        /// <summary>Writes the SNTP section for file FXM.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        private void CreateSNTPSection(BinaryWriter writer)
        {
            var initialLength = writer.BaseStream.Length;

            // Body: 2 reserved bytes, two server addresses, the two-byte polling period, four zero
            // words and 4 reserved bytes.
            writer.Write((ushort)0); // reserved

            writer.Write(FXMHelper.GetBytesFromIPAddress(configDoc.SNTP.SNTPSettings.primaryServer));
            writer.Write(FXMHelper.GetBytesFromIPAddress(configDoc.SNTP.SNTPSettings.secondaryServer));
            writer.Write(configDoc.SNTP.SNTPSettings.pollingPeriod);
            writer.Write((ushort)0); // utc offset reserved
            writer.Write((ushort)0); // current day reserved
            writer.Write((ushort)0); // drift reserved
            writer.Write((ushort)0); // reserved

            FXMHelper.WriteReservedBytes(writer, 4);

            var finalLength = writer.BaseStream.Length;
            this.UpdateSectionTable(
                configDoc.SNTP.id,
                configDoc.SNTP.name,
                (double)configDoc.SNTP.version,
                configDoc.SNTP.enabled,
                (ushort)(finalLength - initialLength),
                writer);
        }

        /// <summary>Writes the security section for file FXM.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        private void CreateSecuritySection(BinaryWriter writer)
        {
            var initialLength = writer.BaseStream.Length;

            // Each switch is a string passed to Convert.ToBoolean. "true" or "false" in any case
            // parse, a missing attribute (null) counts as false, and any other text throws
            // FormatException, failing the whole run. Bits: ftp 1, firmwareUpgrade 2, webServer 4,
            // eipServer 8, accessControlList 16, snmp 32, ntpServer 64, sysLog 128.
            uint cfg = 0;
            if (Convert.ToBoolean(configDoc.Security.SecuritySettings.ftp))
            {
                cfg |= 1u;
            }

            if (Convert.ToBoolean(configDoc.Security.SecuritySettings.firmwareUpgrade))
            {
                cfg |= 2u;
            }

            if (Convert.ToBoolean(configDoc.Security.SecuritySettings.webServer))
            {
                cfg |= 4u;
            }

            if (Convert.ToBoolean(configDoc.Security.SecuritySettings.eipServer))
            {
                cfg |= 8u;
            }

            if (Convert.ToBoolean(configDoc.Security.SecuritySettings.accessControlList))
            {
                cfg |= 16u;
            }

            if (Convert.ToBoolean(configDoc.Security.SecuritySettings.snmp))
            {
                cfg |= 32u;
            }

            if (Convert.ToBoolean(configDoc.Security.SecuritySettings.ntpServer))
            {
                cfg |= 64u;
            }

            if (Convert.ToBoolean(configDoc.Security.SecuritySettings.sysLog))
            {
                cfg |= 128u;
            }

            writer.Write(cfg);
            writer.Write(4); // Hash Length - PBKDF2 has a fixed length

            // FirmwareSaltPwd is hex text read two characters per byte, so "0A1B" gives 0x0A and
            // 0x1B. An odd length makes the last Substring run past the end and throw, and a null
            // value throws too; either way GenerateBinary returns false.
            var data = Enumerable.Range(0, configDoc.Security.FirmwareSaltPwd.Length).Where(x => x % 2 == 0)
            .Select(x => Convert.ToByte(configDoc.Security.FirmwareSaltPwd.Substring(x, 2), 16)).ToArray();

            // The byte count comes before the bytes, little-endian as BinaryWriter always writes,
            // so "0A1B" gives 02 00 0A 1B.
            writer.Write((ushort)data.Length);
            writer.Write(data);

            var finalLength = writer.BaseStream.Length;
            UpdateSectionTable(
                configDoc.Security.id,
                configDoc.Security.name,
                (double)configDoc.Security.version,
                configDoc.Security.enabled,
                (ushort)(finalLength - initialLength),
                writer);
        }

        /// <summary>Writes the ACL section for file FXM.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        private void CreateACLSection(BinaryWriter writer)
        {
            // The start is taken from Position, which equals Length here since bodies only append.
            var logicalStreamLength = writer.BaseStream.Position;

            // The entry count is written as two bytes, so more than 65535 entries wraps. Then come
            // 2 reserved bytes and one record per entry, in list order.
            writer.Write((ushort)configDoc.AccessControlList.ACLEntries.Count);
            FXMHelper.WriteReservedBytes(writer, 2);

            // Write ACL data
            foreach (var entry in configDoc.AccessControlList.ACLEntries)
            {
                // Each record: the subnet flag as a two-byte 1 or 0, the address, the mask, 2
                // reserved bytes, then a 32-bit service mask of ftp 1, eipServer 2, snmp 4, http
                // 8.
                writer.Write((ushort)(entry.AclEntrySettings.addressIsSubnet ? 1 : 0));
                writer.Write(FXMHelper.GetBytesFromIPAddress(entry.AclEntrySettings.ipAddress));
                writer.Write(FXMHelper.GetBytesFromIPAddress(entry.AclEntrySettings.subnetMask));
                FXMHelper.WriteReservedBytes(writer, 2);
                var services = 0u;
                if (entry.AclServices.ftp)
                {
                    services |= 1u;
                }

                if (entry.AclServices.eipServer)
                {
                    services |= 2u;
                }

                if (entry.AclServices.snmp)
                {
                    services |= 4u;
                }

                if (entry.AclServices.http)
                {
                    services |= 8u;
                }

                writer.Write(services);
            }

            // Update section table
            var finalLength = writer.BaseStream.Length;
            this.UpdateSectionTable(
                configDoc.AccessControlList.id,
                configDoc.AccessControlList.name,
                (double)configDoc.AccessControlList.version,
                configDoc.AccessControlList.enabled,
                (ushort)(finalLength - logicalStreamLength),
                writer);
        }

        /// <summary>Writes the LLDP section for file FXM.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        private void CreateLLDPSection(BinaryWriter writer)
        {
            var initialLength = writer.BaseStream.Length;

            // The notification flag is bit 0 and the remote table change trap is bit 1.
            ushort cfgFlags = 0;
            if (configDoc.LLDP.LLDPSettings.enableNotification)
            {
                cfgFlags |= 1;
            }

            if (configDoc.LLDP.LLDPSettings.enableRemoteTableChangeTrap)
            {
                cfgFlags |= 2;
            }

            writer.Write(cfgFlags);
            // The field types set the widths: agent mode, hold multiplier and reinitialization
            // delay are one byte each, while message interval and transmit delay are two bytes
            // each.
            writer.Write(configDoc.LLDP.LLDPSettings.agentOperationMode);
            writer.Write(configDoc.LLDP.LLDPSettings.messageInterval);
            writer.Write(configDoc.LLDP.LLDPSettings.messageHoldMultipliers);
            writer.Write(configDoc.LLDP.LLDPSettings.reinitializationDelay);
            writer.Write(configDoc.LLDP.LLDPSettings.transmitDelay);

            // TLV mask: port descriptor 1, system name 2, system description 4, system
            // capabilities 8, management address 16.
            ushort tlvPkt = 0;
            if (configDoc.LLDP.LLDPSettings.portDescriptorTLV)
            {
                tlvPkt |= 1;
            }

            if (configDoc.LLDP.LLDPSettings.systemNameTLV)
            {
                tlvPkt |= 2;
            }

            if (configDoc.LLDP.LLDPSettings.systemDescriptionTLV)
            {
                tlvPkt |= 4;
            }

            if (configDoc.LLDP.LLDPSettings.systemCapabilitiesTLV)
            {
                tlvPkt |= 8;
            }

            if (configDoc.LLDP.LLDPSettings.managementAddressTLV)
            {
                tlvPkt |= 16;
            }

            // Bit 32 comes from the FDR section's enableServedMode, not from LLDPSettings, so
            // changing that FDR setting also changes this LLDP word.
            if (configDoc.FDR.FDRSettings.enableServedMode)
            {
                tlvPkt |= 32;
            }

            writer.Write(tlvPkt);
            writer.Write(configDoc.LLDP.LLDPSettings.transmitDelay);
            writer.Write(configDoc.LLDP.LLDPSettings.notificationInterval);
            FXMHelper.WriteReservedBytes(writer, 5);

            var finalLength = writer.BaseStream.Length;
            this.UpdateSectionTable(
                configDoc.LLDP.id,
                configDoc.LLDP.name,
                (double)configDoc.LLDP.version,
                configDoc.LLDP.enabled,
                (ushort)(finalLength - initialLength),
                writer);
        }

        /// <summary>Writes the Field bus section for file FXM.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        private void CreateFieldBusSection(BinaryWriter writer)
        {
            var initialLength = writer.BaseStream.Length;

            // Three one-byte settings lead the body.
            writer.Write(configDoc.FieldBus.FieldBusSettings.fieldbusType);
            writer.Write(configDoc.FieldBus.FieldBusSettings.fallbackStrategy);
            writer.Write(configDoc.FieldBus.FieldBusSettings.operatingMode);

            // Pad dummy 0 at the beginning if the value length is not even.
            var customDataLength = (uint)configDoc.FieldBus.FieldBusSettings.CustomData.value.Length;
            // Custom data is hex text. An odd length gets a leading "0" so it splits into whole
            // bytes: "ABC" becomes "0ABC", length 4, written as 2 data bytes. A null value has
            // already thrown on Length above.
            var appendedVal = configDoc.FieldBus.FieldBusSettings.CustomData.value;
            if (customDataLength % 2 != 0)
            {
                appendedVal = "0" + configDoc.FieldBus.FieldBusSettings.CustomData.value;
                customDataLength++;
            }

            // customDataLength is a uint, so this byte count takes four bytes, unlike the two-byte
            // device count after it.
            writer.Write(customDataLength / 2);
            var devices = configDoc.FieldBus.FieldBusSettings.Devices;
            writer.Write((ushort)devices.Count);
            FXMHelper.WriteReservedBytes(writer, 7);
            // Each device record is 8 bytes: id, address and enabled as one byte each, then 5
            // reserved. Convert.ToByte throws OverflowException for an address above 255, which
            // fails the run.
            foreach (var device in devices)
            {
                writer.Write(device.id);
                writer.Write(Convert.ToByte(device.deviceAddress));
                writer.Write(Convert.ToByte(device.enabled));
                FXMHelper.WriteReservedBytes(writer, 5);
            }

            // Write custom data 
            writer.Write(FXMHelper.GetBytesFromHexString(appendedVal));
            var finalLength = writer.BaseStream.Length;

            this.UpdateSectionTable(
                configDoc.FieldBus.id,
                configDoc.FieldBus.name,
                (double)configDoc.FieldBus.version,
                configDoc.FieldBus.enabled,
                (ushort)(finalLength - initialLength),
                writer);
        }

        /// <summary>Writes the EIP section for file FXM.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        private void CreateEIPSection(BinaryWriter writer)
        {
            var initialLength = writer.BaseStream.Length;

            // Flag word: redundant owner check sets bit 5 (32), signature check bit 4 (16, parsed
            // from a string as in the security section), CCOTF counter check bit 3 and HSBY state
            // check bit 2.
            uint flags = 0;
            if (configDoc.EthernetIP.EthernetIPSettings.reduntantOwnerCheck)
            {
                flags |= 32u;
            }

            if (Convert.ToBoolean(configDoc.EthernetIP.EthernetIPSettings.enableSignatureCheck))
            {
                flags |= 16u;
            }

            if (configDoc.EthernetIP.EthernetIPSettings.ccotfCounterCheck)
            {
                flags |= 8u;
            }

            if (configDoc.EthernetIP.EthernetIPSettings.hsbyStateCheck)
            {
                flags |= 4u;
            }

            // plcStopBehavior is ORed in without a mask. Values 0 to 3 stay in bits 0 and 1;
            // larger ones overlap the check bits.
            flags |= Convert.ToUInt32(configDoc.EthernetIP.EthernetIPSettings.plcStopBehavior);
            writer.Write(flags);
            writer.Write(configDoc.EthernetIP.EthernetIPSettings.signature);
            // The assembly count is cast to one byte, so 256 assemblies writes 0 while all their
            // records are still written below.
            writer.Write((byte)configDoc.EthernetIP.EthernetIPSettings.Assemblies.Count);
            writer.Write(configDoc.EthernetIP.EthernetIPSettings.holdupTime);
            writer.Write(configDoc.EthernetIP.EthernetIPSettings.timeoutMultipliers);
            writer.Write(configDoc.EthernetIP.EthernetIPSettings.minOTRPI);
            writer.Write(configDoc.EthernetIP.EthernetIPSettings.maxOTRPI);
            writer.Write(configDoc.EthernetIP.EthernetIPSettings.minTORPI);
            writer.Write(configDoc.EthernetIP.EthernetIPSettings.maxTORPI);
            FXMHelper.WriteReservedBytes(writer, 16);

            var assemblies = configDoc.EthernetIP.EthernetIPSettings.Assemblies;
            foreach (var assembly in assemblies)
            {
                // Each assembly record is 22 bytes: instance 2, type 1, IO signature 4, size 2,
                // mode 1 and 12 reserved.
                writer.Write(assembly.instanceNumber);
                writer.Write(assembly.assemblyType);
                writer.Write(assembly.ioSignature);
                writer.Write(assembly.assemblySize);
                writer.Write(assembly.operatingMode);
                FXMHelper.WriteReservedBytes(writer, 12);
            }

            var finalLength = writer.BaseStream.Length;
            UpdateSectionTable(
                configDoc.EthernetIP.id,
                configDoc.EthernetIP.name,
                (double)configDoc.EthernetIP.version,
                configDoc.EthernetIP.enabled,
                (ushort)(finalLength - initialLength),
                writer);
        }

        /// <summary>Writes the DataCrossing section for file FXM.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        private void CreateDataCrossingSection(BinaryWriter writer)
        {
            var initialLength = writer.BaseStream.Length;
            // Header: the block count as two bytes, blockEntrySize cast to one byte, and 9
            // reserved bytes, 12 bytes in all.
            writer.Write((ushort)configDoc.DataCrossing.DataBlocks.DataBlock.Count);
            writer.Write((byte)configDoc.DataCrossing.DataBlocks.blockEntrySize);
            FXMHelper.WriteReservedBytes(writer, 9);

            // Write datacrossing block data
            var blocksList = configDoc.DataCrossing.DataBlocks.DataBlock;
            foreach (var dataBlock in blocksList)
            {
                // The fixed part of each entry is 16 bytes: four 2-byte fields, four 1-byte
                // fields, the 2-byte ioBufferOffset and 2 reserved.
                writer.Write(dataBlock.id);
                writer.Write(dataBlock.blockSize);
                writer.Write(dataBlock.assemblyInstance);
                writer.Write(dataBlock.assemblyOffset);
                writer.Write(dataBlock.datatType);
                writer.Write(dataBlock.ioType);
                writer.Write(dataBlock.stationAddress);
                writer.Write(dataBlock.deviceId);
                writer.Write(dataBlock.ioBufferOffset);
                FXMHelper.WriteReservedBytes(writer, 2);

                // Entries larger than 16 bytes carry extra data: the decoded extendedInfo hex when
                // present, otherwise blockEntrySize − 16 zero bytes, so size 24 with no
                // extendedInfo adds 8 zeros. At 16 or less, extendedInfo is ignored.
                if (configDoc.DataCrossing.DataBlocks.blockEntrySize > 16)
                {
                    if (dataBlock.extendedInfo != null)
                    {
                        writer.Write(FXMHelper.GetBytesFromHexString(dataBlock.extendedInfo));
                    }
                    else
                    {
                        FXMHelper.WriteReservedBytes(writer, (ushort)(configDoc.DataCrossing.DataBlocks.blockEntrySize - 16));
                    }
                }
            }

            var finalLength = writer.BaseStream.Length;
            this.UpdateSectionTable(
                configDoc.DataCrossing.id,
                configDoc.DataCrossing.name,
                (double)configDoc.DataCrossing.version,
                configDoc.DataCrossing.enabled,
                (ushort)(finalLength - initialLength),
                writer);
        }

        /// <summary>Updates the given section table for file FXM.</summary>
        /// <param name="id">Given section table id</param>
        /// <param name="sectionname">Given section table sectionname</param>
        /// <param name="version">Given section table version</param>
        /// <param name="enabled">Given section table enabled</param> 
        /// <param name="size">Given section table size</param>
        /// <param name="writer">Binary writer used to write</param>
        private void UpdateSectionTable(byte id, string sectionname, double version, bool enabled, ushort size, BinaryWriter writer)
        {
            // Builds one 28-byte entry on a zeroed list and appends it to sectionData. Byte 0 is
            // the id, bytes 1 to 20 the ASCII name zero-filled, 21 and 22 the version's fraction
            // and integer parts, 23–24 the body start, 25–26 the size, and 27 enabled as 0 or 1.
            var sectionHeader = new List<byte>(28);
            var i = 0;
            var zeroVal = new byte[28];

            sectionHeader.AddRange(zeroVal);
            sectionHeader[i++] = id;

            // Encoding.ASCII turns non-ASCII characters into "?". A name over 20 bytes pushes i
            // back so later fields overwrite its tail, and one over 27 bytes indexes past the
            // entry and throws.
            var sectionNameArr = Encoding.ASCII.GetBytes(sectionname);
            foreach (var b in sectionNameArr)
            {
                sectionHeader[i] = b;
                i++;
            }

            // The body start is counted from the end of both headers: position minus 80, minus
            // 112, minus size. For a first body of 50 bytes the stream is at 242, and 242 − 192 −
            // 50 = 0, so the next body starts at 50. The writer must still be at the end of the
            // body just written.
            long logicalStart = writer.Seek(0, SeekOrigin.Current) - 80 - 112 - size;
            i += 20 - sectionNameArr.Length; // skip the buffer space

            sectionHeader[i++] = (byte)FXMHelper.GetFractionPart(version);
            sectionHeader[i++] = (byte)FXMHelper.GetIntergerPart(version);

            // Start and size are cut to 16 bits, so offsets past 65535 within the body area wrap.
            var logicalStreamStart = (ushort)logicalStart;
            // BitConverter gives the machine's byte order, low byte first on little-endian hosts,
            // whereas BinaryWriter always writes little-endian.
            var temp = BitConverter.GetBytes(logicalStreamStart);
            sectionHeader[i++] = temp[0];
            sectionHeader[i++] = temp[1];

            temp = BitConverter.GetBytes(size);
            sectionHeader[i++] = temp[0];
            sectionHeader[i++] = temp[1];

            sectionHeader[i] = Convert.ToByte(enabled);

            // Entries are appended in call order, which is the order the table takes in the file.
            sectionData.AddRange(sectionHeader);
        }
    }
}
