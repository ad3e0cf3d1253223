/*
 * Gives each test its own server. The constructor finds the nearest server folder above the test
 * binaries, copies it into a new temporary folder and makes that the working directory; Dispose
 * switches back and deletes the copy. The working directory is shared by the whole process, so the
 * assembly attribute below turns off parallel test runs. The helpers create uat.db from uat.sql,
 * load the sample printers and jobs, build report definition XML and collect node texts by XPath.
 */
using System;
using System.IO;
using System.Xml;
using Mono.Data.Sqlite;
using Xunit;
using Obrefen.UAT.BusinessObjects;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obrefen.UAT.Reports.Tests
{
	/// <summary>
	/// Each test runs in a fresh copy of server/ as the working directory.
	/// </summary>
	public abstract class ServerTest : IDisposable
	{
		private readonly string m_oldDirectory = Directory.GetCurrentDirectory();

		/// <summary>
		/// A GUID in N format gives a name of 32 hex digits, so separate runs get separate folders.
		/// </summary>
		protected readonly string m_directory = Path.Combine(Path.GetTempPath(), "uat-test-" + Guid.NewGuid().ToString("N"));

		protected ServerTest()
		{
			string source = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the binaries until a folder holds server. Trimming the slash first
			// makes GetDirectoryName go up one level instead of only dropping the trailing
			// separator.
			while(!Directory.Exists(Path.Combine(source, "server")))
				source = Path.GetDirectoryName(source.TrimEnd('/'));

			Copy(Path.Combine(source, "server"), m_directory);
			Directory.SetCurrentDirectory(m_directory);
		}

		public void Dispose()
		{
			// Switches back before deleting, so later code never runs in a directory that no
			// longer exists.
			Directory.SetCurrentDirectory(m_oldDirectory);
			Directory.Delete(m_directory, true);
		}

		/// <summary>
		/// Copies recursively: the files first, then each subfolder into a folder of the same name.
		/// </summary>
		private static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach(string file in Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach(string dir in Directory.GetDirectories(from))
				Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
		}

		/// <summary>
		/// Creates uat.db from the shipped schema.
		/// </summary>
		protected void CreateDatabase()
		{
			// The path is relative to the working directory, so this reads the copy's uat.sql and
			// builds uat.db inside the copy.
			Execute(File.ReadAllText("uat.sql"));
		}

		/// <summary>
		/// Printers m1 (P1, LaserA) and m2 (P2, LaserB), three jobs in March 2026 and one in April.
		/// </summary>
		protected void CreateSampleData()
		{
			// Only the first three jobs fall in the range the tests report on. The fourth lets
			// tests check that rows outside the range are dropped.
			CreateDatabase();
			AddPrinter("m1", "P1", "LaserA");
			AddPrinter("m2", "P2", "LaserB");
			AddJob("m1", "LaserA", "ann", "2026-03-02 10:00:00", 3, 10, 2);
			AddJob("m2", "LaserB", "bob", "2026-03-01 09:00:00", 5, 20, 4);
			AddJob("m1", "LaserA", "bob", "2026-03-01 11:00:00", 7, 30, 6);
			AddJob("m2", "LaserB", "carl", "2026-04-01 11:00:00", 1, 1, 0);
		}

		protected void Execute(string sql, params object[] values)
		{
			// Each call opens and closes its own connection to uat.db in the working directory, so
			// no connection stays open past the statement.
			using(SqliteConnection connection = new SqliteConnection("Data Source=uat.db"))
			{
				connection.Open();
				SqliteCommand command = new SqliteCommand(sql, connection);
				// Values bind by position as @p0, @p1 and so on.
				for(int i = 0; i < values.Length; i++)
					command.Parameters.AddWithValue("@p" + i, values[i]);
				command.ExecuteNonQuery();
			}
		}

		private void AddPrinter(string mac, string name, string model)
		{
			Execute("INSERT INTO Printers VALUES (@p0, @p1, @p2)", mac, name, model);
		}

		private void AddJob(string mac, string model, string user, string endTime, int sheets, double cost, double mediaCost)
		{
			// The end time is used for both the start and the end, and the job name comes from the
			// sheet count, so three sheets give job3.
			Execute("INSERT INTO Job_Acc_Table (MAC_ADDRESS, PRINTER_MODEL, USER_NAME, JAT_JOB_NAME, JAT_START_TIME, JAT_END_TIME, JAT_SHEETS_PRINTED, JAT_TOTAL_JOB_COST, JAT_MEDIA_COST) VALUES (@p0, @p1, @p2, @p3, @p4, @p4, @p5, @p6, @p7)",
				mac, model, user, "job" + sheets, endTime, sheets, cost, mediaCost);
		}

		/// <summary>
		/// A report definition on a default template, for the given printers (mac=name) and users.
		/// </summary>
		protected static string Report(string name, string template, enReportType reportType, string printers, string users)
		{
			// Values go into the XML as given, so they must not contain markup characters.
			string xml = "<report name=\"" + name + "\"><template name=\"" + template + "\" type=\"0\" /><m_reportType>" + (int)reportType + "</m_reportType><printers>";
			// printers is a comma list of mac=name pairs. "m1=P1,m2=P2" gives two
			// CReportPrinterData elements, and an empty string gives an empty printers element. A
			// pair without '=' throws when index 1 is read.
			foreach(string printer in printers.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				xml += "<CReportPrinterData><m_macAddress>" + printer.Split('=')[0] + "</m_macAddress><m_printerName>" + printer.Split('=')[1] + "</m_printerName></CReportPrinterData>";
			xml += "</printers><m_users>";
			foreach(string user in users.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				xml += "<string>" + user + "</string>";
			return xml + "</m_users></report>";
		}

		protected static XmlDocument Xml(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc;
		}

		/// <summary>
		/// The texts of the nodes that xpath selects in xml.
		/// </summary>
		protected static string[] Texts(string xml, string xpath)
		{
			// Returns an empty array when nothing matches, and parses the XML again on every call.
			XmlNodeList nodes = Xml(xml).SelectNodes(xpath);
			string[] texts = new string[nodes.Count];
			for(int i = 0; i < nodes.Count; i++)
				texts[i] = nodes[i].InnerText;
			return texts;
		}
	}
}
