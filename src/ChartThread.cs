using System.Collections;
using Obrefen.UAT.BusinessObjects;
using System.Windows.Forms;

namespace Obrefen.UAT.Reports
{
	/// <summary>
	/// Carries everything one chart needs so drawing can run on its own worker thread. The result
	/// comes back only through m_errorCode.
	/// </summary>
	public class ChartThread
	{
		/// <summary>
		/// Report type
		/// </summary>
		private string						m_reportName;

		private string						m_chartFileName;

		private CReportTemplateData			m_reportTemplateData;

		private bool						m_bIsGroupWise;

		private Hashtable					m_printerGroupCollection;

		private Hashtable					m_userGroupCollection;

		private CUsageRecordCollection		m_usageRecordCollection;

		private CNonSuppliesCostCollection		m_nonSuppliesCostCollection;

		/// <summary>
		/// Error code
		/// </summary>
		public enErrorCodes m_errorCode;


		/// <summary>
		/// Class constructor
		/// </summary>
		public ChartThread(	string reportName,
							string chartFileName,
							CReportTemplateData reportTemplateData,
							bool bIsGroupWise,
							Hashtable printerGroupCollection,
							Hashtable userGroupCollection,
							CUsageRecordCollection usageRecordCollection,
							CNonSuppliesCostCollection nonSuppliesCostCollection)
		{
			m_reportName					= reportName;
			m_chartFileName					= chartFileName;
			m_reportTemplateData			= reportTemplateData;
			m_bIsGroupWise					= bIsGroupWise;
			m_printerGroupCollection		= printerGroupCollection;
			m_userGroupCollection			= userGroupCollection;
			m_usageRecordCollection			= usageRecordCollection;
			m_nonSuppliesCostCollection		= nonSuppliesCostCollection;
		}

		/// <summary>
		/// This is the thread entry point and returns nothing, so callers read m_errorCode once the
		/// thread has ended.
		/// </summary>
		public void RunChartThread()
		{
			CChartForm chartForm				= null;

			try
			{
				// Create an instance of the Chart Form and pass chart info
				chartForm					= new CChartForm();
				m_errorCode					= chartForm.CreateChart(m_reportName,
					m_chartFileName,
					m_reportTemplateData,
					m_bIsGroupWise,
					m_printerGroupCollection,
					m_userGroupCollection,
					m_usageRecordCollection,
					m_nonSuppliesCostCollection);

				// The chart control and the form are released on success as well, once CreateChart
				// has returned.
				if(chartForm.axMSChart1 != null)
					chartForm.axMSChart1.Dispose();
				chartForm.Dispose();
			}
			catch
			{
				// An exception has occurred while processing the request. We don't 
				// know what kind of exception has occurred. Release the chart 
				// control and the form and return an error
				if(chartForm != null && chartForm.axMSChart1 != null)
				{
					// A failure while releasing must not escape, so the error code below is still
					// set.
					try
					{
						chartForm.axMSChart1.Dispose();
						chartForm.Dispose();
					}
					catch
					{
					}

				}
					
				m_errorCode			= enErrorCodes.REPORT_GENERATORGENERATE_ERROR;
			}
		}

	}
}
