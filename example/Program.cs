/*
 * Sets up a throwaway copy of the server folder and seeds its SQLite database from uat.sql plus
 * two sample printers and three jobs. It then drives the reports component: it saves a trends
 * report definition, generates it for March and prints the XML, and saves the report as HTML
 * through the schedule component. The components resolve uat.db and the Reports folders against
 * the current directory, so the working directory must be the copy before any of them runs.
 */
using System;
using System.IO;
using Mono.Data.Sqlite;
using Obrefen.UAT.Reports;

namespace Example
{
	/// <summary>
	/// Runs the reports component in a fresh copy of server/: records a few jobs, saves a trends
	/// report, generates it, prints the XML and saves the report as HTML.
	/// </summary>
	class Program
	{
		static int Main()
		{
			string server = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up one parent at a time until a directory holds a server folder; TrimEnd('/')
			// makes GetDirectoryName return the parent rather than the same path without its
			// trailing slash.
			while(!Directory.Exists(Path.Combine(server, "server")))
				server = Path.GetDirectoryName(server.TrimEnd('/'));

			// The "N" format gives 32 hex digits without dashes, so each run gets its own folder
			// and the shipped server folder is never changed.
			string work = Path.Combine(Path.GetTempPath(), "uat-example-" + Guid.NewGuid().ToString("N"));
			Copy(Path.Combine(server, "server"), work);
			Directory.SetCurrentDirectory(work);

			// This connection string has no FailIfMissing, so it creates uat.db; CDatabase.Open
			// later requires the file to exist.
			using(SqliteConnection connection = new SqliteConnection("Data Source=uat.db"))
			{
				connection.Open();
				// The schema script runs first in the same batch, so the sample rows land in
				// freshly made tables.
				new SqliteCommand(File.ReadAllText("uat.sql")
					+ "INSERT INTO Printers VALUES ('00:11:22:33:44:01', 'Front Office', 'LaserA'), ('00:11:22:33:44:02', 'Design', 'ColorB');"
					+ "INSERT INTO Job_Acc_Table (MAC_ADDRESS, PRINTER_MODEL, USER_NAME, JAT_JOB_NAME, JAT_END_TIME, JAT_SHEETS_PRINTED, JAT_TOTAL_JOB_COST, JAT_MEDIA_COST) VALUES"
					+ " ('00:11:22:33:44:01', 'LaserA', 'ann', 'minutes.doc', '2026-03-02 10:15:00', 4, 0.40, 0.04),"
					+ " ('00:11:22:33:44:02', 'ColorB', 'bob', 'poster.pdf', '2026-03-02 11:30:00', 2, 1.80, 0.10),"
					+ " ('00:11:22:33:44:01', 'LaserA', 'bob', 'budget.xls', '2026-03-05 16:00:00', 12, 1.20, 0.12);", connection).ExecuteNonQuery();
			}

			IUATReportGenerator generator = new CReportGenerator();
			generator.SaveReport("<report name=\"March\"><template name=\"Trends\" type=\"0\" /><m_reportType>1</m_reportType><printers>"
				+ "<CReportPrinterData><m_macAddress>00:11:22:33:44:01</m_macAddress><m_printerName>Front Office</m_printerName></CReportPrinterData>"
				+ "<CReportPrinterData><m_macAddress>00:11:22:33:44:02</m_macAddress><m_printerName>Design</m_printerName></CReportPrinterData>"
				+ "</printers></report>");

			string report, xmlReportFileName, chartFileName, callContextName;
			int reportType;
			// A code of 0 means success, as ERROR_SUCCESS, ERRORCODE_SUCCESS and UAT_NONE all
			// share that value.
			int errorCode = generator.GetGeneratedReport("en", false, "March", "2026-03-01", "2026-03-31", out report, out reportType, out xmlReportFileName, out chartFileName, out callContextName);
			Console.WriteLine("GetGeneratedReport: " + errorCode);
			Console.WriteLine(report);

			errorCode = new CReportSchedule().SaveReport("March", "2026-03-01", "2026-03-31", "March.html");
			Console.WriteLine("SaveReport: " + errorCode + ", in " + Path.Combine(work, "Reports/schedule/savedfiles"));
			// The save result becomes the process exit code.
			return errorCode;
		}

		/// <summary>
		/// Copies recursively; the target is always a fresh folder, so File.Copy never meets an
		/// existing file.
		/// </summary>
		private static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach(string file in Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach(string dir in Directory.GetDirectories(from))
				Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
		}
	}
}
