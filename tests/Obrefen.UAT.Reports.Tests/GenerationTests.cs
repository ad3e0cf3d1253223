using System;
using System.IO;
using System.Runtime.Remoting.Messaging;
using Xunit;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.Reports.Tests
{
	public class GenerationTests : ServerTest
	{
		private readonly IUATReportGenerator m_generator = new CReportGenerator();

		public GenerationTests()
		{
			CreateDatabase();
			AddPrinter("m1", "P1", "LaserA");
			AddPrinter("m2", "P2", "LaserB");
			AddJob("m1", "LaserA", "ann", "2026-03-02 10:00:00", 3, 10, 2);
			AddJob("m2", "LaserB", "bob", "2026-03-01 09:00:00", 5, 20, 4);
			AddJob("m1", "LaserA", "bob", "2026-03-01 11:00:00", 7, 30, 6);
			AddJob("m2", "LaserB", "carl", "2026-04-01 11:00:00", 1, 1, 0);
		}

		private int Generate(string reportName, bool isScheduled, out string report, out string chartFileName, out string callContextName)
		{
			int reportType;
			string xmlReportFileName;
			return m_generator.GetGeneratedReport("en", isScheduled, reportName, "2026-03-01", "2026-03-31", out report, out reportType, out xmlReportFileName, out chartFileName, out callContextName);
		}

		[Fact]
		public void UsageReportListsJobsOfTheUsersInSortOrder()
		{
			m_generator.SaveReport(Report("Usage", "Usage", enReportType.eUsage, "", "ann,bob"));

			string report, chart, context;
			Assert.Equal(0, Generate("Usage", false, out report, out chart, out context));

			// Sorted by user, then end time; carl is not in the report and April is out of range.
			Assert.Equal(new string[] { "ann", "bob", "bob" }, Texts(report, "/myFields/dataFields/Job_Acc_Table/@USER_NAME"));
			Assert.Equal(new string[] { "m1", "m2", "m1" }, Texts(report, "/myFields/dataFields/Job_Acc_Table/@MAC_ADDRESS"));
			Assert.Equal("15", Texts(report, "/myFields/summaryDataFields/Job_Acc_Table/@JAT_SHEETS_PRINTED")[0]);
			Assert.Equal("60", Texts(report, "/myFields/summaryDataFields/Job_Acc_Table/@JAT_TOTAL_JOB_COST")[0]);
			Assert.Equal("User Name", Texts(report, "/myFields/reportFields/USER_NAME")[0]);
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

			Assert.Equal("Trends", context);
			byte[] jpeg = Convert.FromBase64String(CallContext.GetData(context).ToString());
			Assert.Equal(new byte[] { 0xFF, 0xD8 }, new byte[] { jpeg[0], jpeg[1] });
			Assert.False(File.Exists("Trends.jpg"));
			Assert.Equal(3, Texts(report, "/myFields/dataFields/Job_Acc_Table").Length);
		}

		[Fact]
		public void ScheduledTrendsReportKeepsTheChartFile()
		{
			m_generator.SaveReport(Report("Trends", "Trends", enReportType.eUTM, "m1=P1", ""));

			string report, chart, context;
			Assert.Equal(0, Generate("Trends", true, out report, out chart, out context));

			Assert.Equal("Trends.jpg", chart);
			Assert.Null(context);
			Assert.True(File.Exists("Trends.jpg"));
			Assert.Equal("Trends.jpg", Texts(report, "/myFields/myImage")[0]);
			Assert.Equal(new string[] { "m1", "m1" }, Texts(report, "/myFields/dataFields/Job_Acc_Table/@MAC_ADDRESS"));
		}
	}
}
