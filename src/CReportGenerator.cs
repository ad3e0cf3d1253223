/*
 * Stores saved report definitions as XML in one reports file and builds generated reports from
 * them. Save, get, list and delete work directly on that file; save and delete hold an instance
 * mutex while they read, change and rewrite it. Generation looks up a saved report and its
 * template, resolves the printers and users it covers into group tables, and fetches usage
 * records, plus non-supplies costs for TCO templates. It then adjusts job costs for media, renders
 * a chart on an STA thread for eUTM and eCustom templates, and writes an XML data file that it
 * reads back as a string and deletes. Public methods return enErrorCodes values, some cast to int,
 * and turn caught exceptions into failure codes.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Xml.XPath;
using System.Threading;
using System.Reflection;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Collections;
using System.Runtime.Remoting.Messaging;
using System.Resources;
using System.Globalization;
using Obrefen.UAT.ServerCore;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.Reports
{
	/// <summary>
	/// Implements IUATReportGenerator; persistent data lives only in the reports file, and the
	/// mutex is the only per-instance state.
	/// </summary>
	public class CReportGenerator : IUATReportGenerator
	{
		public CReportGenerator()
		{
		}

		/// <summary>
		/// Shared resource lookup used by GenerateXmlReport for the report header, the summary
		/// header and each column caption. A shown column whose caption lookup returns null or
		/// empty is left out of reportFields and the summary, but its data attributes are still
		/// written in each row.
		/// </summary>
		public static ResourceManager stringTableRes = new ResourceManager("Obrefen.UAT.Reports.StringResource", Assembly.GetAssembly(typeof(CReportGenerator)));

		#region Declarations

		#region Constants

		/// <summary>
		/// Relative path, so it resolves against the process's current directory. The XPath queries
		/// below expect an ArrayOfReport root whose report children carry a name attribute.
		/// </summary>
		private const string REPORT_PATH = @"reports/report/reports.xml";

        #endregion

        #region Access specifiers

        /// <summary>
        /// Unnamed mutex, not initially owned. SaveReport and DeleteReport wait on it around their
        /// read-modify-write of the reports file and release it before each return, including in
        /// their catch blocks. Because each instance has its own mutex, it only orders calls made
        /// through the same CReportGenerator object.
        /// </summary>
        private Mutex mutexReportsConfigInstance = new Mutex(false);

		#endregion

		#endregion

		#region Save/Get/GetAll Report

		/// <summary>
		/// Collects each report's name attribute and returns them as an XML-serialized
		/// StringCollection in reportNames. A missing file, or a file with no reports, gives
		/// REPORT_NOT_FOUND with reportNames left null. Any exception while loading or serializing
		/// gives ERROR_SERIALIZATION. This read does not take the mutex.
		/// </summary>
		public int GetAllReportNames(out string reportNames)
		{
			reportNames = null;

			if(!File.Exists(REPORT_PATH))
				return (int)enErrorCodes.REPORT_NOT_FOUND;

			int errorCode = (int)enErrorCodes.ERROR_SUCCESS;

			try
			{
				// Absolute path selecting the name attribute of every report directly under an
				// ArrayOfReport root; a file with a differently named root yields no names.
				string REPORT_NAMES_XPATH = @"/ArrayOfReport/report/@name";			

				XPathDocument	xpathDoc		= new XPathDocument(REPORT_PATH);
				XPathNavigator	xpathNavigator	= xpathDoc.CreateNavigator();
				XPathExpression expression		= xpathNavigator.Compile(REPORT_NAMES_XPATH);
				XPathNodeIterator iterator		= xpathNavigator.Select(expression);

				StringCollection strCollection = new StringCollection();

				while (iterator.MoveNext()) 
				{ 
					// Current.ToString on an attribute node gives its value. StringCollection
					// keeps duplicates, so a name stored twice in the file is listed twice.
					strCollection.Add(iterator.Current.ToString());		        
				} 						

				// An existing file with no names is reported as not found rather than as an empty
				// list.
				if(strCollection.Count == 0)
					errorCode = (int)enErrorCodes.REPORT_NOT_FOUND;
				else
				{
					// Serialize returns null only for empty input and throws on writer failures; a
					// thrown failure reaches the catch and produces the same ERROR_SERIALIZATION
					// code.
					reportNames = Serialize(strCollection);
					if(reportNames == null)
						errorCode = (int)enErrorCodes.ERROR_SERIALIZATION;
				}				
			}
			catch
			{
				errorCode = (int)enErrorCodes.ERROR_SERIALIZATION;
			}

			return errorCode;
		}

		/// <summary>
		/// Inserts or replaces one report definition. The XML text is deserialized into CReportData
		/// and keyed by m_name: a stored report with the same name is removed, the new one is
		/// appended, and the whole collection is written back to the file. Empty input gives
		/// ERROR_INVALID_PARAMETERS; a failed load, a missing name or any exception gives
		/// ERROR_SERIALIZATION.
		/// </summary>
		public int SaveReport(string report)
		{
			if(report == null || report == "")
				return (int)enErrorCodes.ERROR_INVALID_PARAMETERS;

			CReportDataCollection	cReports = null;

			try
			{
				// WaitOne has no timeout, so a second call through this instance blocks until the
				// first releases.
				mutexReportsConfigInstance.WaitOne();

				// Without a file, the save starts from an empty collection holding only the new
				// report.
				if(!File.Exists(REPORT_PATH))
					cReports = new CReportDataCollection();
				else
					cReports = CReportDataCollection.DeSerialize(REPORT_PATH, true);

				if(cReports == null)
				{
					mutexReportsConfigInstance.ReleaseMutex();
					return (int)enErrorCodes.ERROR_SERIALIZATION;
				}

				// The incoming text is parsed before anything is removed. A report without a name
				// is therefore rejected and the stored collection is left unchanged.
				CReportData repData = CReportData.DeSerialize(report, false);

				if(repData == null || repData.m_name == null || repData.m_name == "")
				{
					mutexReportsConfigInstance.ReleaseMutex();
					return (int)enErrorCodes.ERROR_SERIALIZATION;
				}

				int index = 0;

				// Linear match on name; only the first match is removed. The break ends the
				// foreach right after Remove changes the collection. A replaced report moves to
				// the end: with A, B, C stored, saving B leaves A, C, B.
				foreach(CReportData currRepData in cReports)
				{
					if(repData.m_name == currRepData.m_name)
					{
						cReports.Remove(index);
						break;
					}

					index++;
				}

				cReports.Add(repData);

				// The file is rewritten before the mutex is released, so the next save or delete
				// through this instance reads the new content.
				cReports.Serialize(REPORT_PATH);
				mutexReportsConfigInstance.ReleaseMutex();

				return (int)enErrorCodes.ERROR_SUCCESS;
			}
			catch
			{
				mutexReportsConfigInstance.ReleaseMutex();
				return (int)enErrorCodes.ERROR_SERIALIZATION;
			}
		}

		/// <summary>
		/// Returns the outer XML of the first report element whose name attribute equals
		/// reportName, using C#'s case-sensitive ordinal string equality. Null or empty names, a
		/// missing file and no match give REPORT_NOT_FOUND; a load or parse exception gives
		/// ERROR_FAILURE. GetReportData relies on this lookup during generation, and it does not
		/// take the mutex.
		/// </summary>
		public int GetReport(string reportName, out string report)
		{
			report = null;

			if(reportName == null || reportName == "")
				return (int)enErrorCodes.REPORT_NOT_FOUND;
			
			try
			{
				if(!File.Exists(REPORT_PATH))
					return (int)enErrorCodes.REPORT_NOT_FOUND;

				// An XmlDocument is loaded here rather than the XPathDocument used by the listing,
				// because the matched navigator is later cast to IHasXmlNode to reach the
				// underlying XmlNode.
				XmlDocument reportsConfig = new XmlDocument();
				reportsConfig.Load(REPORT_PATH);
				XPathNavigator navigator = reportsConfig.CreateNavigator();
			
				// Relative path evaluated from the document root node, so it matches the report
				// children of the ArrayOfReport element.
				XPathNodeIterator nodeIter = navigator.Select(@"ArrayOfReport/report");

				if(nodeIter == null)
					return (int)enErrorCodes.ERROR_FAILURE;

				bool bFound = false;

				// After the break, the iterator still points at the matching element, which is
				// read below. Without a match, MoveNext has run past the end and Current is not
				// used.
				while(nodeIter.MoveNext())
				{
					if(nodeIter.Current.GetAttribute("name", "") == reportName)
					{
						bFound = true;
						break;
					}
				}

				if(bFound == false)
					return (int)enErrorCodes.REPORT_NOT_FOUND;	

				// The cast succeeds because navigators created from an XmlDocument implement
				// IHasXmlNode.
				IHasXmlNode node = (IHasXmlNode)nodeIter.Current;				
			
				XmlNode ndData = node.GetNode();
				// OuterXml holds the report element itself together with all of its children and
				// attributes.
				report = ndData.OuterXml;

				return (int)enErrorCodes.ERROR_SUCCESS;				
			}
			catch
			{
				return (int)enErrorCodes.ERROR_FAILURE;
			}
		}
		
		/// <summary>
		/// Removes a saved report by name unless the scheduler still lists it. Under the mutex, it
		/// checks that the file exists, compares the name with CSchedulerConfig's scheduled report
		/// names and returns REPORTS_SCHEDULED on an exact match. Otherwise it removes the first
		/// report element with that name. A missing file or no match gives REPORT_NOT_FOUND, and
		/// any exception gives ERROR_FAILURE.
		/// </summary>
		public int DeleteReport(string reportName)
		{
			if(reportName == null || reportName == "")
				return (int)enErrorCodes.REPORT_NOT_FOUND;

			try
			{
				mutexReportsConfigInstance.WaitOne();

				if(!File.Exists(REPORT_PATH))
				{
					mutexReportsConfigInstance.ReleaseMutex();
					return (int)enErrorCodes.REPORT_NOT_FOUND;
				}

				// The scheduler check runs before the file is loaded. A scheduled name is
				// therefore refused even when no report element in the file carries it.
				CSchedulerConfig schCfg = new CSchedulerConfig();
				string[] reports = schCfg.GetAllReportNames();

				if(reports != null && reports.Length > 0) 
				{
					foreach(string report in reports) 
					{
						if(report == reportName)
						{
							mutexReportsConfigInstance.ReleaseMutex();
							return (int)enErrorCodes.REPORTS_SCHEDULED;
						}
					}
				}

				XmlDocument reportsConfig = new XmlDocument();
				reportsConfig.Load(REPORT_PATH);

				XmlNode docNode = reportsConfig.DocumentElement;
				XmlNodeList nodeList = docNode.ChildNodes;

				// Walks the root's direct children and reads each one's name attribute. A child
				// without that attribute makes Attributes["name"] null, so reading Value throws
				// and the call ends in ERROR_FAILURE.
				foreach(XmlNode reportNode in nodeList) 
				{
					if(reportNode.Attributes["name"].Value == reportName)
					{
						docNode.RemoveChild(reportNode);

						// nodeList is a live child list, so Count already reflects the removal.
						// The file is deleted once the last report is gone rather than saved with
						// an empty root. Returning right after RemoveChild keeps the foreach from
						// running on over the changed list.
						if(nodeList.Count == 0) 
						{
							File.Delete(REPORT_PATH);
						}
						else 
						{
							reportsConfig.Save(REPORT_PATH);
						}

						mutexReportsConfigInstance.ReleaseMutex();
						return (int)enErrorCodes.ERROR_SUCCESS;					
					}
				}

				mutexReportsConfigInstance.ReleaseMutex();
				return (int)enErrorCodes.REPORT_NOT_FOUND;
			}
			catch
			{
				mutexReportsConfigInstance.ReleaseMutex();
				return (int)enErrorCodes.ERROR_FAILURE;
			}
		}
		#endregion Save/Get/GetAll Report

		#region Get Generated Report

		/// <summary>
		/// Builds one run of a saved report for the given dates. The steps run in a fixed order
		/// because each feeds the next: definition, template, printer and user group tables, usage
		/// records, media cost adjustment, non-supplies costs for TCO, chart, then XML. The first
		/// nonzero step code is returned at once. reportType is set early, so it can be nonzero
		/// after a later failure, and the catch block does not reset it.
		/// </summary>
		public int GetGeneratedReport(string lngCode, bool isScheduledReport, string reportName, string startDate, string endDate, out string report, out int reportType, out string xmlReportFileName, out string chartFileName, out string callContextName)
		{
			report = null;
			reportType = 0;
			xmlReportFileName = null;
			chartFileName = null;
			callContextName = null;

			// All four strings must be non-empty. The dates are not parsed here; they go as text
			// to the usage and cost queries.
			if(lngCode == null || lngCode == "" || reportName == null || reportName == ""
				|| startDate == null || startDate == "" || endDate == null || endDate == "")
				return (int)enErrorCodes.REPORT_GENERATION_FAILED;

			CReportData cReportData = null;
			CReportTemplateData cReportTemplateData = null;
			CUsageRecordCollection cUsageRecCollection = null;
			CNonSuppliesCostCollection cNonSuppliesCostCollection = null;
			Hashtable hashPrinterGroupCollection = null;
			Hashtable hashUserGroupCollection = null;
			byte noOfColsToShow = 0;
			enErrorCodes errorCode = enErrorCodes.ERROR_SUCCESS;

			try
			{
				//The report files are written to the working directory
				if(!IsInWorkingDirectory(reportName + ".xml") || !IsInWorkingDirectory(reportName + ".jpg"))
					return (int)enErrorCodes.REPORT_GENERATION_FAILED;

				//Fetch CReportData object for the report
				if((errorCode = GetReportData(reportName, out cReportData)) != 0)
					return (int)errorCode;

				//Fetch the CReportTemplateData object for the report
				if((errorCode = GetReportTemplateData(cReportData.m_reportTemplate.m_name, cReportData.m_reportTemplate.m_type, out cReportTemplateData)) != 0)
					return (int)errorCode;

				//Get the report type
				reportType = (int)cReportTemplateData.m_reportType;

				//Fetch the printers/users that belong to the group specified in the report
				if((errorCode = GetUserAndPrinterList(cReportTemplateData.m_isTCO, cReportData.m_reportType, cReportData, " ", out hashPrinterGroupCollection, out hashUserGroupCollection)) != 0)
					return (int)errorCode;

				//Fetch usage data
				if((errorCode = GetJobRecords(cReportData, cReportTemplateData, startDate, endDate, hashPrinterGroupCollection, hashUserGroupCollection, out noOfColsToShow, out cUsageRecCollection)) != 0)
					return(int)errorCode;

				// An empty result stops before any chart or XML file is created and returns
				// NO_RECORDS_FOUND.
				if(cUsageRecCollection.Count == 0)
					return (int)enErrorCodes.NO_RECORDS_FOUND;

				//Adjust the job cost depending on whether the media cost is to be included
				CUsageDataManager usageDataMgr = new CUsageDataManager();
				bool bIsMediaCostIncluded;

				// Aligns each job's total with the report's media setting. When the model's stored
				// total includes media but the report excludes it, the media cost is subtracted;
				// in the opposite case it is added; when both agree, the total is unchanged.
				// Example: total 5.00, media 1.20, model includes media, report excludes it, gives
				// 3.80. Records change in place, so the chart and the XML totals both see adjusted
				// values.
				foreach(CUsageRecord usageRecord in cUsageRecCollection)
				{
					usageDataMgr.GetIsMediaCostIncluded(usageRecord.PRINTER_MODEL, out bIsMediaCostIncluded);

					if(bIsMediaCostIncluded && !cReportData.m_bIsMedia)
						usageRecord.JAT_TOTAL_JOB_COST = usageRecord.JAT_TOTAL_JOB_COST - usageRecord.JAT_MEDIA_COST;
					else if(!bIsMediaCostIncluded && cReportData.m_bIsMedia)
						usageRecord.JAT_TOTAL_JOB_COST = usageRecord.JAT_TOTAL_JOB_COST + usageRecord.JAT_MEDIA_COST;
				}

				//Fetch non-supplies cost records if the report is a TCO report
				if(cReportTemplateData.m_isTCO == 1)
					if((errorCode = GetNonSuppliesCostRecords(hashPrinterGroupCollection, startDate, endDate, out cNonSuppliesCostCollection)) != 0)
						return (int)errorCode;
			
				//Generate the chart for Usage and TCO Reports
				if(cReportTemplateData.m_reportType == enReportType.eUTM || cReportTemplateData.m_reportType == enReportType.eCustom)
				{
					// Both output file names derive from reportName, which IsInWorkingDirectory
					// has already confirmed resolves inside the working directory.
					chartFileName = reportName + ".jpg";

					// The chart is finished before the XML is written, and the XML's myImage
					// element names this chart file.
					if((errorCode = SetChartDataInCallContext(cReportData.m_name, isScheduledReport, chartFileName, cReportTemplateData, cReportData.m_bIsGroupWise, hashPrinterGroupCollection, hashUserGroupCollection, cUsageRecCollection, cNonSuppliesCostCollection, out callContextName)) != 0)
						return (int)errorCode;				
				}			
				
				//Generate the xml and return the contents
				xmlReportFileName = reportName + ".xml";

				// On failure, the report text and XML file name are cleared so the caller gets no
				// partial output.
				if((errorCode = GenerateXmlReport(cReportData.m_name, chartFileName, xmlReportFileName, cReportTemplateData, noOfColsToShow, cUsageRecCollection, cNonSuppliesCostCollection, out report)) != 0)
				{
					report = null;
					xmlReportFileName = null;

					return (int)errorCode;
				}
						
				// Interactive callers get a null XML file name; scheduled callers get the name.
				// The XML content is returned in report in both cases.
				if(!isScheduledReport)
					xmlReportFileName = null;

				return (int)errorCode;

			}
			catch
			{
				// Clears the four string outputs; reportType keeps any value set before the
				// exception.
				report = null;
				xmlReportFileName = null;
				chartFileName = null;
				callContextName = null;
				return (int)enErrorCodes.REPORT_GENERATION_FAILED;
			}
		}

		#endregion
		
		#region Private Methods

		/// <summary>
		/// Resolves fileName against the current directory and accepts it only if the full path
		/// still starts with that directory, compared case-insensitively. The added trailing
		/// separator keeps a sibling folder sharing a prefix from passing. Example: with base
		/// C:\work\, the name ..\work2\x resolves to C:\work2\x, which does not start with
		/// C:\work\. Rooted names and names whose .. segments climb out of the directory give
		/// false.
		/// </summary>
		private static bool IsInWorkingDirectory(string fileName)
		{
			string baseDir = Path.GetFullPath(Directory.GetCurrentDirectory());
			if(!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				baseDir += Path.DirectorySeparatorChar;

			// Path.Combine returns a rooted fileName unchanged, and GetFullPath collapses ..
			// segments, so the prefix test sees the real target.
			string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
			return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Converts a non-empty StringCollection into XML text using XmlSerializer and a
		/// StringWriter; null or empty input gives null. On failure, the writer is closed and the
		/// exception is rethrown, so callers see an exception rather than null.
		/// </summary>
		private string Serialize(StringCollection str)
		{
			if(str == null || str.Count == 0)
				return null;

			XmlSerializer serializer = null; 
			 
			StringBuilder sb = null;
			StringWriter sw = null;

			try
			{
				serializer = new XmlSerializer(typeof(StringCollection));
			 
				sb = new StringBuilder();
				sw = new StringWriter(sb);

				serializer.Serialize(sw, str);

				string reportNames = sw.ToString();

				sw.Close();
				sw = null;

				return reportNames;
			}
			catch(Exception ex)
			{
				if(sw != null)
					sw.Close();

				throw ex;
			}
		}

		/// <summary>
		/// Fetches the saved report's XML through GetReport and deserializes it. GetReport's
		/// nonzero codes pass through unchanged, a result without a template name gives
		/// REPORT_GENERATION_FAILED, and a deserialization exception gives ERROR_FAILURE.
		/// </summary>
		private enErrorCodes GetReportData(string reportName, out CReportData reportData)
		{
			reportData = null;
			enErrorCodes errorCode = enErrorCodes.ERROR_SUCCESS;

			try
			{
				string strRepData = null;
				
				errorCode = (enErrorCodes)GetReport(reportName, out strRepData);

				if(errorCode != 0)
					return errorCode;

				if(strRepData == null || strRepData == "")
					return enErrorCodes.REPORT_GENERATION_FAILED;

				try
				{
					reportData = CReportData.DeSerialize(strRepData, false);

					// On this failure, the out value may still hold the parsed object, so callers
					// must go by the returned code.
					if(reportData == null || reportData.m_reportTemplate == null || reportData.m_reportTemplate.m_name == null || reportData.m_reportTemplate.m_name == "")
						return enErrorCodes.REPORT_GENERATION_FAILED;
				}
				catch
				{
					return enErrorCodes.ERROR_FAILURE;
				}
			}
			catch
			{
				return enErrorCodes.REPORT_GENERATION_FAILED;
			}

			return errorCode;
		}

		/// <summary>
		/// The flag must be 0 or 1; any other value gives REPORT_GENERATION_FAILED without a
		/// lookup. The template text comes from CReportTemplate.GetTemplate and is deserialized
		/// into CReportTemplateData. Lookup codes pass through, empty text or a null result gives
		/// REPORT_GENERATION_FAILED, and a deserialization exception gives ERROR_FAILURE.
		/// </summary>
		private enErrorCodes GetReportTemplateData(string templateName, byte isDefaultTemplate, out CReportTemplateData reportTemplateData)
		{
			reportTemplateData = null;

			if(isDefaultTemplate == 0 || isDefaultTemplate == 1)
			{
				enErrorCodes errorCode = enErrorCodes.ERROR_SUCCESS;

				try
				{
					string strRepTemplateData = null;			
			
					CReportTemplate cReportTemplate = new CReportTemplate();
					// Convert.ToBoolean(0) is false, so after the negation the second argument is
					// true for 0 and false for 1.
					errorCode = (enErrorCodes)cReportTemplate.GetTemplate(templateName, !Convert.ToBoolean(isDefaultTemplate), out strRepTemplateData);

					if(errorCode != 0)
						return errorCode;

					if(strRepTemplateData == null || strRepTemplateData == "")
						return enErrorCodes.REPORT_GENERATION_FAILED;

					try
					{
						reportTemplateData = CReportTemplateData.DeSerialize(strRepTemplateData, false);

						if(reportTemplateData == null)
							return enErrorCodes.REPORT_GENERATION_FAILED;
					}
					catch
					{
						return enErrorCodes.ERROR_FAILURE;
					}
				}
				catch
				{
					return enErrorCodes.REPORT_GENERATION_FAILED;
				}

				return errorCode;
			}

			return enErrorCodes.REPORT_GENERATION_FAILED;
		}

		/// <summary>
		/// Builds two tables keyed by group name. The printer table maps each group name to a
		/// Hashtable of MAC address to printer name, and the user table maps each group name to a
		/// StringCollection of user names. Group-wise reports take each listed group from the
		/// printer or user stores; other reports put the report's own printers and users under
		/// defaultGroupName. An out table stays null if nothing is added to it.
		/// </summary>
		private enErrorCodes GetUserAndPrinterList(byte isTCOReport, byte reportType, CReportData reportData, string defaultGroupName, out Hashtable printerGroupCollection, out Hashtable userNameGroupCollection)
		{
			printerGroupCollection = null;
			userNameGroupCollection = null;

			Hashtable		hashPrinterInGroup	= null;
			StringCollection	strUserInGroup		= null;

			try
			{
				// Group-wise path: an empty group list fails. A printer group that is missing or
				// has no printers is skipped without error, as is a user group that has no users
				// or matches no stored group.
				if(reportData.m_bIsGroupWise)
				{
					//In case of group wise reports, fetch users and printers of the group specifeid in report
					if(reportData.groups == null || reportData.groups.Count == 0)
						return enErrorCodes.REPORT_GENERATION_FAILED;

					CPrintersData	printersDataObj			= new CPrintersData();
					CPrinterGroup		printerGroup			= null;

					CUsersData		usersDataObj			= new CUsersData();

					foreach(CReportGroupData currGrpData in reportData.groups)
					{
						if(currGrpData.m_bIsPrinterGroup)
						{
							printerGroup = printersDataObj.GetPrinterGroup(currGrpData.m_name);
						
							if(printerGroup != null && printerGroup.printerCollection != null && printerGroup.printerCollection.Count != 0)
							{
								hashPrinterInGroup = new Hashtable();

								foreach(CPrinter currPrinter in printerGroup.printerCollection)
								{
									// Hashtable.Add throws on a duplicate key. A MAC address
									// listed twice in one printer group, or a printer group named
									// twice in the report, therefore ends the call in the catch
									// with REPORT_GENERATION_FAILED.
									hashPrinterInGroup.Add(currPrinter.MacAddress, currPrinter.PrinterName);
								}

								if(printerGroupCollection == null)
									printerGroupCollection = new Hashtable();

								printerGroupCollection.Add(currGrpData.m_name, hashPrinterInGroup);
							}
						}
						else
						{
							// The full user group list is fetched again for each user group named
							// in the report and searched by exact GroupName.
							CUserGroupCollection userGroupCollection = usersDataObj.GetUserGroups();

							if(userGroupCollection != null)
							{
								foreach(CUserGroup userGroup in userGroupCollection)
								{
									if(userGroup != null && userGroup.userCollection != null && userGroup.userCollection.Count > 0 && userGroup.GroupName == currGrpData.m_name)
									{
										strUserInGroup = new StringCollection();

										foreach(CUser user in userGroup.userCollection)
										{
											strUserInGroup.Add(user.UserName);
										}

										if(userNameGroupCollection == null)
											userNameGroupCollection = new Hashtable();

										userNameGroupCollection.Add(currGrpData.m_name, strUserInGroup);

										// Stops at the first group with a matching name, so only
										// that group's users are taken.
										break;
									}
								}
							}
						}
					}
				}
				else
				{
					//For group independent reports, fetch printers/users specified in the report
					if(isTCOReport == 1 || reportType == (byte)enReportType.eUTM || reportType == (byte)enReportType.eCustom)
					{
						// Printers are required for TCO, eUTM and eCustom reports. Entries with an
						// empty MAC address or name are dropped, and a repeated MAC address keeps
						// its first name instead of throwing as in the group-wise path.
						if(reportData.printers == null || reportData.printers.Count <= 0)
							return enErrorCodes.REPORT_GENERATION_FAILED;

						hashPrinterInGroup = new Hashtable();

						foreach(CReportPrinterData reportPrinterData in reportData.printers)
						{
							if(reportPrinterData.m_macAddress != null && reportPrinterData.m_macAddress != "" && reportPrinterData.m_printerName != null
								&& reportPrinterData.m_printerName != "" && !hashPrinterInGroup.Contains(reportPrinterData.m_macAddress))
							{
								hashPrinterInGroup.Add(reportPrinterData.m_macAddress, reportPrinterData.m_printerName);
							}
						}

						// The table is stored even when every entry was filtered out, leaving an
						// empty inner table under defaultGroupName.
						printerGroupCollection = new Hashtable();
						printerGroupCollection.Add(defaultGroupName, hashPrinterInGroup);

						//If the report is a TCO report, then its not necessary to fetch users also
						if(isTCOReport == 1)
							return enErrorCodes.ERROR_SUCCESS;
					}
					
					//Fetch the users if the report is a Usage/Custom Report
					if(isTCOReport == 0)
					{
						// Users are required for non-TCO eUsage and eCustom reports, so eCustom
						// collects both printers and users. A non-TCO eUTM report builds no user
						// table, and userNameGroupCollection stays null.
						if(reportType == (byte)enReportType.eUsage || reportType == (byte)enReportType.eCustom)
						{
							if(reportData.m_users == null || reportData.m_users.Length <= 0)
								return enErrorCodes.REPORT_GENERATION_FAILED;

							strUserInGroup = new StringCollection();
							// Names are copied as given, including repeats; GetJobRecords removes
							// duplicates when it merges them.
							strUserInGroup.AddRange(reportData.m_users);
							
							userNameGroupCollection = new Hashtable();
							userNameGroupCollection.Add(defaultGroupName, strUserInGroup);
						}
					}
				}			
			}
			catch
			{
				return enErrorCodes.REPORT_GENERATION_FAILED;
			}

			return enErrorCodes.ERROR_SUCCESS;
		}

		/// <summary>
		/// Prepares three filters for the usage query: sort columns in priority order, the distinct
		/// printer MAC addresses across all groups, and the distinct user names across all groups.
		/// It then runs the query. noOfColsToShow counts every shown, named column, whether or not
		/// it sorts. A query's nonzero code is returned as is; a null result or any exception gives
		/// REPORT_GENERATION_FAILED.
		/// </summary>
		private enErrorCodes GetJobRecords(CReportData reportData, CReportTemplateData reportTemplateData, string startDate, string endDate, Hashtable printerGroupCollection, Hashtable userGroupCollection, out byte noOfColsToShow, out CUsageRecordCollection usageRecordCollection)
		{
			usageRecordCollection = null;
			noOfColsToShow = 0;
			enErrorCodes errorCode = enErrorCodes.ERROR_SUCCESS;

			// SortedList orders entries by key, so sort priorities set the column order:
			// priorities 3, 1, 2 on columns C, A, B give A, B, C. Priority 0 means the column is
			// not sorted. Two columns sharing a priority make Add throw, and the call fails.
			SortedList sortedCol = new SortedList();
			StringCollection strCollCol = null;

			try
			{
				//Fetch columns to be shown and the order in which they will be sorted
				if(reportTemplateData.m_columns != null)
				{
					foreach(CColumn currCol in reportTemplateData.m_columns)
					{
						if(currCol.m_name != null && currCol.m_name != "" && currCol.m_show == 1)
						{
							noOfColsToShow++;

							if(currCol.m_sortPriority != 0)
							{
								sortedCol.Add(currCol.m_sortPriority, currCol.m_name);
							}
						}
					}

					// With no sorted columns, strCollCol stays null rather than becoming an empty
					// list.
					if(sortedCol.Count > 0)
					{
						strCollCol = new StringCollection();

						foreach(string strCol in sortedCol.GetValueList())
						{
							strCollCol.Add(strCol);
						}
					}
				}
				
				//Form the STL of printers
                StringCollection strCollPrinter = null;

				// Inner table keys are MAC addresses. Contains keeps the list distinct when a
				// printer belongs to more than one group.
				if(printerGroupCollection != null && printerGroupCollection.Count > 0)
				{
					strCollPrinter = new StringCollection();

					Hashtable printerCollection = null;

                    foreach (object key in printerGroupCollection.Keys)
					{
						printerCollection = (Hashtable)printerGroupCollection[key];

                        foreach (string strPrinter in printerCollection.Keys)
						{
							if(!strCollPrinter.Contains(strPrinter))
							{
								strCollPrinter.Add(strPrinter);
							}
						}
					}
				}

				//Form the STL of users
                StringCollection strCollUser = null;
                
				if(userGroupCollection != null && userGroupCollection.Count > 0)
				{
					strCollUser = new StringCollection();

					StringCollection userCollection = null;

                    foreach (object key in userGroupCollection.Keys)
					{
						userCollection = (StringCollection)userGroupCollection[key];

                        foreach (string strUser in userCollection)
						{
							if(!strCollUser.Contains(strUser))
							{
								strCollUser.Add(strUser);
							}
						}
					}
				}

				//Fetch the job records
				CUsageDataManager usageDataMgr = new CUsageDataManager();

				// The media, print type and protocol filters come straight from the saved report
				// definition.
				if((errorCode = (enErrorCodes)usageDataMgr.GetReportUsageRecords(reportData.m_media, reportData.m_printType, reportData.m_protocol, strCollPrinter, strCollUser, strCollCol, startDate, endDate, out usageRecordCollection)) != enErrorCodes.ERROR_SUCCESS)
					return errorCode;

				if(usageRecordCollection == null)
					return enErrorCodes.REPORT_GENERATION_FAILED;
			}
			catch
			{
				return enErrorCodes.REPORT_GENERATION_FAILED;
			}

			return enErrorCodes.ERROR_SUCCESS;
		}

		/// <summary>
		/// Collects the MAC addresses from each printer group and asks CNonSuppliesCostManager for
		/// non-supplies costs over the date range. Duplicates are not removed, so a printer in two
		/// groups is listed twice. The result is ERROR_SUCCESS unless an exception is thrown. With
		/// no printer table, the out collection stays null.
		/// </summary>
		private enErrorCodes GetNonSuppliesCostRecords(Hashtable printerGroupCollection, string startDate, string endDate, out CNonSuppliesCostCollection nonSuppliesCostCollection)
		{
			nonSuppliesCostCollection = null;
			enErrorCodes errorCode = enErrorCodes.ERROR_SUCCESS;

			try
			{
				CNonSuppliesCostManager cCostMgr = new CNonSuppliesCostManager();

				if(printerGroupCollection != null)
				{
					//Form the STL of printers
					StringCollection strCollPrinter = new StringCollection();
					Hashtable printerCollection = null;

                    foreach (object key in printerGroupCollection.Keys)
					{
						printerCollection = (Hashtable)printerGroupCollection[key];

                        foreach (object printer in printerCollection.Keys)
							strCollPrinter.Add(printer.ToString());
					}

					//Fetch records from database
					cCostMgr.GetNonSuppliesCost(strCollPrinter, startDate, endDate, out nonSuppliesCostCollection);
				}
			}
			catch
			{
				return enErrorCodes.REPORT_GENERATION_FAILED;
			}

			return errorCode;
		}

		/// <summary>
		/// Writes the data to dataReportFileName as XML under a myFields root, then reads the file
		/// back through GetXmlReport, which returns it and deletes it. The root holds an optional
		/// myImage and a title. When the template has columns, it also holds reportHeader,
		/// numOfCols, reportFields with captions, and dataFields with one Job_Acc_Table per record
		/// carrying one attribute per shown column. The summary elements follow, with one
		/// Job_Acc_Table of totals.
		/// </summary>
		private enErrorCodes GenerateXmlReport(string reportName, string chartFileName, string dataReportFileName, CReportTemplateData reportTemplateData, byte noOfColsToShow, CUsageRecordCollection usageRecordCollection, CNonSuppliesCostCollection nonSuppliesCostCollection, out string xmlReport)
		{
			xmlReport = null;
			XmlTextWriter textWriter = null;

			try
			{
				// Keys are the numeric columns that get a summary total. Only ContainsKey is used,
				// so the values play no part.
				Hashtable relationColNames = new Hashtable();

				//1) Relate table class members to RDL column names
				relationColNames.Add("JAT_SHEETS_PRINTED", "JAT_SHEETS_PRINTED");
				relationColNames.Add("JAT_SIDES_PRINTED", "JAT_SIDES_PRINTED");
				relationColNames.Add("JAT_STD_CYAN_USED", "JAT_STD_CYAN_USED");
				relationColNames.Add("JAT_HI_CAP_CYAN_USED", "JAT_HI_CAP_CYAN_USED");
				relationColNames.Add("JAT_STD_MAGENTA_USED", "JAT_STD_MAGENTA_USED");
				relationColNames.Add("JAT_HI_CAP_MAGENTA_USED", "JAT_HI_CAP_MAGENTA_USED");
				relationColNames.Add("JAT_STD_YELLOW_USED", "JAT_STD_YELLOW_USED");
				relationColNames.Add("JAT_HI_CAP_YELLOW_USED", "JAT_HI_CAP_YELLOW_USED");
				relationColNames.Add("JAT_STD_BLACK_USED", "JAT_STD_BLACK_USED");
				relationColNames.Add("JAT_HI_CAP_BLACK_USED", "JAT_HI_CAP_BLACK_USED");
				relationColNames.Add("JAT_STD_MAINT_KIT_USED", "JAT_STD_MAINT_KIT_USED");
				relationColNames.Add("JAT_HI_CAP_MAINT_KIT_USED", "JAT_HI_CAP_MAINT_KIT_USED");
				relationColNames.Add("JAT_STAPLES_USED", "JAT_STAPLES_USED");
				relationColNames.Add("JAT_TOTAL_JOB_COST", "JAT_TOTAL_JOB_COST");
				relationColNames.Add("JAT_MEDIA_COST", "JAT_MEDIA_COST");

				//2) Initialize the summary values to zero
				int	tot_JAT_SHEETS_PRINTED		=	0,
					tot_JAT_SIDES_PRINTED		=	0,
					tot_JAT_STAPLES_USED		=	0;

				// Running sums per column. A sum grows only while its column is shown, so a hidden
				// column's total stays 0.
				double	tot_JAT_STD_CYAN_USED			=	0,
						tot_JAT_HI_CAP_CYAN_USED		=	0,
						tot_JAT_STD_MAGENTA_USED		=	0,
						tot_JAT_HI_CAP_MAGENTA_USED		=	0,
						tot_JAT_STD_YELLOW_USED			=	0,
						tot_JAT_HI_CAP_YELLOW_USED		=	0,
						tot_JAT_STD_BLACK_USED			=	0,
						tot_JAT_HI_CAP_BLACK_USED		=	0,
						tot_JAT_STD_MAINT_KIT_USED		=	0,
						tot_JAT_HI_CAP_MAINT_KIT_USED	=	0,
						tot_JAT_TOTAL_JOB_COST			=	0,
						tot_JAT_MEDIA_COST				=	0;

				//3) Declare local variables with default values
				int		totalNoOfColShown				=   0;
				
				string	colValue						=	null,
						colName							=	null;

				// The fixed en-US culture with user overrides off keeps the decimal separator a
				// period whatever the server culture is. Start and end times are formatted without
				// it, so they follow the thread's current culture.
				CultureInfo curCultInfo					= new CultureInfo("en-US", false);
							
				//4) Create an XmlTextWriter object
				textWriter = new XmlTextWriter(dataReportFileName, Encoding.Default);
				// The file is written in the system default code page, relative to the current
				// directory, where GetXmlReport later reads it.
				textWriter.Formatting = Formatting.Indented;
				textWriter.Indentation = 1;
				textWriter.Namespaces = true;

				textWriter.WriteStartElement("myFields");

				// myImage is written only for eUTM and eCustom templates, the same cases in which
				// GetGeneratedReport builds a chart.
				if(reportTemplateData.m_reportType == enReportType.eUTM || reportTemplateData.m_reportType == enReportType.eCustom)
					textWriter.WriteElementString("myImage", chartFileName);

				//5) Get the Report header from string table
				string strRepHeader = stringTableRes.GetString("REPORT_HEADER");

				// A missing header resource is written as an empty reportHeader element.
				if(strRepHeader == null) strRepHeader = "";

				//6) Write the Report name
				if(reportName != null)
					textWriter.WriteElementString("title", reportName);

				//7) Write out the DETAILS section
				if(reportTemplateData.m_columns != null)
				{
					textWriter.WriteElementString("reportHeader", strRepHeader);
					// numOfCols comes from GetJobRecords and counts every shown, named column,
					// including one whose caption lookup fails and is therefore absent from
					// reportFields.
					textWriter.WriteElementString("numOfCols", noOfColsToShow.ToString());

					//7.a) Write out the column names
					textWriter.WriteStartElement("reportFields");			
			
					foreach(CColumn currCol in reportTemplateData.m_columns)
					{
						if(currCol.m_name != null && currCol.m_name != "")
						{
							colName = stringTableRes.GetString(currCol.m_name);

							if(colName != null && colName != "" && currCol.m_show == 1)
							{
								// The column code becomes the element name, and its localized
								// caption becomes the text.
								textWriter.WriteElementString(currCol.m_name, colName);
							}
						}
					}

					textWriter.WriteEndElement();
					
					//7.b) Loop through the CUsageRecordCollection object and write out the USAGE DATA 
					bool bAddAttribute = true;
					textWriter.WriteStartElement("dataFields");

					// Attributes follow the template's column order. colValue carries over between
					// iterations, but each matched case assigns it before it is written.
					foreach(CUsageRecord record in usageRecordCollection)
					{
						textWriter.WriteStartElement("Job_Acc_Table");
				
						foreach(CColumn currCol in reportTemplateData.m_columns)
						{
							if(currCol.m_name != null && currCol.m_name != "")
							{
								if(currCol.m_show == 1)
								{
									//The class member will be added as an attribute
									bAddAttribute = true;
							
									#region Switch
									// Text columns map null to an empty string, and counts and
									// supplies are formatted with the en-US culture. Each numeric
									// case also adds to its running total.
									switch(currCol.m_name)
									{										
										case "MAC_ADDRESS" :
											if(record.MAC_ADDRESS != null)
												colValue = record.MAC_ADDRESS;
											else
												colValue = "";

											break;

										case "PRINTER_MODEL" :
											if(record.PRINTER_MODEL != null)
												colValue = record.PRINTER_MODEL;
											else
												colValue = "";

											break;

										case "USER_NAME" :									
											if(record.USER_NAME != null)
												colValue = record.USER_NAME;
											else
												colValue = "";

											break;

										case "CT_CONSU_NAME" :
											if(record.CT_CONSU_NAME != null)
												colValue = record.CT_CONSU_NAME;
											else
												colValue = "";

											break;

										case "JAT_PROTOCOL" :
											if(record.JAT_PROTOCOL != null)
												colValue = record.JAT_PROTOCOL;
											else
												colValue = "";

											break;

										case "JAT_FILE_NAME" :
											if(record.JAT_FILE_NAME != null)
												colValue = record.JAT_FILE_NAME;
											else
												colValue = "";

											break;

										case "JAT_JOB_NAME" :
											if(record.JAT_JOB_NAME != null)
												colValue = record.JAT_JOB_NAME;
											else
												colValue = "";

											break;

										case "JAT_HOST_NAME" :
											if(record.JAT_HOST_NAME != null)
												colValue = record.JAT_HOST_NAME;
											else
												colValue = "";

											break;

										case "JAT_SHEETS_PRINTED" :
											colValue = record.JAT_SHEETS_PRINTED.ToString(curCultInfo);
											tot_JAT_SHEETS_PRINTED += Convert.ToInt32(record.JAT_SHEETS_PRINTED);

											break;

										case "JAT_SIDES_PRINTED" :
											colValue = record.JAT_SIDES_PRINTED.ToString(curCultInfo);
											tot_JAT_SIDES_PRINTED += Convert.ToInt32(record.JAT_SIDES_PRINTED);

											break;

										case "JAT_START_TIME" :
											// Times use the parameterless ToString, unlike the
											// numeric columns.
											colValue = record.JAT_START_TIME.ToString();

											break;

										case "JAT_END_TIME" :
											colValue = record.JAT_END_TIME.ToString();

											break;

										case "JAT_MEDIA_TYPE" :
											if(record.JAT_MEDIA_TYPE != null)
												colValue = record.JAT_MEDIA_TYPE;
											else
												colValue = "";

											break;

										case "JAT_MEDIA_SIZE" :

											if(record.JAT_MEDIA_SIZE != null)
												colValue = record.JAT_MEDIA_SIZE;
											else
												colValue = "";

											break;							

										case "JAT_STD_CYAN_USED" :
											// Convert.ToDecimal rounds the double to at most 15
											// significant digits before formatting; the running
											// total keeps the raw double.
											colValue = Convert.ToDecimal(record.JAT_STD_CYAN_USED).ToString(curCultInfo);
											tot_JAT_STD_CYAN_USED += record.JAT_STD_CYAN_USED;

											break;

										case "JAT_HI_CAP_CYAN_USED" :
											colValue = Convert.ToDecimal(record.JAT_HI_CAP_CYAN_USED).ToString(curCultInfo);
											tot_JAT_HI_CAP_CYAN_USED += record.JAT_HI_CAP_CYAN_USED;

											break;

										case "JAT_STD_MAGENTA_USED" :
											colValue = Convert.ToDecimal(record.JAT_STD_MAGENTA_USED).ToString(curCultInfo);
											tot_JAT_STD_MAGENTA_USED += record.JAT_STD_MAGENTA_USED;

											break;

										case "JAT_HI_CAP_MAGENTA_USED" :
											colValue = Convert.ToDecimal(record.JAT_HI_CAP_MAGENTA_USED).ToString(curCultInfo);
											tot_JAT_HI_CAP_MAGENTA_USED += record.JAT_HI_CAP_MAGENTA_USED;

											break;

										case "JAT_STD_YELLOW_USED" :
											colValue = Convert.ToDecimal(record.JAT_STD_YELLOW_USED).ToString(curCultInfo);
											tot_JAT_STD_YELLOW_USED += record.JAT_STD_YELLOW_USED;

											break;

										case "JAT_HI_CAP_YELLOW_USED" :
											colValue = Convert.ToDecimal(record.JAT_HI_CAP_YELLOW_USED).ToString(curCultInfo);
											tot_JAT_HI_CAP_YELLOW_USED += record.JAT_HI_CAP_YELLOW_USED;

											break;

										case "JAT_STD_BLACK_USED" :
											colValue = Convert.ToDecimal(record.JAT_STD_BLACK_USED).ToString(curCultInfo);
											tot_JAT_STD_BLACK_USED += record.JAT_STD_BLACK_USED;

											break;

										case "JAT_HI_CAP_BLACK_USED" :
											colValue = Convert.ToDecimal(record.JAT_HI_CAP_BLACK_USED).ToString(curCultInfo);
											tot_JAT_HI_CAP_BLACK_USED += record.JAT_HI_CAP_BLACK_USED;

											break;

										case "JAT_STD_MAINT_KIT_USED" :
											colValue = Convert.ToDecimal(record.JAT_STD_MAINT_KIT_USED).ToString(curCultInfo);
											tot_JAT_STD_MAINT_KIT_USED += record.JAT_STD_MAINT_KIT_USED;

											break;

										case "JAT_HI_CAP_MAINT_KIT_USED" :
											colValue = Convert.ToDecimal(record.JAT_HI_CAP_MAINT_KIT_USED).ToString(curCultInfo);
											tot_JAT_HI_CAP_MAINT_KIT_USED += record.JAT_HI_CAP_MAINT_KIT_USED;

											break;

										case "JAT_STAPLES_USED" :
											colValue = record.JAT_STAPLES_USED.ToString(curCultInfo);
											tot_JAT_STAPLES_USED += record.JAT_STAPLES_USED;

											break;

										case "JAT_TOTAL_JOB_COST" :
											colValue = Convert.ToDecimal(record.JAT_TOTAL_JOB_COST).ToString(curCultInfo);
											tot_JAT_TOTAL_JOB_COST += record.JAT_TOTAL_JOB_COST;

											break;

										case "JAT_MEDIA_COST" :
											colValue = Convert.ToDecimal(record.JAT_MEDIA_COST).ToString(curCultInfo);
											tot_JAT_MEDIA_COST += record.JAT_MEDIA_COST;

											break;

										default :
											// A column name not handled here writes no attribute,
											// so the row carries only known columns.
											bAddAttribute = false;
											break;
									}
									#endregion				

									//Write out the class member as an attribute
									if(bAddAttribute)
										textWriter.WriteAttributeString(currCol.m_name, colValue);
								}
							}
						}

						textWriter.WriteEndElement();
					}

					textWriter.WriteEndElement();
				}

				//8) Write out the SUMMARY section
				textWriter.WriteStartElement("summaryFields");

				// Summary captions need both a caption resource and an entry in relationColNames,
				// so text and time columns never appear here. totalNoOfColShown counts exactly the
				// elements written.
				if(reportTemplateData.m_columns != null)
				{
					foreach(CColumn currCol in reportTemplateData.m_columns)
					{
						if(currCol.m_name != null && currCol.m_name != "")
						{						
							colName = stringTableRes.GetString(currCol.m_name);

							if(colName != null && colName != "" && currCol.m_show == 1 && relationColNames.ContainsKey(currCol.m_name))
							{
								textWriter.WriteElementString(currCol.m_name, colName);
								totalNoOfColShown++;
							}
						}
					}
				}

				textWriter.WriteEndElement();

				//9) Write out the number of columns in the summary section
				textWriter.WriteElementString("summarynumOfCols", totalNoOfColShown.ToString());

				//10) Get the summary header from string table
				string strSumHeader = stringTableRes.GetString("REPORT_SUMMARY");
				
				//11) Add the non-supplies cost to the total cost
				if(nonSuppliesCostCollection != null)
				{
					// Non-supplies costs are added after the rows are written, so they change only
					// the summary total, and entries of 0 or less are skipped. Example: job costs
					// summing 40.00 plus non-supplies entries 15.00 and -2.00 give 55.00. The sum
					// appears only if JAT_TOTAL_JOB_COST is a shown column.
					foreach(CNonSuppliesCost cNonSuppliesCost in nonSuppliesCostCollection)
					{
						if(cNonSuppliesCost.Cost > 0)
						{
							tot_JAT_TOTAL_JOB_COST += cNonSuppliesCost.Cost;
						}					
					}
				}

				textWriter.WriteElementString("summaryHeader", strSumHeader);
				textWriter.WriteStartElement("summaryDataFields");

				//12) Write out the summary data
				textWriter.WriteStartElement("Job_Acc_Table");	
		
				if(reportTemplateData.m_columns != null)
				{
					foreach(CColumn currCol in reportTemplateData.m_columns)
					{
						if(currCol.m_name != null && currCol.m_name != "")
						{
							colName = stringTableRes.GetString(currCol.m_name);

							if(colName != null && colName != "" && currCol.m_show == 1 && relationColNames.ContainsKey(currCol.m_name))
							{
								#region Switch
								// Uses the same filter as summaryFields, so each caption there has
								// a matching attribute here. All fifteen relationColNames keys
								// have a case below.
								switch(currCol.m_name)
								{										
									case "JAT_SHEETS_PRINTED" :
										textWriter.WriteAttributeString(currCol.m_name, tot_JAT_SHEETS_PRINTED.ToString());
										break;

									case "JAT_SIDES_PRINTED" :
										textWriter.WriteAttributeString(currCol.m_name, tot_JAT_SIDES_PRINTED.ToString());
										break;

									case "JAT_STD_CYAN_USED" :
										textWriter.WriteAttributeString(currCol.m_name, Convert.ToDecimal(tot_JAT_STD_CYAN_USED).ToString(curCultInfo));
										break;

									case "JAT_HI_CAP_CYAN_USED" :
										textWriter.WriteAttributeString(currCol.m_name, Convert.ToDecimal(tot_JAT_HI_CAP_CYAN_USED).ToString(curCultInfo));
										break;

									case "JAT_STD_MAGENTA_USED" :
										textWriter.WriteAttributeString(currCol.m_name, Convert.ToDecimal(tot_JAT_STD_MAGENTA_USED).ToString(curCultInfo));
										break;

									case "JAT_HI_CAP_MAGENTA_USED" :
										textWriter.WriteAttributeString(currCol.m_name, Convert.ToDecimal(tot_JAT_HI_CAP_MAGENTA_USED).ToString(curCultInfo));
										break;

									case "JAT_STD_YELLOW_USED" :
										textWriter.WriteAttributeString(currCol.m_name, Convert.ToDecimal(tot_JAT_STD_YELLOW_USED).ToString(curCultInfo));
										break;

									case "JAT_HI_CAP_YELLOW_USED" :
										textWriter.WriteAttributeString(currCol.m_name, Convert.ToDecimal(tot_JAT_HI_CAP_YELLOW_USED).ToString(curCultInfo));
										break;

									case "JAT_STD_BLACK_USED" :
										textWriter.WriteAttributeString(currCol.m_name, Convert.ToDecimal(tot_JAT_STD_BLACK_USED).ToString(curCultInfo));
										break;

									case "JAT_HI_CAP_BLACK_USED" :
										textWriter.WriteAttributeString(currCol.m_name, Convert.ToDecimal(tot_JAT_HI_CAP_BLACK_USED).ToString(curCultInfo));
										break;

									case "JAT_STD_MAINT_KIT_USED" :
										textWriter.WriteAttributeString(currCol.m_name, Convert.ToDecimal(tot_JAT_STD_MAINT_KIT_USED).ToString(curCultInfo));
										break;

									case "JAT_HI_CAP_MAINT_KIT_USED" :
										textWriter.WriteAttributeString(currCol.m_name, Convert.ToDecimal(tot_JAT_HI_CAP_MAINT_KIT_USED).ToString(curCultInfo));
										break;

									case "JAT_STAPLES_USED" :
										textWriter.WriteAttributeString(currCol.m_name, tot_JAT_STAPLES_USED.ToString());
										break;

									case "JAT_TOTAL_JOB_COST" :
										textWriter.WriteAttributeString(currCol.m_name, Convert.ToDecimal(tot_JAT_TOTAL_JOB_COST).ToString(curCultInfo));
										break;

									case "JAT_MEDIA_COST" :
										textWriter.WriteAttributeString(currCol.m_name, Convert.ToDecimal(tot_JAT_MEDIA_COST).ToString(curCultInfo));
										break;
								}
								#endregion				
							}
						}
					}
				}

				// Closes the summary Job_Acc_Table and then summaryDataFields. The still-open
				// myFields element is ended by Close, which XmlTextWriter uses to close any open
				// elements.
				textWriter.WriteEndElement();
				textWriter.WriteEndElement();

				//13) End 'myFields' element
				if(textWriter != null) textWriter.Close();

			}
			catch
			{
				// After a failure, the partly written file is closed but stays on disk; only the
				// success path reaches GetXmlReport, which deletes it.
				if(textWriter != null) textWriter.Close();
				return enErrorCodes.REPORT_GENERATION_FAILED;
			}

			return GetXmlReport(dataReportFileName, out xmlReport);
		}

		/// <summary>
		/// Runs ChartThread on a dedicated single-threaded-apartment thread and waits for it with
		/// Join, so the call is synchronous; the thread's m_errorCode decides success. For
		/// interactive reports, the chart file is read whole, Base64-encoded, stored in CallContext
		/// under the report name and deleted. Scheduled reports leave the file on disk. A missing
		/// chart file in the interactive case gives REPORT_GENERATION_FAILED.
		/// </summary>
		private enErrorCodes SetChartDataInCallContext(string reportName, bool isScheduledReport, string chartFileName, CReportTemplateData reportTemplateData, bool bIsGroupWise, Hashtable printerGroupCollection, Hashtable userGroupCollection, CUsageRecordCollection usageRecordCollection, CNonSuppliesCostCollection nonSuppliesCostCollection, out string callContextName)
		{
			callContextName = null;

			try
			{
				ChartThread cThread = new ChartThread(reportName, chartFileName, reportTemplateData, bIsGroupWise, printerGroupCollection, userGroupCollection, usageRecordCollection, nonSuppliesCostCollection);
				Thread pThread = new Thread(new ThreadStart(cThread.RunChartThread));
				// The apartment state has to be set before Start, so it is configured before the
				// thread runs.
				pThread.SetApartmentState(ApartmentState.STA);
				pThread.Start();
				pThread.Join();

				if(cThread.m_errorCode != enErrorCodes.ERROR_SUCCESS)
				{
					chartFileName = null;
					return cThread.m_errorCode;
				}

				//When the report is not a scheduled report, the chart is added to the call context object
				if(!isScheduledReport)
				{
					if(File.Exists(chartFileName))
					{
						BinaryReader brChartFile = new BinaryReader(File.Open(chartFileName, FileMode.Open));
						// The length is cast to int so the whole file is read in one call. The
						// reader is closed before the delete below, so the file is no longer held
						// open.
						byte[]	chartFileBytes = brChartFile.ReadBytes((int)brChartFile.BaseStream.Length);
						string strChartFile = Convert.ToBase64String(chartFileBytes);
						brChartFile.Close();

						callContextName = reportName;

                        // The Base64 text is stored under callContextName, which is returned so
                        // the caller can read the same key.
                        CallContext.SetData(callContextName, new CallContextString(strChartFile));
						File.Delete(chartFileName);

						chartFileName = null;
					}
					else
					{
						chartFileName = null;
						return enErrorCodes.REPORT_GENERATION_FAILED;
					}
				}				
			}
			catch
			{
				return enErrorCodes.REPORT_GENERATION_FAILED;
			}

			return enErrorCodes.ERROR_SUCCESS;
		}

		/// <summary>
		/// Reads the whole data file into xmlReport, then deletes it using the current directory
		/// joined to the name with a backslash. Any read or delete failure gives FILE_READ_ERROR;
		/// if only the delete fails, xmlReport already holds the text.
		/// </summary>
		private enErrorCodes GetXmlReport(string dataReportFileName, out string xmlReport)
		{
			xmlReport = "";

			try
			{
				TextReader textRead = new StreamReader(dataReportFileName);
				xmlReport = textRead.ReadToEnd();
				textRead.Close();

				//Delete the Temporary file that contains the XML Request data
				if(dataReportFileName != "")
				{
					// The writer and reader both used the bare relative name, so this path
					// resolves to the same file.
					File.Delete(Directory.GetCurrentDirectory() + "\\" + dataReportFileName);
				}

				return enErrorCodes.ERROR_SUCCESS;
			}
			catch
			{
				return enErrorCodes.FILE_READ_ERROR;
			}		
		}

		#endregion Private Methods

		#region IReportGenerator Members

		/// <summary>
		/// Lists the template name attribute of each saved report in document order, so two reports
		/// sharing a template produce repeated entries. A missing file gives ERROR_DBNODATAFOUND, a
		/// file with no templates gives an empty array with ERROR_SUCCESS, and a load failure gives
		/// ERROR_FAILURE.
		/// </summary>
		public enErrorCodes GetAllTemplatesUsedInReport(out string[] templateNames)
		{
			templateNames = null;

			try
			{
				// No reports file means no saved report uses a template.
				if(!File.Exists(REPORT_PATH))
					return enErrorCodes.ERROR_DBNODATAFOUND;

				string TEMPLATE_NAMES_XPATH = @"/ArrayOfReport/report/template/@name";			
				
				XmlDocument reportsConfig = new XmlDocument();
				reportsConfig.Load(REPORT_PATH);
				XPathNavigator navigator = reportsConfig.CreateNavigator();
				
				XPathExpression	expression = navigator.Compile(TEMPLATE_NAMES_XPATH);
				XPathNodeIterator iterator = navigator.Select(expression);

				// Count evaluates the selection without moving the iterator, so the array is sized
				// exactly before MoveNext fills it from index 0.
				templateNames = new string[iterator.Count];

				int index = 0;
				while (iterator.MoveNext()) 
				{ 
					templateNames[index++] = iterator.Current.ToString();
				} 

				return enErrorCodes.ERROR_SUCCESS;
			}
			catch
			{
				return enErrorCodes.ERROR_FAILURE;
			}
		}
		#endregion
	}
}
