/*
 * Tests the schedule store of CReportSchedule: saving and replacing schedules by name, fetching,
 * listing and deleting them, and the error codes for empty, nameless or unknown names. It also
 * tests that a report with a schedule cannot be deleted, and the fixed list of supported file
 * types. Schedules are plain XML strings. Their name attribute is the key, and their report
 * attribute names a report definition.
 */
using Xunit;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.Reports.Tests
{
	public class ScheduleTests : ServerTest
	{
		private readonly IUATReportSchedule m_schedules = new CReportSchedule();

		[Fact]
		public void SavesGetsListsAndDeletesSchedules()
		{
			string[] names;
			int count;
			// A fresh working copy has no schedules, and the listing reports this as an error
			// rather than an empty list.
			Assert.Equal((int)enErrorCodes.ERRORCODE_REPORT_DOESNT_EXIST, m_schedules.GetAllScheduledReportNames(out names, out count));

			Assert.Equal(0, m_schedules.SaveReportSchedule("<schedule name=\"Daily\" report=\"Usage\"><at>08:00</at></schedule>"));
			Assert.Equal(0, m_schedules.SaveReportSchedule("<schedule name=\"Weekly\" report=\"Usage\" />"));
			// A second save under the same name replaces the first.
			Assert.Equal(0, m_schedules.SaveReportSchedule("<schedule name=\"Daily\" report=\"Usage\"><at>09:00</at></schedule>"));

			string schedule;
			Assert.Equal(0, m_schedules.GetReportSchedule("Daily", out schedule));
			Assert.Equal("09:00", Texts(schedule, "/schedule/at")[0]);
			Assert.Equal(0, m_schedules.GetAllScheduledReportNames(out names, out count));
			// As with report definitions, the replaced Daily now comes after Weekly.
			Assert.Equal(new string[] { "Weekly", "Daily" }, names);
			Assert.Equal(2, count);

			Assert.Equal(0, m_schedules.DeleteReportSchedule("Daily"));
			Assert.Equal((int)enErrorCodes.ERRORCODE_REPORT_DOESNT_EXIST, m_schedules.GetReportSchedule("Daily", out schedule));
			// A failed lookup also sets the out value to null.
			Assert.Null(schedule);
		}

		[Fact]
		public void EmptyOrUnknownNamesGiveErrors()
		{
			string schedule;
			Assert.Equal((int)enErrorCodes.ERRORCODE_PARAMETER_NULL, m_schedules.SaveReportSchedule(""));
			// A schedule without a name attribute is reported as a write failure.
			Assert.Equal((int)enErrorCodes.ERRORCODE_FILE_WRITE_FAILED, m_schedules.SaveReportSchedule("<schedule report=\"Usage\" />"));
			Assert.Equal((int)enErrorCodes.ERRORCODE_REPORT_DOESNT_EXIST, m_schedules.GetReportSchedule("", out schedule));
			Assert.Equal((int)enErrorCodes.ERRORCODE_REPORT_DOESNT_EXIST, m_schedules.GetReportSchedule("Nothing", out schedule));
			Assert.Equal((int)enErrorCodes.ERRORCODE_REPORT_DOESNT_EXIST, m_schedules.DeleteReportSchedule(""));
		}

		[Fact]
		public void ScheduledReportIsNotDeleted()
		{
			IUATReportGenerator generator = new CReportGenerator();
			generator.SaveReport(Report("Usage", "Usage", enReportType.eUsage, "", "ann"));
			m_schedules.SaveReportSchedule("<schedule name=\"Daily\" report=\"Usage\" />");

			// The Daily schedule names Usage, so deleting Usage is refused until the schedule is
			// removed.
			Assert.Equal((int)enErrorCodes.REPORTS_SCHEDULED, generator.DeleteReport("Usage"));

			m_schedules.DeleteReportSchedule("Daily");
			Assert.Equal(0, generator.DeleteReport("Usage"));
		}

		[Fact]
		public void SupportedFileTypesEndWithTheOfficeTypes()
		{
			int[] types;
			int count;
			Assert.Equal(0, m_schedules.GetAllSupportedFileTypes(out types, out count));

			// The order is part of what is checked: HTML, XML and CSV first, then the three office
			// formats.
			Assert.Equal(new int[] { (int)enFileType.FILE_TYPE_HTML, (int)enFileType.FILE_TYPE_XML, (int)enFileType.FILE_TYPE_CSV,
				(int)enFileType.FILE_TYPE_DOC, (int)enFileType.FILE_TYPE_RTF, (int)enFileType.FILE_TYPE_XLS }, types);
			Assert.Equal(6, count);
		}
	}
}
