namespace Obrefen.UAT.Reports
{
	/// <summary>
	/// Interface to provide methods for default and custom report templates.
	/// </summary>
	public interface IUATReportTemplate
	{
		/// <summary>
		/// All of these methods return an int error code. Template and name data are passed as
		/// strings.
		/// </summary>
		int GetAllTemplateNames(bool bIsDefaultTemplate, out string templateNames);
		int GetAxisData(out string axisData);
		int SaveCustomTemplate(string templateName, string template);
		int GetTemplate(string templateName, bool IsdefaultTemplate, out string template);
		int DeleteCustomTemplate(string templateName);
	}
}
