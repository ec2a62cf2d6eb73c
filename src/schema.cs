namespace SE.FXM.BinaryGenerator {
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
}
