using System;
using System.Collections.Generic;

namespace Obrefen.UAT.BusinessObjects
{
	/// <summary>
	/// One recorded print job, a row of Job_Acc_Table.
	/// </summary>
	public class CUsageRecord
	{
		public string	MAC_ADDRESS;
		public string	PRINTER_MODEL;
		public string	USER_NAME;
		public string	CT_CONSU_NAME;
		public string	JAT_PROTOCOL;
		public string	JAT_FILE_NAME;
		public string	JAT_JOB_NAME;
		public string	JAT_HOST_NAME;
		public string	JAT_MEDIA_TYPE;
		public string	JAT_MEDIA_SIZE;
		public int		JAT_SHEETS_PRINTED;
		public int		JAT_SIDES_PRINTED;
		public int		JAT_STAPLES_USED;
		public DateTime	JAT_START_TIME;
		public DateTime	JAT_END_TIME;
		public double	JAT_STD_CYAN_USED;
		public double	JAT_HI_CAP_CYAN_USED;
		public double	JAT_STD_MAGENTA_USED;
		public double	JAT_HI_CAP_MAGENTA_USED;
		public double	JAT_STD_YELLOW_USED;
		public double	JAT_HI_CAP_YELLOW_USED;
		public double	JAT_STD_BLACK_USED;
		public double	JAT_HI_CAP_BLACK_USED;
		public double	JAT_STD_MAINT_KIT_USED;
		public double	JAT_HI_CAP_MAINT_KIT_USED;
		public double	JAT_TOTAL_JOB_COST;
		public double	JAT_MEDIA_COST;
	}

	public class CUsageRecordCollection : List<CUsageRecord>
	{
	}

	/// <summary>
	/// A cost of a printer that is not a supply, such as a service fee.
	/// </summary>
	public class CNonSuppliesCost
	{
		public string	MacAddress;
		public double	Cost;
	}

	public class CNonSuppliesCostCollection : List<CNonSuppliesCost>
	{
	}
}
