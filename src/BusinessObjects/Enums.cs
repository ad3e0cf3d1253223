namespace Obrefen.UAT.BusinessObjects
{
	/// <summary>
	/// Result codes of the server. ERROR_SUCCESS, ERRORCODE_SUCCESS and UAT_NONE all mean success
	/// and share the value 0, so they compare equal with one another and with 0.
	/// </summary>
	public enum enErrorCodes
	{
		ERROR_SUCCESS							= 0,
		ERRORCODE_SUCCESS						= 0,
		UAT_NONE								= 0,
		ERROR_FAILURE							= 1,
		ERROR_INVALID_PARAMETERS,
		ERROR_SERIALIZATION,
		ERROR_DBNODATAFOUND,
		FILE_READ_ERROR,
		NO_RECORDS_FOUND,
		REPORTS_SCHEDULED,
		REPORT_GENERATION_FAILED,
		REPORT_GENERATORGENERATE_ERROR,
		REPORT_NOT_FOUND,
		REPORT_TEMPLATEDELETECUSTOM_ERROR,
		REPORT_TEMPLATEGETALLTEMPLATE_ERROR,
		REPORT_TEMPLATE_FILEOPEN_ERROR,
		REPORT_TEMPLATE_FILE_FORMAT_ERROR,
		REPORT_TEMPLATE_IN_USE,
		REPORT_TEMPLATE_NOT_FOUND,
		UAT_INTERNAL_ERROR,
		ERRORCODE_FILE_WRITE_FAILED,
		ERRORCODE_INTERNAL_SERVER_ERROR,
		ERRORCODE_MAIL_FAILED,
		ERRORCODE_PARAMETER_NULL,
		ERRORCODE_PRINTER_UNAVAILABLE,
		ERRORCODE_PRINT_FAILED,
		ERRORCODE_REPORT_DOESNT_EXIST,
		ERRORCODE_RETRIEVE_REPORT_FAILED,
		ERRORCODE_SAVE_FAILED
	}

	/// <summary>
	/// Report types. REPORT_TYPE_TABULAR is the tabular usage report, the same value as eUsage.
	/// </summary>
	public enum enReportType
	{
		eUsage					= 0,
		REPORT_TYPE_TABULAR		= 0,
		eUTM					= 1,
		eCustom					= 2
	}

	public enum enChartType
	{
		None,
		Bar,
		Area,
		Step,
		Pie,
		Stacked_Bar,
		Stacked_Area,
		Stacked_Step
	}

	/// <summary>
	/// File types a report can be saved as.
	/// </summary>
	public enum enFileType
	{
		FILE_TYPE_HTML,
		FILE_TYPE_XML,
		FILE_TYPE_CSV,
		FILE_TYPE_DOC,
		FILE_TYPE_RTF,
		FILE_TYPE_XLS
	}

	/// <summary>
	/// Formats the word processor saves an HTML report in.
	/// </summary>
	public enum enWordSaveFormat
	{
		SaveAsHTML,
		SaveAsRTF
	}
}
