using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obrefen.UAT.BusinessObjects
{
	/// <summary>
	/// A saved report definition, stored as a report element of reports.xml.
	/// </summary>
	[XmlRoot("report")]
	[XmlType("report")]
	public class CReportData
	{
		[XmlAttribute("name")]
		public string					m_name;

		[XmlElement("template")]
		public CReportTemplateInfo		m_reportTemplate;

		/// <summary>
		/// An enReportType value.
		/// </summary>
		public byte						m_reportType;

		public bool						m_bIsGroupWise;

		public bool						m_bIsMedia;

		/// <summary>
		/// Filters on media type, print type and protocol; empty means all.
		/// </summary>
		public string					m_media;

		public string					m_printType;

		public string					m_protocol;

		public List<CReportGroupData>	groups;

		public List<CReportPrinterData>	printers;

		public string[]					m_users;

		public static CReportData DeSerialize(string xmlOrPath, bool bIsFile)
		{
			return (CReportData)CXmlSerializer.DeSerialize(typeof(CReportData), xmlOrPath, bIsFile);
		}
	}

	/// <summary>
	/// The template a report uses: m_type 0 is a default template, 1 a custom one.
	/// </summary>
	public class CReportTemplateInfo
	{
		[XmlAttribute("name")]
		public string	m_name;

		[XmlAttribute("type")]
		public byte		m_type;
	}

	public class CReportGroupData
	{
		public string	m_name;

		public bool		m_bIsPrinterGroup;
	}

	public class CReportPrinterData
	{
		public string	m_macAddress;

		public string	m_printerName;
	}

	/// <summary>
	/// All saved report definitions, the root of reports.xml.
	/// </summary>
	[XmlRoot("ArrayOfReport")]
	public class CReportDataCollection : List<CReportData>
	{
		public void Remove(int index)
		{
			RemoveAt(index);
		}

		public void Serialize(string path)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));

			using(StreamWriter sw = new StreamWriter(path))
			{
				new XmlSerializer(typeof(CReportDataCollection)).Serialize(sw, this);
			}
		}

		public static CReportDataCollection DeSerialize(string path, bool bIsFile)
		{
			return (CReportDataCollection)CXmlSerializer.DeSerialize(typeof(CReportDataCollection), path, bIsFile);
		}
	}

	/// <summary>
	/// Reads an object back from XML text, or from the file it names when bIsFile is true.
	/// </summary>
	internal class CXmlSerializer
	{
		public static object DeSerialize(Type type, string xmlOrPath, bool bIsFile)
		{
			using(TextReader reader = bIsFile ? (TextReader)new StreamReader(xmlOrPath) : new StringReader(xmlOrPath))
			{
				return new XmlSerializer(type).Deserialize(reader);
			}
		}
	}
}
