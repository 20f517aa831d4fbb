namespace Fenvivia.Retail.CommandCenter 
{
    using System.Xml.Serialization;

    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/TerminalStateOfHealth.xsd")]
    public enum StateOfHealth {
        
        /// <remarks/>
        Healthy,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Attention Soon Low")]
        AttentionSoonLow,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Attention Soon High")]
        AttentionSoonHigh,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Attention Now Low")]
        AttentionNowLow,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Attention Now High")]
        AttentionNowHigh,
    }
}
