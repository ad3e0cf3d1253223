namespace Obrefen.UAT.Reports
{
	/// <summary>
	/// Interface to provides methods to print, save, mail and scheduling reports.
	/// </summary>
	public interface IUATReportSchedule
	{
		/// <summary>
		/// Each method returns an int error code from enErrorCodes, and the count out-parameter
		/// equals the length of the returned array.
		/// </summary>
		int GetAllScheduledReportNames(out string[] reportScheduleNames, 
									   out int      reportScheduleNamesCount);

		int GetAllSupportedFileTypes(out int[] fileTypes, 
									 out int   fileTypesCount);

		int SaveReportSchedule(string reportSchedule);

		int GetReportSchedule(string reportScheduleName, out string reportSchedule);
		
		int DeleteReportSchedule(string reportScheduleName);

		int GetAllSavedFileNames(out string[] savedFileNames, 
								 out int      savedFileNamesCount);
	}
}
