using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace Obrefen.UAT.ServerCore
{
	/// <summary>
	/// The report schedules, kept in one XML file under the working directory. A schedule is an
	/// element &lt;schedule name="..." report="..."&gt; whose content belongs to the caller. No file
	/// means no schedules.
	/// </summary>
	public class CSchedulerConfig
	{
		private const string SCHEDULES_PATH		= @"Reports/schedule/schedules.xml";

		private const string SAVED_FILES_PATH	= @"Reports/schedule/savedfiles";

		/// <summary>
		/// Stores a schedule; one with the same name is replaced.
		/// </summary>
		public void SaveReportSchedule(string reportSchedule)
		{
			XmlDocument doc = Load();

			XmlDocument scheduleDoc = new XmlDocument();
			scheduleDoc.LoadXml(reportSchedule);
			XmlElement schedule = scheduleDoc.DocumentElement;
			string name = schedule.GetAttribute("name");
			if(schedule.Name != "schedule" || name == "")
				throw new ArgumentException("A schedule must be a schedule element with a name.");

			XmlElement old = Find(doc, name);
			if(old != null)
				doc.DocumentElement.RemoveChild(old);

			doc.DocumentElement.AppendChild(doc.ImportNode(schedule, true));
			Save(doc);
		}

		/// <summary>
		/// The schedule's XML; null when no schedule has that name.
		/// </summary>
		public string GetReportSchedule(string reportScheduleName)
		{
			XmlElement schedule = Find(Load(), reportScheduleName);
			return schedule == null ? null : schedule.OuterXml;
		}

		public void DeleteReportSchedule(string reportScheduleName)
		{
			XmlDocument doc = Load();
			XmlElement schedule = Find(doc, reportScheduleName);
			if(schedule == null)
				return;

			doc.DocumentElement.RemoveChild(schedule);
			Save(doc);
		}

		public string[] GetAllScheduledReportNames()
		{
			return GetAttributes("name");
		}

		/// <summary>
		/// The names of the reports that schedules use.
		/// </summary>
		public string[] GetAllReportNames()
		{
			return GetAttributes("report");
		}

		/// <summary>
		/// The files that saved reports produced, relative to the saved files folder.
		/// </summary>
		public string[] GetAllScheduledReportFileNames()
		{
			if(!Directory.Exists(SAVED_FILES_PATH))
				return new string[0];

			string baseDir = Path.GetFullPath(SAVED_FILES_PATH) + Path.DirectorySeparatorChar;
			string[] files = Directory.GetFiles(baseDir, "*", SearchOption.AllDirectories);
			for(int i = 0; i < files.Length; i++)
				files[i] = files[i].Substring(baseDir.Length);

			Array.Sort(files);
			return files;
		}

		private string[] GetAttributes(string attribute)
		{
			List<string> values = new List<string>();
			foreach(XmlElement schedule in Load().DocumentElement.GetElementsByTagName("schedule"))
				values.Add(schedule.GetAttribute(attribute));

			return values.ToArray();
		}

		private static XmlElement Find(XmlDocument doc, string name)
		{
			foreach(XmlElement schedule in doc.DocumentElement.GetElementsByTagName("schedule"))
			{
				if(schedule.GetAttribute("name") == name)
					return schedule;
			}
			return null;
		}

		private static XmlDocument Load()
		{
			XmlDocument doc = new XmlDocument();
			if(File.Exists(SCHEDULES_PATH))
				doc.Load(SCHEDULES_PATH);
			else
				doc.LoadXml("<schedules/>");

			return doc;
		}

		private static void Save(XmlDocument doc)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(SCHEDULES_PATH));
			doc.Save(SCHEDULES_PATH);
		}
	}
}
