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
	[XmlTypeAttribute(Namespace="http://tempuri.org/TerminalData.xsd")]
	[XmlRootAttribute(Namespace="http://tempuri.org/TerminalData.xsd", IsNullable=false)]
	public class TerminalData
	{
		
		public Terminal Terminal;
		
		public Bios Bios;
		
		public Chassis Chassis;
		
		public GoldDrive GoldDrive;
	}
	
	[GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[Serializable]
	[DesignerCategoryAttribute("code")]
	[DebuggerStepThroughAttribute()]
	[XmlTypeAttribute(Namespace="http://tempuri.org/TerminalData.xsd")]
	public class Terminal
	{
		
		[XmlAttributeAttribute()]
		public string manufacturer;
		
		[XmlAttributeAttribute()]
		public string classModel;
		
		[XmlAttributeAttribute()]
		public string serialNumber;
		
		[XmlAttributeAttribute()]
		public string motherboardId;
	}
	
	[GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[Serializable]
	[DesignerCategoryAttribute("code")]
	[DebuggerStepThroughAttribute()]
	[XmlTypeAttribute(Namespace="http://tempuri.org/TerminalData.xsd")]
	public class GoldDrive
	{
		
		[XmlAttributeAttribute()]
		public string partNumber;
		
		[XmlAttributeAttribute()]
		public string lpin;
		
		[XmlAttributeAttribute()]
		public string version;
	}
	
	[GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[Serializable]
	[DesignerCategoryAttribute("code")]
	[DebuggerStepThroughAttribute()]
	[XmlTypeAttribute(Namespace="http://tempuri.org/TerminalData.xsd")]
	public class Chassis
	{
		
		[XmlAttributeAttribute()]
		public string manufacturer;
		
		[XmlAttributeAttribute()]
		public string serialNumber;
		
		[XmlAttributeAttribute()]
		public string version;
	}
	
	[GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[Serializable]
	[DesignerCategoryAttribute("code")]
	[DebuggerStepThroughAttribute()]
	[XmlTypeAttribute(Namespace="http://tempuri.org/TerminalData.xsd")]
	public class Bios
	{
		
		[XmlAttributeAttribute()]
		public string version;
		
		[XmlAttributeAttribute()]
		public string releaseDate;
		
		[XmlAttributeAttribute()]
		public string vendor;
		
		[XmlAttributeAttribute()]
		public string oem;
		
		[XmlAttributeAttribute()]
		public string size;
	}
}
