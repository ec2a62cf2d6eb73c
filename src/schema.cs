namespace SE.FXM.BinaryGenerator {
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public enum DeviceClassType {
        
        Class1,
        
        Class2,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public enum DeviceProfileType {
        
        CIDR,
        
        CIMR,
        
        DID,
        
        DIDR,
        
        DIMR,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public enum ServiceType {
        
        QOS,
        
        RSTP,
        
        RedundantOwner,
        
        CCOTF,
        
        PRP,
    }

    /// <summary>The root of the XML configuration that FxmBinGenerator reads.</summary>
    public class Configuration {
        public Header Header;
        public ReadyHeader ReadyHeader;
        public DualMaster DualMaster;
        public FDR FDR;
        public SNMP SNMP;
        public QOS QOS;
        public SNTP SNTP;
        public Security Security;
        public AccessControlList AccessControlList;
        public LLDP LLDP;
        public SyslogServer SyslogServer;
        public CCOTF CCOTF;
        public EthernetIP EthernetIP;
        public DataCrossing DataCrossing;
        public FieldBus FieldBus;
    }

    /// <summary>The device and creator facts written to the 80-byte header.</summary>
    public class Header {
        public DeviceInfo DeviceInfo;
        public ConfigInfo ConfigInfo;
    }

    /// <summary>The device the file is made for.</summary>
    public class DeviceInfo {
        [XmlAttribute] public string productIdentifier;
        [XmlAttribute] public uint productCode;
        [XmlAttribute] public decimal hardwareId;
        [XmlAttribute] public decimal fwVersion;
        public ushort CCOTFCounter;
    }

    /// <summary>The tool that created the configuration.</summary>
    public class ConfigInfo {
        [XmlAttribute] public string creatorInfo;
        [XmlAttribute] public decimal createrVersion;
    }

    /// <summary>The names, classes, profiles and services written to the 112-byte ready header.</summary>
    public class ReadyHeader {
        [XmlAttribute] public decimal version;
        [XmlAttribute] public string deviceName;
        [XmlAttribute] public string tagName;
        [XmlAttribute] public DeviceClassType configuredClass;
        [XmlAttribute] public DeviceProfileType configuredProfile;
        public List<DeviceClass> DeviceClassifications = new List<DeviceClass>();
        public List<DeviceProfile> DeviceProfiles = new List<DeviceProfile>();
        public List<Service> Services = new List<Service>();
        public bool IOError;
    }

    /// <summary>One device class the device belongs to.</summary>
    public class DeviceClass {
        [XmlAttribute] public DeviceClassType name;
    }

    /// <summary>One profile the device supports.</summary>
    public class DeviceProfile {
        [XmlAttribute] public DeviceProfileType name;
    }

    /// <summary>One service the device offers, and whether it is configured.</summary>
    public class Service {
        [XmlAttribute] public ServiceType name;
        [XmlAttribute] public bool configured;
    }

    /// <summary>The four attributes that each section writes to its table entry.</summary>
    public abstract class Section {
        [XmlAttribute] public byte id;
        [XmlAttribute] public string name;
        [XmlAttribute] public decimal version;
        [XmlAttribute] public bool enabled;
    }

    /// <summary>The dual master section.</summary>
    public class DualMaster : Section {
        public DualMasterSettings DualMasterSettings;
    }

    /// <summary>The dual master settings.</summary>
    public class DualMasterSettings {
        [XmlAttribute] public byte masterMode;
        [XmlAttribute] public string activeIP;
        [XmlAttribute] public string standbyIP;
        [XmlAttribute] public string deviceNameA;
        [XmlAttribute] public string deviceNameB;
    }

    /// <summary>The FDR section.</summary>
    public class FDR : Section {
        public FDRSettings FDRSettings;
    }

    /// <summary>The FDR settings.</summary>
    public class FDRSettings {
        [XmlAttribute] public bool manualUpdateTrigger;
        [XmlAttribute] public bool removeFileOnServer;
        [XmlAttribute] public byte syncDirection;
        [XmlAttribute] public bool storedMode;
        [XmlAttribute] public bool enableServedMode;
        [XmlAttribute] public byte syncMode;
        [XmlAttribute] public string serverIP1;
        [XmlAttribute] public string serverIP2;
        [XmlAttribute] public ushort controlInterval;
    }

    /// <summary>The SNMP section.</summary>
    public class SNMP : Section {
        public SNMPSettings SNMPSettings;
    }

    /// <summary>The SNMP settings.</summary>
    public class SNMPSettings {
        [XmlAttribute] public string ipAddressManager1;
        [XmlAttribute] public string ipAddressManager2;
        public AgentSettings AgentSettings;
        public CommunityNames CommunityNames;
        public ControlTrapSettings ControlTrapSettings;
    }

    /// <summary>The SNMP agent's names.</summary>
    public class AgentSettings {
        [XmlAttribute] public string sysName;
        [XmlAttribute] public string sysLocation;
        [XmlAttribute] public string sysContact;
    }

    /// <summary>The SNMP community names.</summary>
    public class CommunityNames {
        [XmlAttribute] public string getCommunityName;
        [XmlAttribute] public string setCommunityName;
        [XmlAttribute] public string trapCommunityName;
    }

    /// <summary>The SNMP traps that are sent.</summary>
    public class ControlTrapSettings {
        [XmlAttribute] public bool coldStartTrap;
        [XmlAttribute] public bool warmStartTrap;
        [XmlAttribute] public bool linkDownTrap;
        [XmlAttribute] public bool linkUpTrap;
        [XmlAttribute] public bool authenticationFailureTrap;
        [XmlAttribute] public bool egpNeighbourLostTrap;
        [XmlAttribute] public bool enterpriseTrap;
    }

    /// <summary>The QOS section.</summary>
    public class QOS : Section {
        public QOSSettings QOSSettings;
        public PortSettings PortSettings;
    }

    /// <summary>The priorities of each kind of traffic.</summary>
    public class QOSSettings {
        public TrafficPriority CIPUrgent;
        public TrafficPriority CIPScheduled;
        public TrafficPriority CIPHigh;
        public TrafficPriority CIPLow;
        public TrafficPriority CIPExplicit;
        public TrafficPriority PTPGeneral;
        public TrafficPriority PTPEvent;
        public TrafficPriority DefaultOutbound;
    }

    /// <summary>The DSCP priority, 802.1Q tag and queue of one kind of traffic.</summary>
    public class TrafficPriority {
        public PriorityValue DSCPPriority;
        public PriorityValue Tag8021Q;
        public PriorityValue Queue;
    }

    /// <summary>One priority value.</summary>
    public class PriorityValue {
        [XmlAttribute] public byte value;
    }

    /// <summary>The priorities of the two ports.</summary>
    public class PortSettings {
        [XmlAttribute] public byte port1Priority;
        [XmlAttribute] public byte port2Priority;
    }

    /// <summary>The SNTP section.</summary>
    public class SNTP : Section {
        public SNTPSettings SNTPSettings;
    }

    /// <summary>The SNTP settings.</summary>
    public class SNTPSettings {
        [XmlAttribute] public string primaryServer;
        [XmlAttribute] public string secondaryServer;
        [XmlAttribute] public ushort pollingPeriod;
    }

    /// <summary>The security section.</summary>
    public class Security : Section {
        public SecuritySettings SecuritySettings;
        public string FirmwareSaltPwd;
    }

    /// <summary>The security switches, each "true" or "false".</summary>
    public class SecuritySettings {
        [XmlAttribute] public string ftp;
        [XmlAttribute] public string firmwareUpgrade;
        [XmlAttribute] public string webServer;
        [XmlAttribute] public string eipServer;
        [XmlAttribute] public string accessControlList;
        [XmlAttribute] public string snmp;
        [XmlAttribute] public string ntpServer;
        [XmlAttribute] public string sysLog;
    }

    /// <summary>The access control list section.</summary>
    public class AccessControlList : Section {
        public List<ACLEntry> ACLEntries = new List<ACLEntry>();
    }

    /// <summary>One access control list entry.</summary>
    public class ACLEntry {
        public AclEntrySettings AclEntrySettings;
        public AclServices AclServices;
    }

    /// <summary>The address an access control list entry allows.</summary>
    public class AclEntrySettings {
        [XmlAttribute] public bool addressIsSubnet;
        [XmlAttribute] public string ipAddress;
        [XmlAttribute] public string subnetMask;
    }

    /// <summary>The services an access control list entry allows.</summary>
    public class AclServices {
        [XmlAttribute] public bool ftp;
        [XmlAttribute] public bool eipServer;
        [XmlAttribute] public bool snmp;
        [XmlAttribute] public bool http;
    }

    /// <summary>The LLDP section.</summary>
    public class LLDP : Section {
        public LLDPSettings LLDPSettings;
    }

    /// <summary>The LLDP settings.</summary>
    public class LLDPSettings {
        [XmlAttribute] public bool enableNotification;
        [XmlAttribute] public bool enableRemoteTableChangeTrap;
        [XmlAttribute] public bool portDescriptorTLV;
        [XmlAttribute] public bool systemNameTLV;
        [XmlAttribute] public bool systemDescriptionTLV;
        [XmlAttribute] public bool systemCapabilitiesTLV;
        [XmlAttribute] public bool managementAddressTLV;
        [XmlAttribute] public byte agentOperationMode;
        [XmlAttribute] public ushort messageInterval;
        [XmlAttribute] public byte messageHoldMultipliers;
        [XmlAttribute] public byte reinitializationDelay;
        [XmlAttribute] public ushort transmitDelay;
        [XmlAttribute] public ushort notificationInterval;
    }

    /// <summary>The syslog server section.</summary>
    public class SyslogServer : Section {
        public SyslogServerSettings SyslogServerSettings;
    }

    /// <summary>The syslog server settings.</summary>
    public class SyslogServerSettings {
        [XmlAttribute] public string serverIP;
        [XmlAttribute] public ushort port;
        [XmlAttribute] public byte protocol;
    }

    /// <summary>The CCOTF section.</summary>
    public class CCOTF : Section {
        public CCOTFSettings CCOTFSettings;
    }

    /// <summary>The CCOTF settings.</summary>
    public class CCOTFSettings {
        [XmlAttribute] public ushort ccotfCounter;
        [XmlAttribute] public byte ccotfType;
    }

    /// <summary>The EtherNet/IP section.</summary>
    public class EthernetIP : Section {
        public EthernetIPSettings EthernetIPSettings;
    }

    /// <summary>The EtherNet/IP settings and assemblies.</summary>
    public class EthernetIPSettings {
        [XmlAttribute] public bool reduntantOwnerCheck;
        [XmlAttribute] public bool ccotfCounterCheck;
        [XmlAttribute] public bool hsbyStateCheck;
        [XmlAttribute] public string enableSignatureCheck;
        [XmlAttribute] public byte plcStopBehavior;
        [XmlAttribute] public uint signature;
        [XmlAttribute] public ushort holdupTime;
        [XmlAttribute] public byte timeoutMultipliers;
        [XmlAttribute] public uint minOTRPI;
        [XmlAttribute] public uint maxOTRPI;
        [XmlAttribute] public uint minTORPI;
        [XmlAttribute] public uint maxTORPI;
        public List<Assembly> Assemblies = new List<Assembly>();
    }

    /// <summary>One EtherNet/IP assembly.</summary>
    public class Assembly {
        [XmlAttribute] public ushort instanceNumber;
        [XmlAttribute] public byte assemblyType;
        [XmlAttribute] public uint ioSignature;
        [XmlAttribute] public ushort assemblySize;
        [XmlAttribute] public byte operatingMode;
    }

    /// <summary>The data crossing section.</summary>
    public class DataCrossing : Section {
        public DataBlocks DataBlocks;
    }

    /// <summary>The data blocks and the size of each block's entry.</summary>
    public class DataBlocks {
        [XmlAttribute] public ushort blockEntrySize;
        [XmlElement("DataBlock")] public List<DataBlock> DataBlock = new List<DataBlock>();
    }

    /// <summary>One data block.</summary>
    public class DataBlock {
        [XmlAttribute] public ushort id;
        [XmlAttribute] public ushort blockSize;
        [XmlAttribute] public ushort assemblyInstance;
        [XmlAttribute] public ushort assemblyOffset;
        [XmlAttribute] public byte datatType;
        [XmlAttribute] public byte ioType;
        [XmlAttribute] public byte stationAddress;
        [XmlAttribute] public byte deviceId;
        [XmlAttribute] public ushort ioBufferOffset;
        [XmlAttribute] public string extendedInfo;
    }

    /// <summary>The field bus section.</summary>
    public class FieldBus : Section {
        public FieldBusSettings FieldBusSettings;
    }

    /// <summary>The field bus settings, custom data and devices.</summary>
    public class FieldBusSettings {
        [XmlAttribute] public byte fieldbusType;
        [XmlAttribute] public byte fallbackStrategy;
        [XmlAttribute] public byte operatingMode;
        public CustomData CustomData;
        public List<Device> Devices = new List<Device>();
    }

    /// <summary>The field bus custom data, as hex text.</summary>
    public class CustomData {
        [XmlAttribute] public string value;
    }

    /// <summary>One field bus device.</summary>
    public class Device {
        [XmlAttribute] public byte id;
        [XmlAttribute] public ushort deviceAddress;
        [XmlAttribute] public bool enabled;
    }
}
