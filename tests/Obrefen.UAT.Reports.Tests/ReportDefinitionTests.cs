/*
 * Tests the life of a report definition in CReportGenerator: saving, replacing by name, listing,
 * fetching and deleting. It also tests the error codes for missing, empty or malformed input.
 * Definitions are built with Report and read back by XPath with the ServerTest helpers.
 */
using System.IO;
using Xunit;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.Reports.Tests
{
	public class ReportDefinitionTests : ServerTest
	{
		private readonly IUATReportGenerator m_generator = new CReportGenerator();

		[Fact]
		public void SaveGetListAndDeleteReports()
		{
			Assert.Equal(0, m_generator.SaveReport(Report("Monthly", "Usage", enReportType.eUsage, "", "ann")));
			Assert.Equal(0, m_generator.SaveReport(Report("Weekly", "Usage", enReportType.eUsage, "", "bob")));
			// Saving under the same name replaces the old definition.
			Assert.Equal(0, m_generator.SaveReport(Report("Monthly", "Usage", enReportType.eUsage, "", "carl")));

			string names;
			Assert.Equal(0, m_generator.GetAllReportNames(out names));
			// After the replacement, Monthly is listed after Weekly, so replacing a definition
			// moves it to the end.
			Assert.Equal(new string[] { "Weekly", "Monthly" }, Texts(names, "//string"));

			string report;
			Assert.Equal(0, m_generator.GetReport("Monthly", out report));
			// The fetched definition is the replacement, whose only user is carl.
			Assert.Equal("carl", CReportData.DeSerialize(report, false).m_users[0]);

			Assert.Equal(0, m_generator.DeleteReport("Weekly"));
			Assert.Equal((int)enErrorCodes.REPORT_NOT_FOUND, m_generator.GetReport("Weekly", out report));
			Assert.Equal((int)enErrorCodes.REPORT_NOT_FOUND, m_generator.DeleteReport("Weekly"));

			// Deleting the last report removes the file.
			Assert.Equal(0, m_generator.DeleteReport("Monthly"));
			Assert.False(File.Exists("reports/report/reports.xml"));
			// Once the file is gone, listing returns REPORT_NOT_FOUND rather than an empty list.
			Assert.Equal((int)enErrorCodes.REPORT_NOT_FOUND, m_generator.GetAllReportNames(out names));
		}

		[Fact]
		public void EmptyOrNamelessReportsAreRefused()
		{
			string report;
			Assert.Equal((int)enErrorCodes.ERROR_INVALID_PARAMETERS, m_generator.SaveReport(""));
			// An empty string is an invalid parameter, while a nameless or unfinished document
			// fails serialization.
			Assert.Equal((int)enErrorCodes.ERROR_SERIALIZATION, m_generator.SaveReport(Report("", "Usage", enReportType.eUsage, "", "ann")));
			Assert.Equal((int)enErrorCodes.ERROR_SERIALIZATION, m_generator.SaveReport("<report"));
			Assert.Equal((int)enErrorCodes.REPORT_NOT_FOUND, m_generator.GetReport("", out report));
			Assert.Equal((int)enErrorCodes.REPORT_NOT_FOUND, m_generator.DeleteReport(""));
		}
	}
}
