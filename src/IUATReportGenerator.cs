/*
 * Declares report operations: listing, storing, fetching and deleting report definitions, and
 * generating a report for a date range.
 */
namespace Obrefen.UAT.Reports
{
	/// <summary>
	/// Interface to provides save, reterieve and generate report.
	/// </summary>
	public interface IUATReportGenerator
	{
		int	GetAllReportNames(out string reportNames);

		int SaveReport(string report);

		int GetReport(string reportName, out string report);
		
		int DeleteReport(string reportName);

		/// <summary>
		/// CReportSchedule calls this through CReportGenerator with isScheduledReport true and uses
		/// report as the XML report.
		/// </summary>
		int GetGeneratedReport(string lngCode,
							   bool   isScheduledReport,
							   string reportName, 
			  				   string startDate, 
							   string endDate, 
							   out string report,
							   out int    reportType,
							   out string xmlReportFileName,
							   out string chartFileName,
							   out string callContextName);
	}
}
