using System.Xml.Serialization;

namespace Obrefen.UAT.BusinessObjects
{
	/// <summary>
	/// A report template: the report type, the columns and their sort order, and the chart.
	/// </summary>
	[XmlRoot("template")]
	public class CReportTemplateData
	{
		public enReportType		m_reportType;

		/// <summary>
		/// 1 for a TCO report.
		/// </summary>
		public byte				m_isTCO;

		public enChartType		m_chartType;

		public CColumn[]		m_columns;

		public CAxis			m_axis;

		public static CReportTemplateData DeSerialize(string xmlOrPath, bool bIsFile)
		{
			return (CReportTemplateData)CXmlSerializer.DeSerialize(typeof(CReportTemplateData), xmlOrPath, bIsFile);
		}
	}

	public class CColumn
	{
		public string	m_name;

		public byte		m_show;

		/// <summary>
		/// 0 means the column is not sorted on.
		/// </summary>
		public int		m_sortPriority;
	}

	/// <summary>
	/// Chart axes, named by the UAT3_CHART_* names.
	/// </summary>
	public class CAxis
	{
		public string	m_Xaxis;

		public string[]	m_Yaxis;
	}
}
