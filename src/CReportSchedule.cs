/*
 * Stores and reads report schedules, lists the output file types, and prints, saves or mails
 * generated reports, reporting every outcome as an integer code from enErrorCodes. The schedule
 * methods each create a fresh CSchedulerConfig and forward to it. PrintReport, SaveReport and
 * MailReport first call GetGeneratedReportHelper to build the XML report and chart file for a date
 * range. They then render HTML through CReportHelper. Print and mail do that work on a worker
 * object whose public m_errorCode carries the result back. IsPathInsideFolder stops report and
 * file names from resolving outside their target folder.
 */
using System;
using System.IO;
using System.Threading;
using System.Drawing.Printing;
using Obrefen.UAT.ServerCore;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.Reports
{
	/// <summary>
	/// Implements the IUATReportSchedule interface.
	/// Class which provies functions for schecule reports.
	/// </summary>
	public class CReportSchedule : IUATReportSchedule
	{
		#region "Interface members implementation"

		/// <summary>
		/// Both a null list and an empty array from the config count as no schedules and return
		/// ERRORCODE_REPORT_DOESNT_EXIST. The size output stays 0 unless the call succeeds.
		/// </summary>
		public int GetAllScheduledReportNames(out string[] reportScheduleNames,
											  out int reportScheduleNamesSize)
		{
			reportScheduleNames = null;
			reportScheduleNamesSize = 0;
			try
			{
				CSchedulerConfig objSchedulerConfig = new CSchedulerConfig();
				reportScheduleNames = objSchedulerConfig.GetAllScheduledReportNames();
				if (reportScheduleNames == null || reportScheduleNames.Length == 0)
				{
					return (int)enErrorCodes.ERRORCODE_REPORT_DOESNT_EXIST;
				}
				reportScheduleNamesSize = reportScheduleNames.Length;
				return (int)enErrorCodes.ERRORCODE_SUCCESS;
			}
			catch(Exception)
			{
				return (int)enErrorCodes.ERRORCODE_INTERNAL_SERVER_ERROR;
			}
		}

		/// <summary>
		/// The list always starts with HTML, XML and CSV in slots 0 to 2. Any installed office
		/// types follow from index 3, so with two installed types the array has five entries.
		/// </summary>
		public int GetAllSupportedFileTypes(out int[] fileTypes, out int fileTypesSize)
		{
			fileTypes = null;
			fileTypesSize = 0;

			// retrieve list of installed MSOffice document types
			int		nMsOfficeTypesCount = 3;
			int[]	msOfficeFileTypes = null;
			int		msOfficeFileTypesCount = 0;
			
			CReportHelper.GetInstalledMsOfficeFileTypes(out msOfficeFileTypes, out msOfficeFileTypesCount);

			fileTypes = new int[nMsOfficeTypesCount + msOfficeFileTypesCount];
			fileTypes[0] = (int)enFileType.FILE_TYPE_HTML;
			fileTypes[1] = (int)enFileType.FILE_TYPE_XML;
			fileTypes[2] = (int)enFileType.FILE_TYPE_CSV;

			int nIndex = nMsOfficeTypesCount;
			// Copies the installed types in the order CReportHelper returned them.
			for (int nCounter=0; nCounter<msOfficeFileTypesCount; nCounter++)
			{
				fileTypes[nIndex++] = msOfficeFileTypes[nCounter];
			}
				
			if (fileTypes != null)
			{
				fileTypesSize = fileTypes.Length;
			}

			return (int)enErrorCodes.ERRORCODE_SUCCESS;
		}

		/// <summary>
		/// Only null or empty text is rejected; the content goes to CSchedulerConfig unchecked. Any
		/// exception while saving is reported as ERRORCODE_FILE_WRITE_FAILED.
		/// </summary>
		public int SaveReportSchedule(string reportSchedule)
		{
			if (reportSchedule == null || reportSchedule == "")
			{
				return (int)enErrorCodes.ERRORCODE_PARAMETER_NULL;
			}

			try
			{
				CSchedulerConfig objSchedulerConfig = new CSchedulerConfig();
				objSchedulerConfig.SaveReportSchedule(reportSchedule);
				return (int)enErrorCodes.ERRORCODE_SUCCESS;
			}
			catch(Exception)
			{
				return (int)enErrorCodes.ERRORCODE_FILE_WRITE_FAILED;
			}
		}

		/// <summary>
		/// An empty name and a schedule that the config returns as null both give
		/// ERRORCODE_REPORT_DOESNT_EXIST, with reportSchedule null. Any exception during the read
		/// maps to ERRORCODE_FILE_WRITE_FAILED.
		/// </summary>
		public int GetReportSchedule(string reportScheduleName, out string reportSchedule)
		{
			reportSchedule = null;
			if (reportScheduleName == null || reportScheduleName == "")
			{
				return (int)enErrorCodes.ERRORCODE_REPORT_DOESNT_EXIST;
			}

			try
			{
				CSchedulerConfig objSchedulerConfig = new CSchedulerConfig();
				reportSchedule = objSchedulerConfig.GetReportSchedule(reportScheduleName);
				if (reportSchedule == null)
				{
					return (int)enErrorCodes.ERRORCODE_REPORT_DOESNT_EXIST;
				}
				return (int)enErrorCodes.ERRORCODE_SUCCESS;
			}
			catch(Exception)
			{
				return (int)enErrorCodes.ERRORCODE_FILE_WRITE_FAILED;
			}
		}

		/// <summary>
		/// Returns success whenever CSchedulerConfig.DeleteReportSchedule returns without throwing.
		/// This method itself does not check that the named schedule existed.
		/// </summary>
		public int DeleteReportSchedule(string reportScheduleName)
		{
			if (reportScheduleName == null || reportScheduleName == "")
			{
				return (int)enErrorCodes.ERRORCODE_REPORT_DOESNT_EXIST;
			}

			try
			{
				CSchedulerConfig objSchedulerConfig = new CSchedulerConfig();
				objSchedulerConfig.DeleteReportSchedule(reportScheduleName);
				return (int)enErrorCodes.ERRORCODE_SUCCESS;
			}
			catch(Exception)
			{
				return (int)enErrorCodes.ERRORCODE_INTERNAL_SERVER_ERROR;
			}
		}

		/// <summary>
		/// Unlike GetAllScheduledReportNames, a null list from the config still returns
		/// ERRORCODE_SUCCESS, with savedFileNames null and the size 0.
		/// </summary>
		public int GetAllSavedFileNames(out string[] savedFileNames, out int savedFileNamesSize)
		{
			savedFileNames = null;
			savedFileNamesSize = 0;
			try
			{
				CSchedulerConfig objSchedulerConfig = new CSchedulerConfig();
				savedFileNames = objSchedulerConfig.GetAllScheduledReportFileNames();
				if (savedFileNames != null)
				{
					savedFileNamesSize = savedFileNames.Length;
				}
				return (int)enErrorCodes.ERRORCODE_SUCCESS;
			}
			catch(Exception)
			{
				return (int)enErrorCodes.ERRORCODE_INTERNAL_SERVER_ERROR;
			}
		}

		/// <summary>
		/// The checks run in order, and all of them happen before any report is generated. Missing
		/// arguments come first, then the lack of any installed printer
		/// (ERRORCODE_PRINTER_UNAVAILABLE), then a report name that resolves outside the current
		/// directory.
		/// </summary>
		public int PrintReport(string reportName, string startDate, string endDate)
		{
			if (reportName    == null || reportName    == "" ||
				startDate     == null || startDate     == "" ||  
				endDate       == null || endDate       == "")
			{
				return (int)enErrorCodes.ERRORCODE_PRINT_FAILED;
			}

			if(PrinterSettings.InstalledPrinters.Count <= 0)
			{
				return (int)enErrorCodes.ERRORCODE_PRINTER_UNAVAILABLE;
			}

			// For example, reportName "..\x" resolves to x.html in the parent of the current
			// directory and is rejected with ERRORCODE_PRINT_FAILED.
			if (!IsPathInsideFolder(Directory.GetCurrentDirectory(), reportName + ".html"))
			{
				return (int)enErrorCodes.ERRORCODE_PRINT_FAILED;
			}

			string xmlReport         = null;
			string xmlReportFileName = null;
			string htmlReport        = null;
			string chartFileName     = null;
			int    reportType        = (int)enReportType.REPORT_TYPE_TABULAR;
			string htmlFileName      = reportName + ".html";
			int    nRetCode          = (int)enErrorCodes.ERRORCODE_SUCCESS;            
			
			// Retrieve the report first
			if ((nRetCode = this.GetGeneratedReportHelper(reportName,
														  startDate,
														  endDate,
														  htmlFileName,
														  out xmlReport,
														  out reportType, 
														  out xmlReportFileName,
														  out chartFileName,
														  out htmlReport)) != (int)enErrorCodes.ERRORCODE_SUCCESS)
			{
				return nRetCode;
			}


			try
			{
				// Create a new thread to show the dialog box.
				ScheduledPrintThread scheduledPrintThreadObj = new ScheduledPrintThread(
																		reportName,
																		xmlReport,
																		reportType,
																		chartFileName,
																		htmlFileName);
				// The thread shows a dialog form, which needs a single-threaded apartment. Join
				// blocks this call until printing ends, so m_errorCode holds the thread's final
				// result when it is read.
				Thread objThread = new Thread(new ThreadStart(scheduledPrintThreadObj.RunPrintThread));
				objThread.SetApartmentState(ApartmentState.STA);
				// Start the thread.
				objThread.Start();
				// Wait for thread to die, the Print dialog will be closed once it finishes.
				objThread.Join();
				return (int)(scheduledPrintThreadObj.m_errorCode);
			}
			catch(Exception)
			{
				return (int)enErrorCodes.ERRORCODE_PRINT_FAILED;
			}
		}

		public int SaveReport(string reportName, string startDate, string endDate, string fileName)
		{
			// Any missing argument falls through to the else branch, which returns
			// ERRORCODE_SAVE_FAILED.
			if (reportName != null && reportName != "" &&
				startDate  != null && startDate  != "" &&
				endDate    != null && endDate    != "" &&
				fileName   != null && fileName   != "")
			{
				int    nRetCode = (int)enErrorCodes.ERRORCODE_SUCCESS;
				string savePath;
				string xmlReport         = null;
				string xmlReportFileName = null;
				string htmlReport        = null;
				string chartFileName     = null;
				int    reportType        = (int)enReportType.REPORT_TYPE_TABULAR;
				string htmlFileName      = reportName + ".html";

				try
				{
					// Create path for each report generated manually "\Reports\schedule\savedfiles\<Today's date>"
					string rootDir      = System.IO.Directory.GetCurrentDirectory();
					// The target folder is the current directory, plus this fixed relative part,
					// plus today's long date text. Saves made on the same day therefore share one
					// folder.
					string relativePath = @"\Reports\schedule\savedfiles\";
					DateTime dtNow			= DateTime.Now;
					// ToLongDateString follows the current culture, so the folder name differs
					// between cultures.
					savePath						= rootDir + relativePath + dtNow.ToLongDateString();

					// Retrieve the report first
					if ((nRetCode = this.GetGeneratedReportHelper(
														reportName,
														startDate,
														endDate,
														htmlFileName,
														out xmlReport,
														out reportType,
														out xmlReportFileName,
														out chartFileName,
														out htmlReport)) != (int)enErrorCodes.ERRORCODE_SUCCESS)
					{
						return nRetCode;
					}

					// check if file has an extension
					int    extnIndex     = fileName.LastIndexOf(".");
					string fileExtension = null;
					if (extnIndex != -1)
					{
						fileExtension = fileName.Remove(0, extnIndex);
					}
					if (fileExtension == null)
					{
						fileExtension = ".html";
						fileName     += fileExtension;
					}

					// Create working directory for the report
					System.IO.Directory.CreateDirectory(savePath);

					fileName	 = savePath + @"\" + fileName;
					htmlFileName = savePath + @"\" + htmlFileName;

					// The check runs on the joined paths. A fileName or reportName with ".." or a
					// rooted path that would leave the dated folder returns ERRORCODE_SAVE_FAILED
					// before any report file is written.
					if (!IsPathInsideFolder(savePath, fileName) ||
						!IsPathInsideFolder(savePath, htmlFileName))
					{
						return (int)enErrorCodes.ERRORCODE_SAVE_FAILED;
					}

					fileExtension = fileExtension.ToLower();
					switch (fileExtension)
					{
						case ".xml":
							nRetCode = (int)CReportHelper.SaveAsXmlFile(fileName, xmlReport);
							break;
						case ".csv":
							nRetCode = (int)CReportHelper.SaveAsCSVReport(fileName, xmlReport);
							break;
						case ".doc":
							if (chartFileName != null && chartFileName != "")
							{
								// The chart is copied into the dated folder under its own name,
								// overwriting any earlier copy, so it sits beside the HTML
								// rendered there.
								System.IO.File.Copy(chartFileName, savePath + @"\" + chartFileName, true);
							}
							// The .doc, .rtf and .xls cases first render an intermediate
							// reportName.html in the dated folder and convert it only if that step
							// succeeds. Otherwise they return the rendering error code unchanged.
							nRetCode = (int)CReportHelper.SaveAsHtmlFile(chartFileName, @"report_datachart.xsl", xmlReport, htmlFileName);
							if (nRetCode != (int)enErrorCodes.ERRORCODE_SUCCESS)
							{
								return nRetCode;
							}
							nRetCode = (int)CReportHelper.SaveAsDoc(htmlFileName, fileName, enWordSaveFormat.SaveAsHTML);
							break;
						case ".rtf":
							if (chartFileName != null && chartFileName != "")
							{
								System.IO.File.Copy(chartFileName, savePath + @"\" + chartFileName, true);
							}
							nRetCode = (int)CReportHelper.SaveAsHtmlFile(chartFileName, @"report_datachart.xsl", xmlReport, htmlFileName);
							if (nRetCode != (int)enErrorCodes.ERRORCODE_SUCCESS)
							{
								return nRetCode;
							}
							nRetCode = (int)CReportHelper.SaveAsDoc(htmlFileName, fileName, enWordSaveFormat.SaveAsRTF);
							break;
						case ".xls":
							
							if (chartFileName != null && chartFileName != "")
							{
								System.IO.File.Copy(chartFileName, savePath + @"\" + chartFileName, true);
							}
							nRetCode = (int)CReportHelper.SaveAsHtmlFile(chartFileName, @"report_datachart.xsl", xmlReport, htmlFileName);
							if (nRetCode != (int)enErrorCodes.ERRORCODE_SUCCESS)
							{
								return nRetCode;
							}
							nRetCode = (int)CReportHelper.SaveAsXls(htmlFileName, fileName);
							break;
						// Any other extension, including .html and unknown ones, writes the
						// rendered HTML straight to fileName with no intermediate file.
						default:
							if (chartFileName != null && chartFileName != "")
							{
								System.IO.File.Copy(chartFileName, savePath + @"\" + chartFileName, true);
							}
							nRetCode = (int)CReportHelper.SaveAsHtmlFile(chartFileName, @"report_datachart.xsl", xmlReport, fileName);
							break;
					}
				}
				catch(Exception)
				{
					// Any exception, including a failed chart copy or directory creation, becomes
					// ERRORCODE_SAVE_FAILED.
					nRetCode = (int)enErrorCodes.ERRORCODE_SAVE_FAILED;
					return nRetCode;
				}

				return nRetCode;
			}
			else
			{
				return (int)enErrorCodes.ERRORCODE_SAVE_FAILED;
			}
		}

		/// <summary>
		/// toList must not be null but may be empty. toListCount and ccListCount are not read here,
		/// and ccList, fromAddress and smtpServerName are passed on unchecked.
		/// </summary>
		public int MailReport(string reportName, 
			                  string startDate,
							  string endDate,
							  string[] toList,
							  int toListCount,
							  string[] ccList,
							  int ccListCount,
			                  string fromAddress,
							  string smtpServerName)
		{
			if (reportName == null || reportName == "" ||
				startDate == null || startDate == "" ||
				endDate == null || endDate == "" ||
				toList == null)
			{
				return (int)enErrorCodes.ERRORCODE_MAIL_FAILED;
			}

			if (!IsPathInsideFolder(Directory.GetCurrentDirectory(), reportName + ".html"))
			{
				return (int)enErrorCodes.ERRORCODE_MAIL_FAILED;
			}

			string xmlReport         = null;
			string xmlReportFileName = null;
			string htmlReport        = null;
			string chartFileName     = null;
			int    reportType        = (int)enReportType.REPORT_TYPE_TABULAR;
			string htmlFileName      = reportName + ".html";
			int    nRetCode          = (int)enErrorCodes.ERRORCODE_SUCCESS;            
			
			// Retrieve the report first
			if ((nRetCode = this.GetGeneratedReportHelper(reportName,
														  startDate,
														  endDate,
														  htmlFileName,
														  out xmlReport,
														  out reportType, 
														  out xmlReportFileName,
														  out chartFileName, 
														  out htmlReport)) != (int)enErrorCodes.ERRORCODE_SUCCESS)
			{
				return nRetCode;
			}

			ScheduledMailThread scheduledMailThreadObj = new ScheduledMailThread(
				  reportName,
				  xmlReport,
				  reportType,
				  toList,
				  ccList,
				  chartFileName,
				  htmlFileName,
				  fromAddress,
				  smtpServerName);
			// The mail thread runs in a multithreaded apartment and is never joined, so this
			// method returns without waiting for the HTML rendering or the send.
			Thread objThread = new Thread(new ThreadStart(scheduledMailThreadObj.RunMailThread));
			objThread.SetApartmentState(ApartmentState.MTA);
			// Start the thread.
			objThread.Start();
			// Note: we have to return from here as mail is being sent in a different thread
			// and we have to return the error code immediately, otherwise COM marshalling
			// will complain.
			return (int)(scheduledMailThreadObj.m_errorCode);
		}

		#endregion

		#region "Helper methods for Print,Save and Mail"

		/// <summary>
		/// One separator is appended to the normalized folder so that a sibling such as C:\data2
		/// does not match C:\data. With folder C:\data and path ..\x.html, the full path is
		/// C:\x.html and the check fails. A rooted path replaces folder in Path.Combine and passes
		/// only if it lies under folder. Case is ignored.
		/// </summary>
		private static bool IsPathInsideFolder(string folder, string path)
		{
			string baseDir  = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(Path.Combine(folder, path));
			return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Always asks for the scheduled-report variant (true), in the current UI culture's
		/// two-letter language code. Generator error codes pass through unchanged, exceptions
		/// become ERRORCODE_RETRIEVE_REPORT_FAILED, and callContextName is discarded.
		/// </summary>
		private int GetGeneratedReportHelper(string      reportName,
											 string      startDate,
											 string      endDate,
											 string      htmlFileName,
											 out string  xmlReport,
											 out int     reportType,
											 out string  xmlReportFileName,
											 out string  chartFileName,
											 out string  htmlReport)
		{
			xmlReport         = null;
			reportType        = (int)enReportType.REPORT_TYPE_TABULAR;
			xmlReportFileName = null;
			chartFileName     = null;
			htmlReport        = null;

			int    nRetCode = (int)enErrorCodes.ERRORCODE_SUCCESS;
			string callContextName = null;

			try
			{
				CReportGenerator reportGenerator = new CReportGenerator();
				if ((nRetCode = reportGenerator.GetGeneratedReport(
																	// Get current culture name
																	System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, 
																	true, 
																	reportName,
																	startDate,
																	endDate,
																	out xmlReport,
																	out reportType,
																	out xmlReportFileName,
																	out chartFileName,
																	out callContextName)) != (int)enErrorCodes.ERRORCODE_SUCCESS)
				{
					return nRetCode;
				}

				return (int)enErrorCodes.ERRORCODE_SUCCESS;
			}
			catch(Exception)
			{
				return (int)enErrorCodes.ERRORCODE_RETRIEVE_REPORT_FAILED;
			}
		}

		#endregion
	}
}
