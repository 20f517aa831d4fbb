using System;
using System.Xml.Serialization;

namespace Fenvivia.Retail.CommandCenter
{
   [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
   [System.SerializableAttribute()]
   [System.Diagnostics.DebuggerStepThroughAttribute()]
   [System.ComponentModel.DesignerCategoryAttribute("code")]
   [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://tempuri.org/TerminalDynamicData.xsd", IsNullable = false)]
   [XmlType(Namespace = "http://tempuri.org/TerminalDynamicData.xsd")]
   public class TerminalDynamicData
   {
      [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable = false)]
      public Sensor[] Sensors;

      [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable = false)]
      public Odometer[] Odometers;
   }

   [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
   [System.SerializableAttribute()]
   [System.Diagnostics.DebuggerStepThroughAttribute()]
   [System.ComponentModel.DesignerCategoryAttribute("code")]
   [XmlType(Namespace = "http://tempuri.org/TerminalDynamicData.xsd")]
   public class Sensor
   {
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public SensorType type;

      [System.Xml.Serialization.XmlAttributeAttribute()]
      public string name;

      [System.Xml.Serialization.XmlAttributeAttribute()]
      public string value;
   }

   [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
   [System.SerializableAttribute()]
   [System.Diagnostics.DebuggerStepThroughAttribute()]
   [System.ComponentModel.DesignerCategoryAttribute("code")]
   [XmlType(Namespace = "http://tempuri.org/TerminalDynamicData.xsd")]
   public class Odometer
   {
      [System.Xml.Serialization.XmlAttributeAttribute()]
      public string device;

      [System.Xml.Serialization.XmlAttributeAttribute()]
      public string name;

      [System.Xml.Serialization.XmlAttributeAttribute()]
      public string value;
   }
}
