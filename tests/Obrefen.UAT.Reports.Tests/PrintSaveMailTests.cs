/*
 * Tests the output paths of CReportSchedule: saving a generated report in several formats to a
 * folder named by the date, listing saved files, printing to the default queue, and mailing with
 * the chart attached. The constructor builds the sample data and saves a Trends and a Usage
 * definition for the tests to use. Printing and mailing finish outside the process. Those tests
 * poll the output folder with WaitForFile for a file written after the call began, then read the
 * newest one.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.Reports.Tests
{
	/// <summary>
	/// Print needs CUPS with a PDF printer as the default queue, and mail an SMTP server on port
	/// 25 of localhost that keeps messages in the maildir MAIL_DIR, as .ci/run starts them.
	/// </summary>
	public class PrintSaveMailTests : ServerTest
	{
		private const string MAIL_DIR = "/var/mail/uat/new";

		private readonly CReportSchedule m_schedule = new CReportSchedule();

		/// <summary>
		/// Saved reports go into a folder named by the current day's long date string in the
		/// current culture, under the saved-files path of the working copy.
		/// </summary>
		private readonly string m_savedFiles = Path.Combine("Reports/schedule/savedfiles", DateTime.Now.ToLongDateString());

		public PrintSaveMailTests()
		{
			CreateSampleData();
			IUATReportGenerator generator = new CReportGenerator();
			generator.SaveReport(Report("Trends", "Trends", enReportType.eUTM, "m1=P1,m2=P2", ""));
			generator.SaveReport(Report("Usage", "Usage", enReportType.eUsage, "", "ann,bob"));
		}

		[Theory]
		[InlineData("Trends.xml", "<myFields>", false)]
		[InlineData("Trends.csv", "MAC Address,User Name,End Time,Sheets Printed,Total Job Cost\r\nm1,", false)]
		[InlineData("Trends.html", "<h1>Trends</h1>", true)]
		[InlineData("Trends", "<img src=\"Trends.jpg\">", true)]
		[InlineData("Trends.doc", "Sheets Printed", true)]
		[InlineData("Trends.rtf", "{\\rtf", true)]
		[InlineData("Trends.xls", "\u00d0\u00cf\u0011\u00e0", true)]
		public void SavesTheReportAsTheExtensionAsks(string fileName, string content, bool bHasChart)
		{
			Assert.Equal(0, m_schedule.SaveReport("Trends", "2026-03-01", "2026-03-31", fileName));

			// A name with no extension is saved as HTML, so "Trends" is read back as Trends.html.
			string saved = Path.Combine(m_savedFiles, Path.HasExtension(fileName) ? fileName : fileName + ".html");
			// Latin-1 maps each byte to exactly one character, so the binary header of the
			// spreadsheet format can be matched as text along with the text formats.
			Assert.Contains(content, File.ReadAllText(saved, Encoding.GetEncoding("iso-8859-1")));
			// The formats rendered from HTML get the chart beside them.
			Assert.Equal(bHasChart, File.Exists(Path.Combine(m_savedFiles, "Trends.jpg")));
		}

		[Fact]
		public void SavedFilesAreListed()
		{
			m_schedule.SaveReport("Usage", "2026-03-01", "2026-03-31", "Usage.csv");
			m_schedule.SaveReport("Trends", "2026-03-01", "2026-03-31", "Trends.xml");

			string[] names;
			int count;
			Assert.Equal(0, new CReportSchedule().GetAllSavedFileNames(out names, out count));
			string folder = DateTime.Now.ToLongDateString() + "/";
			// Each name carries its date folder and a slash. The list comes back in name order,
			// not in the order the files were saved.
			Assert.Equal(new string[] { folder + "Trends.xml", folder + "Usage.csv" }, names);
		}

		[Fact]
		public void SaveNeedsEveryArgument()
		{
			// An empty file name and a name that climbs out of the folder are both refused as save
			// failures. A range with no jobs reports no records instead.
			Assert.Equal((int)enErrorCodes.ERRORCODE_SAVE_FAILED, m_schedule.SaveReport("Trends", "2026-03-01", "2026-03-31", ""));
			Assert.Equal((int)enErrorCodes.ERRORCODE_SAVE_FAILED, m_schedule.SaveReport("Trends", "2026-03-01", "2026-03-31", "../Trends.xml"));
			Assert.Equal((int)enErrorCodes.NO_RECORDS_FOUND, m_schedule.SaveReport("Trends", "2025-03-01", "2025-03-31", "Trends.xml"));
		}

		[Fact]
		public void PrintsTheReportToThePdfPrinter()
		{
			string pdfDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
			// Set one second back, so a file stamped within the same second as the call still
			// counts.
			DateTime start = DateTime.Now.AddSeconds(-1);

			Assert.Equal(0, m_schedule.PrintReport("Trends", "2026-03-01", "2026-03-31"));

			Assert.True(WaitForFile(pdfDir, "*.pdf", start), "no PDF of the report in " + pdfDir);
		}

		[Fact]
		public void MailsTheReportWithItsChart()
		{
			DateTime start = DateTime.Now.AddSeconds(-1);

			// Each recipient array is followed by its count, and the last two arguments are the
			// sender and the SMTP host.
			Assert.Equal(0, m_schedule.MailReport("Trends", "2026-03-01", "2026-03-31", new string[] { "boss@example.com" }, 1,
				new string[] { "team@example.com" }, 1, "reports@example.com", "localhost"));

			Assert.True(WaitForFile(MAIL_DIR, "*", start), "no message in " + MAIL_DIR);
			string message = File.ReadAllText(NewestFile(MAIL_DIR));
			Assert.Contains("From: reports@example.com", message);
			Assert.Contains("To: boss@example.com", message);
			Assert.Contains("Cc: team@example.com", message);
			Assert.Contains("Subject: Trends", message);
			// Header names are compared in lower case because their case is not fixed. Both the
			// HTML body and the JPEG part named after the chart must be present.
			Assert.Contains("content-type: text/html", message.ToLowerInvariant());
			Assert.Contains("content-type: image/jpeg; name=trends.jpg", message.ToLowerInvariant());
		}

		private static bool WaitForFile(string dir, string pattern, DateTime since)
		{
			// Polls up to 60 times, 500 ms apart, so it gives up after about 30 seconds. Only
			// files written at or after since count, so output left by earlier runs cannot pass
			// the test.
			for(int i = 0; i < 60; i++)
			{
				if(Directory.Exists(dir) && Array.Exists(Directory.GetFiles(dir, pattern), f => File.GetLastWriteTime(f) >= since))
					return true;
				Thread.Sleep(500);
			}
			return false;
		}

		private static string NewestFile(string dir)
		{
			string[] files = Directory.GetFiles(dir);
			// Sorts by last write time, oldest first, and takes the last file. Call it only after
			// WaitForFile has found a file, because an empty folder has no last element.
			Array.Sort(files, (a, b) => File.GetLastWriteTime(a).CompareTo(File.GetLastWriteTime(b)));
			return files[files.Length - 1];
		}
	}
}
