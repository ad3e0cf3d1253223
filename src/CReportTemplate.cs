/*
 * Manages report template XML files in relative default and custom folders: it lists template
 * names, reads a template or the axis file, and saves or deletes custom templates.
 * GetTemplateFileName turns a name into a path and rejects any name whose file would land outside
 * the chosen folder. Every read goes through ReadXmlConfigFile, which validates the file against
 * any inline schema and only then returns the raw text. The instance methods report their results
 * as enErrorCodes integers instead of throwing. The name list is passed around as an XmlSerializer
 * string array that DeSerialize turns back into an array.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Forms;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.Reports
{
	public class CReportTemplate : IUATReportTemplate
	{
		/// <summary>
		/// Shared by ReadXmlConfigFile and ValidationCallBack. ReadXmlConfigFile resets it to true,
		/// and the callback clears it while the reader is being drained.
		/// </summary>
		bool							m_bIsValidXmlSchema = true;


		private const string			REPORT_TEMPLATE_PATH			= @"reports/templates";

		/// <summary>
		/// The trailing separator matters because file paths are built by plain concatenation of
		/// folder, name and ".xml".
		/// </summary>
		private const string			DEFAULT_REPORT_TEMPLATE_PATH	= @"reports/templates/default/";

		private const string			CUSTOM_REPORT_TEMPLATE_PATH		= @"reports/templates/custom/";

		private const string			AXIS_DATA_FILENAME				= @"reports/templates/axis.xml";


		public int GetAllTemplateNames(bool bIsDefaultTemplate, out string templateNames)
		{
			templateNames				= null;
			int errValue				= (int) enErrorCodes.ERROR_SUCCESS;

			try
			{
				string[] templateName	= null;
				string templatePath		= null;

				if(bIsDefaultTemplate)
					templatePath		= DEFAULT_REPORT_TEMPLATE_PATH;
				else
					templatePath		= CUSTOM_REPORT_TEMPLATE_PATH;

				// A null result means the folder does not exist. An existing folder with no
				// templates yields an empty array, which still serializes and returns success.
				templateName			= GetAllXmlFileNames(templatePath);
				if(templateName == null)
				{
					errValue			= (int) enErrorCodes.REPORT_TEMPLATE_NOT_FOUND;	
				}
				else
				{
					// Serialize template name array into xml
					templateNames		= this.Serialize(templateName);
					if(templateNames == null)
						errValue		= (int) enErrorCodes.REPORT_TEMPLATEGETALLTEMPLATE_ERROR;	
				}
			}
			catch
			{
				errValue				= (int) enErrorCodes.REPORT_TEMPLATEGETALLTEMPLATE_ERROR;
			}
			return errValue;
		}

		public int GetAxisData(out string axisData)
		{
			axisData		= null;
			int errValue	= (int) enErrorCodes.ERROR_SUCCESS;
			string axisDataStr = null;

			errValue = ReadXmlConfigFile(AXIS_DATA_FILENAME, out axisDataStr);
			if(errValue == (int) enErrorCodes.ERROR_SUCCESS)
			{
				axisData = axisDataStr;
			}
			return errValue;
		}

		public int SaveCustomTemplate(string templateName, string template)
		{
			if(templateName == null || templateName == "")
				return (int) enErrorCodes.REPORT_TEMPLATE_NOT_FOUND;

			// A name such as "../x" resolves outside the custom folder, so the path comes back
			// null and the save is refused.
			string fileName			= GetTemplateFileName(CUSTOM_REPORT_TEMPLATE_PATH, templateName);
			if(fileName == null)
				return (int) enErrorCodes.REPORT_TEMPLATE_NOT_FOUND;

			TextWriter textWriter	= null;
	
			try
			{
				// Passing false overwrites any existing file with the same name. The text is
				// written as UTF-16.
				textWriter			= new StreamWriter(fileName, false, Encoding.Unicode);			
				textWriter.Write(template);
				textWriter.Close();
				textWriter			= null;

				return (int) enErrorCodes.ERROR_SUCCESS;
			}
			catch
			{
				if(textWriter != null)
					textWriter.Close();

				return (int) enErrorCodes.REPORT_TEMPLATEGETALLTEMPLATE_ERROR;
			}
		}


		public int GetTemplate(string templateName, bool IsdefaultTemplate, out string template)
		{
			template				= null;
			if(templateName == null || templateName == "")
				return (int) enErrorCodes.REPORT_TEMPLATE_NOT_FOUND;

			int returnValue			= (int) enErrorCodes.ERROR_SUCCESS;
			string templateStr		= null;
			string filename			= null;

			if(IsdefaultTemplate)
				filename			= GetTemplateFileName(DEFAULT_REPORT_TEMPLATE_PATH, templateName);
			else
				filename			= GetTemplateFileName(CUSTOM_REPORT_TEMPLATE_PATH, templateName);

			if(filename == null)
				return (int) enErrorCodes.REPORT_TEMPLATE_NOT_FOUND;


			returnValue = ReadXmlConfigFile(filename, out templateStr);
			// A missing file is reported with the same code as a rejected name, so callers see one
			// "not found" result for both.
			if(returnValue == (int) enErrorCodes.REPORT_TEMPLATE_FILEOPEN_ERROR)
				return (int) enErrorCodes.REPORT_TEMPLATE_NOT_FOUND;

			if(returnValue == (int) enErrorCodes.ERROR_SUCCESS)
			{
				template			= templateStr;
			}
			return returnValue;
		}

		public int DeleteCustomTemplate(string templateName)
		{
			string fileName			= GetTemplateFileName(CUSTOM_REPORT_TEMPLATE_PATH, templateName);

			if(fileName == null || !File.Exists(fileName))
				return (int) enErrorCodes.REPORT_TEMPLATE_NOT_FOUND;

			try
			{
				CReportGenerator reportGenerator	= new CReportGenerator();

				string[] templates					= null;
				// ERROR_DBNODATAFOUND means no saved reports exist, so no template can be in use.
				// Any other failure aborts before the file is touched.
				enErrorCodes errorCode				= reportGenerator.GetAllTemplatesUsedInReport(out templates);

				if(errorCode != enErrorCodes.ERROR_DBNODATAFOUND)
				{
					if(errorCode != enErrorCodes.ERROR_SUCCESS)
						return (int) errorCode;

					if(templates != null && templates.Length > 0)
					{
						// Check if the tempate is being used in any of the saved reports
						// If it is, donot permit the user to delete this template
						foreach(string template in templates)
						{
							// The match is exact and case-sensitive against the name as passed in.
							if(template == templateName)
								return (int) enErrorCodes.REPORT_TEMPLATE_IN_USE;
						}
					}
				}

				// Delete the template file
				File.Delete(fileName);
				return (int) enErrorCodes.ERROR_SUCCESS;
			}
			catch
			{
				return (int) enErrorCodes.REPORT_TEMPLATEDELETECUSTOM_ERROR;
			}
		}

		private static string GetTemplateFileName(string basePath, string templateName)
		{
			string fileName			= basePath + templateName + ".xml";
			try
			{
				// TrimEnd is needed because GetFullPath keeps the folder's trailing separator
				// while GetDirectoryName drops it. Example: name "a" gives a directory equal to
				// the custom folder, while "sub/a" gives ".../custom/sub", which does not match
				// and returns null.
				string baseDir		= Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				string fileDir		= Path.GetDirectoryName(Path.GetFullPath(fileName));
				if(!string.Equals(fileDir, baseDir, StringComparison.OrdinalIgnoreCase))
					return null;
			}
			catch
			{
				return null;
			}
			return fileName;
		}

		private string[] GetAllXmlFileNames(string path)
		{

			if(Directory.Exists(path))
			{
				try
				{
					// Get file names from the supplied directory
					string [] fileNames = Directory.GetFiles(path, "*.xml");

					string [] fileName	= new string[fileNames.Length];

					int i				= 0;
					foreach(string f in fileNames)
					{
						// Directory.GetFiles returns the folder prefix as given, which ends in
						// "/". Example: "reports/templates/default/Summary.xml" becomes
						// "Summary.xml", and the next line removes the four characters of ".xml"
						// to leave "Summary".
						string name			= f.Remove(0, f.LastIndexOf("/")+1);
						fileName[i++]		= name.Remove(name.LastIndexOf("."), 4);
					}
					return fileName;
				}
				catch(Exception e)
				{
					throw e;
				}
			}
			else
			{
				return null;
			}
		}

		private string Serialize(string[] str)
		{
			if(str == null)
				return null;
	
			// Create an XML serializer
			XmlSerializer ser			= null;
			StringBuilder sb			= null;
			StringWriter sw				= null;

			try
			{
				// Create an new instance
				ser						= new XmlSerializer(typeof(string[]));
				sb						= new StringBuilder();
				
				// Create a StringWriter that will accept the output
				sw						= new StringWriter(sb);
				
				// Do the serialization
				ser.Serialize(sw, str);
			
				// StringWriter reports UTF-16, so the XML declaration says utf-16, and the root
				// element is ArrayOfString.
				string serString		= sw.ToString();
				sw.Close();
				sw						= null;
				
				return serString;
			}
			catch (Exception e)
			{
				if(sw != null)
				{
					sw.Close();
				}
				throw e;
			}
		}

		/// <summary>
		/// Reverses Serialize. Null or empty input returns null, while malformed XML rethrows the
		/// serializer's exception.
		/// </summary>
		public static string[] DeSerialize(string str)
		{
			if(str == null || str == "")
				return null;

			XmlSerializer ser		= new XmlSerializer(typeof(string[]));

			StringReader sr			= new StringReader(str);

			try
			{
				string[] strArr		= (string[]) ser.Deserialize(sr);
				sr.Close();
				return strArr;
			}
			catch (Exception e)
			{
				sr.Close();
				throw e;
			}
		}

		/// <summary>
		/// This method is used to process a generic xml file
		/// </summary>
		public int ReadXmlConfigFile(string fileName, out string xmlData)
		{
			xmlData				= null;

			if(!File.Exists(fileName))
			{
				return (int) enErrorCodes.REPORT_TEMPLATE_FILEOPEN_ERROR;
			}

			// Reset on each call so a failure from an earlier file does not carry over.
			m_bIsValidXmlSchema			= true;

			TextReader textReader		= null;
			XmlReader myXmlReader		= null;

			XmlReaderSettings settings	= new XmlReaderSettings();
			settings.ValidationType		= ValidationType.Schema;
			// Only a schema embedded in the file is used. A file without one produces only
			// warnings, so a well-formed file still passes.
			settings.ValidationFlags	|= System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema;
			settings.ValidationFlags	|= System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings;
			settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler (ValidationCallBack);

			try
			{
				// Open the xml file
				myXmlReader				= XmlReader.Create(fileName, settings);

				// Read the xml file
				while (myXmlReader.Read())
				{
				}

				// Validation events fire only while Read advances, so the loop above must drain
				// the whole file before this flag can be trusted.
				if(!m_bIsValidXmlSchema)
					return (int) enErrorCodes.REPORT_TEMPLATE_FILE_FORMAT_ERROR;

				// Now read the contents of the file as is
				textReader				= new StreamReader(fileName);

				// The file is opened a second time so that the exact original text is returned
				// rather than a reformatted copy.
				xmlData					= textReader.ReadToEnd();

				return (int) enErrorCodes.ERROR_SUCCESS;
			}
			catch
			{
				// Parse errors such as an XmlException, and IO failures, both end up here as a
				// format error.
				return (int) enErrorCodes.REPORT_TEMPLATE_FILE_FORMAT_ERROR;
			}
			finally
			{
				if(myXmlReader != null)
					myXmlReader.Close();

				if(textReader != null)
					textReader.Close();
			}
		}



		private void ValidationCallBack(object sender, System.Xml.Schema.ValidationEventArgs args) 
		{
			// Warnings are ignored, so only schema errors mark the file as invalid.
			if (args.Severity != System.Xml.Schema.XmlSeverityType.Warning)
				m_bIsValidXmlSchema = false;
		}

	}

}
