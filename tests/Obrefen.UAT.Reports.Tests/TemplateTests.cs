/*
 * Tests CReportTemplate: listing default and custom template names, reading the axis choices, and
 * saving, fetching and deleting custom templates. It also tests the refusals for names that leave
 * the template folder, for templates still used by a saved report, and for files that do not
 * parse. CUSTOM is a minimal usage template with one shown column, saved under different names by
 * the tests.
 */
using System.IO;
using Xunit;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.Reports.Tests
{
	public class TemplateTests : ServerTest
	{
		private readonly IUATReportTemplate m_templates = new CReportTemplate();

		private const string CUSTOM = "<template><m_reportType>eUsage</m_reportType><m_columns><CColumn><m_name>USER_NAME</m_name><m_show>1</m_show></CColumn></m_columns></template>";

		[Fact]
		public void ListsTemplatesAndAxes()
		{
			string names;
			Assert.Equal(0, m_templates.GetAllTemplateNames(true, out names));
			// The default names are sorted before comparing because their listing order is not
			// checked. A fresh copy has no custom templates.
			Assert.Equal(new string[] { "TCO", "Trends", "Usage" }, Sorted(Texts(names, "//string")));
			Assert.Equal(0, m_templates.GetAllTemplateNames(false, out names));
			Assert.Empty(Texts(names, "//string"));

			string axis;
			Assert.Equal(0, m_templates.GetAxisData(out axis));
			Assert.Contains("UAT3_CHART_DAILY", Texts(axis, "/axis/xaxis"));
			Assert.Contains("UAT3_CHART_JOBCOST", Texts(axis, "/axis/yaxis"));
		}

		[Fact]
		public void SavesGetsAndDeletesCustomTemplates()
		{
			Assert.Equal(0, m_templates.SaveCustomTemplate("Mine", CUSTOM));

			string names, template;
			Assert.Equal(0, m_templates.GetAllTemplateNames(false, out names));
			Assert.Equal(new string[] { "Mine" }, Texts(names, "//string"));
			Assert.Equal(0, m_templates.GetTemplate("Mine", false, out template));
			// The template comes back exactly as it was saved, character for character.
			Assert.Equal(CUSTOM, template);

			// With no saved report at all, nothing uses the template.
			Assert.Equal(0, m_templates.DeleteCustomTemplate("Mine"));
			Assert.Equal((int)enErrorCodes.REPORT_TEMPLATE_NOT_FOUND, m_templates.GetTemplate("Mine", false, out template));
			Assert.Equal((int)enErrorCodes.REPORT_TEMPLATE_NOT_FOUND, m_templates.DeleteCustomTemplate("Mine"));
		}

		[Fact]
		public void TemplateInUseIsKept()
		{
			Assert.Equal(0, m_templates.SaveCustomTemplate("Mine", CUSTOM));
			Assert.Equal(0, m_templates.SaveCustomTemplate("Other", CUSTOM));
			// Monthly is built on Mine, which puts Mine in use and leaves Other free.
			Assert.Equal(0, new CReportGenerator().SaveReport(Report("Monthly", "Mine", enReportType.eUsage, "", "ann")));

			Assert.Equal((int)enErrorCodes.REPORT_TEMPLATE_IN_USE, m_templates.DeleteCustomTemplate("Mine"));
			Assert.Equal(0, m_templates.DeleteCustomTemplate("Other"));
		}

		[Fact]
		public void NamesOutsideTheFolderAndBadFilesAreRefused()
		{
			string template;
			// A name with a parent step is refused with the not-found code, and no file is written
			// outside the folder.
			Assert.Equal((int)enErrorCodes.REPORT_TEMPLATE_NOT_FOUND, m_templates.SaveCustomTemplate("../x", CUSTOM));
			Assert.False(File.Exists("reports/templates/x.xml"));
			Assert.Equal((int)enErrorCodes.REPORT_TEMPLATE_NOT_FOUND, m_templates.GetTemplate("../default/Usage", false, out template));
			Assert.Equal((int)enErrorCodes.REPORT_TEMPLATE_NOT_FOUND, m_templates.DeleteCustomTemplate("../axis"));

			// Saving does not parse the template, so a broken one is stored. It fails only when
			// read, with a format error and a null out value.
			Assert.Equal(0, m_templates.SaveCustomTemplate("Broken", "<template>"));
			Assert.Equal((int)enErrorCodes.REPORT_TEMPLATE_FILE_FORMAT_ERROR, m_templates.GetTemplate("Broken", false, out template));
			Assert.Null(template);
		}

		private static string[] Sorted(string[] names)
		{
			// Sorts the array in place and returns the same array.
			System.Array.Sort(names);
			return names;
		}
	}
}
