/*
 * Tests report generation from start to finish. Each test saves a report definition through
 * CReportGenerator, generates it over a fixed date range with Generate, and then checks the
 * returned XML, the chart file or call-context entry, and the error code. Two chart tests skip the
 * generator: UserChart runs CChartForm on a single-threaded apartment thread and they inspect the
 * data grid it hands to the chart control. The constructor gives every test the fresh working copy
 * and sample database from ServerTest and CreateSampleData.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.Remoting.Messaging;
using Xunit;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.Reports.Tests
{
	public class GenerationTests : ServerTest
	{
		/// <summary>
		/// xUnit builds a new instance of the class for each test, so each test gets its own
		/// generator and its own working copy.
		/// </summary>
		private readonly IUATReportGenerator m_generator = new CReportGenerator();

		public GenerationTests()
		{
			CreateSampleData();
		}

		/// <summary>
		/// Wraps GetGeneratedReport with the language and the date range every test here uses, and
		/// drops the report type and XML file name that no test reads. isScheduled chooses between
		/// a chart file on disk and a chart in the call context, as the trends tests show. Returns
		/// the error code, which is 0 on success.
		/// </summary>
		private int Generate(string reportName, bool isScheduled, out string report, out string chartFileName, out string callContextName)
		{
			int reportType;
			string xmlReportFileName;
			return m_generator.GetGeneratedReport("en", isScheduled, reportName, "2026-03-01", "2026-03-31", out report, out reportType, out xmlReportFileName, out chartFileName, out callContextName);
		}

		[Fact]
		public void UsageReportListsJobsOfTheUsersInSortOrder()
		{
			// No printers are listed in this definition, yet jobs on both m1 and m2 appear below.
			m_generator.SaveReport(Report("Usage", "Usage", enReportType.eUsage, "", "ann,bob"));

			string report, chart, context;
			Assert.Equal(0, Generate("Usage", false, out report, out chart, out context));

			// Sorted by user, then end time; carl is not in the report and April is out of range.
			Assert.Equal(new string[] { "ann", "bob", "bob" }, Texts(report, "/myFields/dataFields/Job_Acc_Table/@USER_NAME"));
			// Traced: ann's job on m1 comes first, then bob's job on m2 ending at 09:00, then his
			// job on m1 ending at 11:00.
			Assert.Equal(new string[] { "m1", "m2", "m1" }, Texts(report, "/myFields/dataFields/Job_Acc_Table/@MAC_ADDRESS"));
			// The summary adds up the three jobs in range: 3 + 5 + 7 = 15 sheets and 10 + 20 + 30
			// = 60 in cost.
			Assert.Equal("15", Texts(report, "/myFields/summaryDataFields/Job_Acc_Table/@JAT_SHEETS_PRINTED")[0]);
			Assert.Equal("60", Texts(report, "/myFields/summaryDataFields/Job_Acc_Table/@JAT_TOTAL_JOB_COST")[0]);
			Assert.Equal("User Name", Texts(report, "/myFields/reportFields/USER_NAME")[0]);
			// A usage report carries no chart, so there is no myImage node and no chart file name,
			// and no XML file is left in the working directory.
			Assert.Empty(Texts(report, "/myFields/myImage"));
			Assert.Null(chart);
			Assert.False(File.Exists("Usage.xml"));
		}

		[Fact]
		public void InteractiveTrendsReportPutsTheChartInTheCallContext()
		{
			m_generator.SaveReport(Report("Trends", "Trends", enReportType.eUTM, "m1=P1,m2=P2", ""));

			string report, chart, context;
			Assert.Equal(0, Generate("Trends", false, out report, out chart, out context));

			// An unscheduled run returns the chart as base64 text in the CallContext slot that
			// callContextName names, which here is the report name, and leaves no JPEG on disk.
			Assert.Equal("Trends", context);
			// The slot's text is decoded and its first two bytes are checked against the expected
			// ones.
			byte[] jpeg = Convert.FromBase64String(CallContext.GetData(context).ToString());
			Assert.Equal(new byte[] { 0xFF, 0xD8 }, new byte[] { jpeg[0], jpeg[1] });
			Assert.False(File.Exists("Trends.jpg"));
			// Both printers are in the definition, so all three jobs in range appear.
			Assert.Equal(3, Texts(report, "/myFields/dataFields/Job_Acc_Table").Length);
		}

		[Fact]
		public void ScheduledTrendsReportKeepsTheChartFile()
		{
			m_generator.SaveReport(Report("Trends", "Trends", enReportType.eUTM, "m1=P1", ""));

			string report, chart, context;
			Assert.Equal(0, Generate("Trends", true, out report, out chart, out context));

			// A scheduled run writes the chart as the report name plus .jpg, names it in myImage
			// and returns no call-context name.
			Assert.Equal("Trends.jpg", chart);
			Assert.Null(context);
			Assert.True(File.Exists("Trends.jpg"));
			Assert.Equal("Trends.jpg", Texts(report, "/myFields/myImage")[0]);
			// Only m1 is chosen, so only its two jobs, ann's and bob's, remain.
			Assert.Equal(new string[] { "m1", "m1" }, Texts(report, "/myFields/dataFields/Job_Acc_Table/@MAC_ADDRESS"));
		}
	
		[Fact]
		public void TcoReportAddsPositiveNonSuppliesCosts()
		{
			Execute("INSERT INTO Non_Supplies_Cost VALUES ('m1', '2026-03-10', 20), ('m2', '2026-03-11', -5), ('m1', '2026-05-01', 100)");
			m_generator.SaveReport(Report("TCO", "TCO", enReportType.eUTM, "m1=P1,m2=P2", ""));

			string report, chart, context;
			Assert.Equal(0, Generate("TCO", true, out report, out chart, out context));

			// Of the non-supplies costs, 20 for m1 falls in range and counts, -5 for m2 is dropped
			// as negative, and 100 lies outside the range, so the total is 60 + 20 = 80.
			Assert.Equal("80", Texts(report, "/myFields/summaryDataFields/Job_Acc_Table/@JAT_TOTAL_JOB_COST")[0]);
			Assert.True(File.Exists("TCO.jpg"));
		}

		[Fact]
		public void GroupWiseReportTakesGroupsFromTheStore()
		{
			Execute("INSERT INTO Printer_Group_Members VALUES ('Floor1', 'm1')");
			Execute("INSERT INTO User_Group_Members VALUES ('Team', 'bob'), ('Other', 'ann')");
			// Written by hand because Report cannot express groups. The definition is group-wise,
			// with one printer group and one user group that appear only as names, and their
			// members come from the membership tables filled above.
			m_generator.SaveReport("<report name=\"Groups\"><template name=\"Trends\" type=\"0\" /><m_reportType>1</m_reportType><m_bIsGroupWise>true</m_bIsGroupWise><groups>"
				+ "<CReportGroupData><m_name>Floor1</m_name><m_bIsPrinterGroup>true</m_bIsPrinterGroup></CReportGroupData>"
				+ "<CReportGroupData><m_name>Team</m_name><m_bIsPrinterGroup>false</m_bIsPrinterGroup></CReportGroupData></groups></report>");

			string report, chart, context;
			Assert.Equal(0, Generate("Groups", true, out report, out chart, out context));

			// Only bob is in Team and only m1 is in Floor1, so bob's job on m1 is the one left of
			// the three. ann belongs only to Other, which is not chosen.
			Assert.Equal(new string[] { "bob" }, Texts(report, "/myFields/dataFields/Job_Acc_Table/@USER_NAME"));
			Assert.Equal(new string[] { "m1" }, Texts(report, "/myFields/dataFields/Job_Acc_Table/@MAC_ADDRESS"));
			Assert.True(File.Exists("Groups.jpg"));
		}

		[Fact]
		public void MediaCostFollowsTheReportsMediaSetting()
		{
			Execute("INSERT INTO Printer_Models VALUES ('LaserA', 1), ('LaserB', 0)");
			m_generator.SaveReport(Report("NoMedia", "Usage", enReportType.eUsage, "", "ann,bob"));
			m_generator.SaveReport(Report("Media", "Usage", enReportType.eUsage, "", "ann,bob").Replace("</m_reportType>", "</m_reportType><m_bIsMedia>true</m_bIsMedia>"));

			string report, chart, context;
			Assert.Equal(0, Generate("NoMedia", false, out report, out chart, out context));
			// Without the media setting, the expected costs drop the media cost of the LaserA
			// jobs, 10 - 2 = 8 and 30 - 6 = 24, and keep the LaserB job at 20.
			Assert.Equal(new string[] { "8", "20", "24" }, Texts(report, "/myFields/dataFields/Job_Acc_Table/@JAT_TOTAL_JOB_COST"));

			Assert.Equal(0, Generate("Media", false, out report, out chart, out context));
			// With the setting, the LaserA jobs keep 10 and 30 and the LaserB job gains its media
			// cost, 20 + 4 = 24.
			Assert.Equal(new string[] { "10", "24", "30" }, Texts(report, "/myFields/dataFields/Job_Acc_Table/@JAT_TOTAL_JOB_COST"));
		}

		[Fact]
		public void MissingJobsReportsOrNamesGiveErrors()
		{
			m_generator.SaveReport(Report("Usage", "Usage", enReportType.eUsage, "", "dora"));
			m_generator.SaveReport(Report("Trends", "Trends", enReportType.eUTM, "", ""));

			string report, chart, context;
			// dora has no jobs, so the definition exists but selects nothing.
			Assert.Equal((int)enErrorCodes.NO_RECORDS_FOUND, Generate("Usage", false, out report, out chart, out context));
			Assert.Equal((int)enErrorCodes.REPORT_NOT_FOUND, Generate("Nothing", false, out report, out chart, out context));
			// A trends report needs printers.
			Assert.Equal((int)enErrorCodes.REPORT_GENERATION_FAILED, Generate("Trends", false, out report, out chart, out context));
			// A name that climbs out of the reports folder fails generation and does not resolve
			// to the saved Usage report.
			Assert.Equal((int)enErrorCodes.REPORT_GENERATION_FAILED, Generate("../Usage", false, out report, out chart, out context));
		}

		/// <summary>
		/// Draws a chart of sheets per user, as ChartThread does, and returns its data grid.
		/// </summary>
		private static object[,] UserChart(Hashtable printerGroups, Hashtable userGroups, CUsageRecordCollection records)
		{
			// Loads the default Trends template and switches its x axis to users, so the grid gets
			// one row per user.
			CReportTemplateData template = CReportTemplateData.DeSerialize("reports/templates/default/Trends.xml", true);
			template.m_axis.m_Xaxis = "UAT3_CHART_USER";
			object[,] grid = null;
			// Starts at a failure code, so the assertion below passes only if CreateChart really
			// returned UAT_NONE.
			enErrorCodes errorCode = enErrorCodes.ERROR_FAILURE;
			// CChartForm hosts the chart control and uses the clipboard, which Windows Forms
			// allows only on a single-threaded apartment thread. The chart is therefore built on
			// its own thread, and its results are read only after Join.
			Thread thread = new Thread(delegate()
			{
				CChartForm form = new CChartForm();
				errorCode = form.CreateChart("Users", "Users.jpg", template, false, printerGroups, userGroups, records, null);
				// Read on the chart thread, while the form still exists.
				grid = (object[,])form.axMSChart1.ChartData;
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();

			Assert.Equal(enErrorCodes.UAT_NONE, errorCode);
			return grid;
		}

		private static CUsageRecord Record(string mac, string user)
		{
			CUsageRecord record = new CUsageRecord();
			record.MAC_ADDRESS = mac;
			record.USER_NAME = user;
			// Every record has two sheets, so every user row gets a nonzero value.
			record.JAT_SHEETS_PRINTED = 2;
			return record;
		}

		/// <summary>
		/// A table of one entry: a group and its members, or a printer's MAC and name.
		/// </summary>
		private static Hashtable Table(string key, object value)
		{
			Hashtable table = new Hashtable();
			table.Add(key, value);
			return table;
		}

		[Fact]
		public void ChartHasNoRowForAnEmptyUserName()
		{
			CUsageRecordCollection records = new CUsageRecordCollection();
			foreach(string user in new string[] { "ann", "", "bob" })
				records.Add(Record("m1", user));

			// One printer group, named by a single space, holds m1, and there are no user groups.
			object[,] grid = UserChart(Table(" ", Table("m1", "P1")), null, records);

			// A label row and the rows of ann and bob.
			Assert.Equal(3, grid.GetLength(0));
			Assert.Equal("ann", grid[1, 0]);
			Assert.Equal("bob", grid[2, 0]);
		}

		[Fact]
		public void ChartCountsRecordsOfEveryPrinterGroupWithUserGroups()
		{
			// Two printer groups with one printer each, and one user group that holds both users.
			Hashtable printerGroups = Table("G1", Table("m1", "P1"));
			printerGroups.Add("G2", Table("m2", "P2"));
			StringCollection users = new StringCollection();
			users.AddRange(new string[] { "ann", "bob" });
			CUsageRecordCollection records = new CUsageRecordCollection();
			records.Add(Record("m1", "ann"));
			records.Add(Record("m2", "bob"));

			object[,] grid = UserChart(printerGroups, Table("Team", users), records);

			// Whichever printer group comes first, the record of the other one is counted too.
			Assert.Equal(3, grid.GetLength(0));
			Assert.Equal("ann", grid[1, 0]);
			Assert.Equal("bob", grid[2, 0]);
		}
	}
}
