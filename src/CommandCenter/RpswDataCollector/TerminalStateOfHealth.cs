using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Fenvivia.Retail.CommandCenter
{
	[GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[Serializable]
	[DesignerCategoryAttribute("code")]
	[DebuggerStepThroughAttribute()]
	[XmlTypeAttribute(Namespace="http://tempuri.org/TerminalStateOfHealth.xsd")]
	[XmlRootAttribute(Namespace="http://tempuri.org/TerminalStateOfHealth.xsd", IsNullable=false)]
	public class TerminalStateOfHealth
	{
		
		[XmlArrayItemAttribute(IsNullable=false)]
		public DeviceStateOfHealth[] Devices;
	}
	
	[GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[Serializable]
	[DesignerCategoryAttribute("code")]
	[DebuggerStepThroughAttribute()]
	[XmlTypeAttribute(Namespace="http://tempuri.org/TerminalStateOfHealth.xsd")]
	public class DeviceStateOfHealth
	{
		
		[XmlAttributeAttribute()]
		public string source;
		
		[XmlAttributeAttribute()]
		public string device;
		
		[XmlAttributeAttribute()]
		public StateOfHealth state;
		
		[XmlAttributeAttribute()]
		public string description;
	}
}
