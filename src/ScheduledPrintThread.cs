using System;
using Obrefen.UAT.ServerCore;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.Reports
{
    /// <summary>
    /// Description : Class to handle printing of reports.
    /// </summary>
    public class ScheduledPrintThread
    {
        /// <summary>
        /// Fields which are being passed from the executing thread.
        /// </summary>
        string m_reportName        = null;
        string m_xmlReport         = null;
        int    m_reportType        = (int)enReportType.REPORT_TYPE_TABULAR;
        string m_chartFileName     = null;
        string m_htmlFileName      = null;

        public enErrorCodes m_errorCode = enErrorCodes.ERRORCODE_SUCCESS;
    
        /// <summary>
        /// Constructor
        /// </summary>
        public ScheduledPrintThread(string reportName,
                                    string xmlReport,
                                    int    reportType,
                                    string chartFileName,
                                    string htmlFileName)
        {
            m_reportName        = reportName;
            m_xmlReport         = xmlReport;
            m_reportType        = reportType;
            m_chartFileName     = chartFileName;
            m_htmlFileName      = htmlFileName;
        }

        /// <summary>
        /// Any exception, including one thrown by the form, is reported as ERRORCODE_PRINT_FAILED.
        /// A failed HTML render returns its own code, and no form is shown.
        /// </summary>
        public void RunPrintThread()
        {

            ScheduledPrintForm printFormObj = null;

            try
            {
                m_errorCode = CReportHelper.SaveAsHtmlFile(m_chartFileName,
                                                          "report_datachart.xsl",
                                                          m_xmlReport, 
                    									  m_htmlFileName);
                if (m_errorCode != enErrorCodes.ERRORCODE_SUCCESS)
				{
					return;
				}

                // Create the print form object.	
                printFormObj = new ScheduledPrintForm();
                
                printFormObj.m_htmlFileName = m_htmlFileName;
                // The form is kept hidden while ShowDialog runs its modal loop on this STA thread.
                // The call returns once the form closes.
                printFormObj.Visible        = false;

                // Run the form.
                printFormObj.ShowDialog();

                // Set the temp fields of the form to null to be deleted by the GC.
                printFormObj.m_htmlFileName = null;
                printFormObj.Dispose();
            }
            catch(Exception)
            {
                // Set the temp fields of the form to null to be deleted by the GC.
                if (printFormObj != null)
                {
                    printFormObj.m_htmlFileName = null;
                    printFormObj.Dispose();
                }
                m_errorCode = enErrorCodes.ERRORCODE_PRINT_FAILED;
            }
        }
    }
}
