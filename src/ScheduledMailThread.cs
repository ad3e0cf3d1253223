/*
 * Carries one report mail job onto a worker thread. The constructor stores the generated XML,
 * chart and file names, and the mail settings. RunMailThread renders the HTML and sends it,
 * leaving the outcome in the public m_errorCode field for the starting thread to read.
 */
using System.IO;

using Obrefen.UAT.ServerCore;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.Reports
{
	/// <summary>
	/// Class to handle EMAIL of reports using threaded Apartment.
	/// </summary>
	public class ScheduledMailThread
	{
        private string m_reportName        = null;
        private string m_xmlReport         = null;
        private int    m_reportType        = (int)enReportType.REPORT_TYPE_TABULAR;
        private string[] m_toList		   = null;
		private string[] m_ccList		   = null;
        private string m_chartFileName     = null;
        private string m_htmlFileName      = null;
		private string m_fromAddress	   = null;
		private string m_smtpServerName	   = null;

        public enErrorCodes m_errorCode    = enErrorCodes.ERRORCODE_SUCCESS;
    
        // Constructor
        public ScheduledMailThread(string reportName, string xmlReport, int reportType,
									string[] toList, string[] ccList, string chartFileName,
									string htmlFileName, string fromAddress, string smtpServerName)
        {
            m_reportName        = reportName;
            m_xmlReport         = xmlReport;
            m_reportType        = reportType;
			m_toList			= toList;
			m_ccList			= ccList;
            m_chartFileName     = chartFileName;
            m_htmlFileName      = htmlFileName;
			m_fromAddress		= fromAddress;
			m_smtpServerName	= smtpServerName;

        }

		/// <summary>
		/// Stops at the first failing step. The HTML is written to m_htmlFileName as given. For
		/// mailing, both the chart and HTML names are then prefixed with the current directory and
		/// a backslash, so they are taken as relative to it.
		/// </summary>
		public void RunMailThread()
		{
			m_errorCode = CReportHelper.SaveAsHtmlFile(m_chartFileName,
														"report_datachart.xsl",
														m_xmlReport,
														m_htmlFileName);
			string dirName = System.IO.Directory.GetCurrentDirectory() + @"\";
			if (m_errorCode != enErrorCodes.ERRORCODE_SUCCESS)
			{
				return;
			}
			if ((m_errorCode = CReportHelper.MailReport(true,
														m_reportName,
														(enReportType)m_reportType, 
														m_toList,
														m_ccList,
														dirName + m_chartFileName,
														dirName + m_htmlFileName,
														m_fromAddress,
														m_smtpServerName))
								!= enErrorCodes.ERRORCODE_SUCCESS)
			{
				return;
			}
		}
	}
}
