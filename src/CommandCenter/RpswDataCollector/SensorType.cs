namespace Fenvivia.Retail.CommandCenter {
    using System.Xml.Serialization;

    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/TerminalDynamicData.xsd")]
    public enum SensorType {
        
        /// <remarks/>
        Fan,
        
        /// <remarks/>
        Temperature,
        
        /// <remarks/>
        Voltage,
    }
}
