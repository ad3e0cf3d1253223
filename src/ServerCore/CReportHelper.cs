using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Text;
using System.Net.Mail;
using System.Diagnostics;
using System.Collections.Generic;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.ServerCore
{
	/// <summary>
	/// Renders a generated XML report as HTML, XML, CSV, DOC, RTF or XLS, and mails it. The word
	/// processor and spreadsheet are LibreOffice's, run headless.
	/// </summary>
	public class CReportHelper
	{
		private const string OFFICE_PROGRAM = "soffice";

		/// <summary>
		/// Transforms the report with the XSL file from the working directory. The report names its
		/// chart in myImage, which the XSL shows.
		/// </summary>
		public static enErrorCodes SaveAsHtmlFile(string chartFileName, string xslFileName, string xmlReport, string htmlFileName)
		{
			try
			{
				XslCompiledTransform transform = new XslCompiledTransform();
				transform.Load(xslFileName);

				using(XmlReader reader = XmlReader.Create(new StringReader(xmlReport)))
				using(XmlWriter writer = XmlWriter.Create(htmlFileName, transform.OutputSettings))
				{
					transform.Transform(reader, writer);
				}
				return enErrorCodes.ERRORCODE_SUCCESS;
			}
			catch
			{
				return enErrorCodes.ERRORCODE_SAVE_FAILED;
			}
		}

		public static enErrorCodes SaveAsXmlFile(string fileName, string xmlReport)
		{
			try
			{
				File.WriteAllText(fileName, xmlReport);
				return enErrorCodes.ERRORCODE_SUCCESS;
			}
			catch
			{
				return enErrorCodes.ERRORCODE_SAVE_FAILED;
			}
		}

		/// <summary>
		/// A header line with the column names of reportFields, then one line for each data row.
		/// </summary>
		public static enErrorCodes SaveAsCSVReport(string fileName, string xmlReport)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xmlReport);

				XmlNodeList fields = doc.SelectNodes("/myFields/reportFields/*");
				StringBuilder csv = new StringBuilder();
				List<string> values = new List<string>();

				foreach(XmlNode field in fields)
					values.Add(CsvField(field.InnerText));
				csv.Append(string.Join(",", values.ToArray()) + "\r\n");

				foreach(XmlElement row in doc.SelectNodes("/myFields/dataFields/Job_Acc_Table"))
				{
					values.Clear();
					foreach(XmlNode field in fields)
						values.Add(CsvField(row.GetAttribute(field.Name)));
					csv.Append(string.Join(",", values.ToArray()) + "\r\n");
				}

				File.WriteAllText(fileName, csv.ToString());
				return enErrorCodes.ERRORCODE_SUCCESS;
			}
			catch
			{
				return enErrorCodes.ERRORCODE_SAVE_FAILED;
			}
		}

		public static enErrorCodes SaveAsDoc(string htmlFileName, string fileName, enWordSaveFormat saveFormat)
		{
			string format = saveFormat == enWordSaveFormat.SaveAsRTF ? "rtf" : "html:HTML (StarWriter)";
			return ConvertHtml(htmlFileName, fileName, "HTML (StarWriter)", format);
		}

		public static enErrorCodes SaveAsXls(string htmlFileName, string fileName)
		{
			return ConvertHtml(htmlFileName, fileName, "HTML (StarCalc)", "xls");
		}

		/// <summary>
		/// DOC, RTF and XLS when the office program is installed, none otherwise.
		/// </summary>
		public static void GetInstalledMsOfficeFileTypes(out int[] fileTypes, out int fileTypesCount)
		{
			fileTypes = new int[0];

			foreach(string dir in Environment.GetEnvironmentVariable("PATH").Split(Path.PathSeparator))
			{
				if(dir != "" && File.Exists(Path.Combine(dir, OFFICE_PROGRAM)))
				{
					fileTypes = new int[] { (int)enFileType.FILE_TYPE_DOC, (int)enFileType.FILE_TYPE_RTF, (int)enFileType.FILE_TYPE_XLS };
					break;
				}
			}
			fileTypesCount = fileTypes.Length;
		}

		/// <summary>
		/// Mails the HTML report as the body of a message to smtpServerName; the chart is attached
		/// for trend and custom reports.
		/// </summary>
		public static enErrorCodes MailReport(bool bIsBodyHtml, string reportName, enReportType reportType, string[] toList, string[] ccList, string chartFileName, string htmlFileName, string fromAddress, string smtpServerName)
		{
			try
			{
				using(MailMessage message = new MailMessage())
				using(SmtpClient client = new SmtpClient(smtpServerName))
				{
					message.From = new MailAddress(fromAddress);
					foreach(string to in toList)
						message.To.Add(to);
					if(ccList != null)
						foreach(string cc in ccList)
							message.CC.Add(cc);

					message.Subject		= reportName;
					message.Body		= File.ReadAllText(htmlFileName);
					message.IsBodyHtml	= bIsBodyHtml;

					if(reportType == enReportType.eUTM || reportType == enReportType.eCustom)
						message.Attachments.Add(new Attachment(chartFileName));

					client.Send(message);
				}
				return enErrorCodes.ERRORCODE_SUCCESS;
			}
			catch
			{
				return enErrorCodes.ERRORCODE_MAIL_FAILED;
			}
		}

		private static string CsvField(string value)
		{
			if(value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) == -1)
				return value;

			return "\"" + value.Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// Converts the HTML file with the office program, run headless, into a folder of its own,
		/// and copies the result to fileName.
		/// </summary>
		private static enErrorCodes ConvertHtml(string htmlFileName, string fileName, string inFilter, string format)
		{
			string outDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

			try
			{
				Directory.CreateDirectory(outDir);

				ProcessStartInfo startInfo = new ProcessStartInfo(OFFICE_PROGRAM,
					"--headless --infilter=\"" + inFilter + "\" --convert-to \"" + format + "\" --outdir \"" + outDir + "\" \"" + Path.GetFullPath(htmlFileName) + "\"");
				startInfo.UseShellExecute			= false;
				startInfo.RedirectStandardOutput	= true;

				using(Process process = Process.Start(startInfo))
				{
					process.StandardOutput.ReadToEnd();
					process.WaitForExit();
				}

				string[] converted = Directory.GetFiles(outDir);
				if(converted.Length != 1)
					return enErrorCodes.ERRORCODE_SAVE_FAILED;

				File.Copy(converted[0], fileName, true);
				return enErrorCodes.ERRORCODE_SUCCESS;
			}
			catch
			{
				return enErrorCodes.ERRORCODE_SAVE_FAILED;
			}
			finally
			{
				if(Directory.Exists(outDir))
					Directory.Delete(outDir, true);
			}
		}
	}
}
