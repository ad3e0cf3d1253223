using System;
using System.Text;
using System.Reflection;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.Specialized;
using Mono.Data.Sqlite;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.ServerCore
{
	/// <summary>
	/// Reads the recorded print jobs from Job_Acc_Table.
	/// </summary>
	public class CUsageDataManager
	{
		private const string TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

		/// <summary>
		/// Jobs that ended on startDate to endDate ('yyyy-MM-dd', both days included), limited to
		/// the printers (MAC) and users given where a list is not null, and to the media, print type
		/// and protocol where they are not empty, ordered by sortColumns in order.
		/// </summary>
		public int GetReportUsageRecords(string media, string printType, string protocol, StringCollection printers, StringCollection users, StringCollection sortColumns, string startDate, string endDate, out CUsageRecordCollection usageRecordCollection)
		{
			usageRecordCollection = null;

			List<object> values = new List<object>();
			values.Add(startDate);
			values.Add(endDate);
			StringBuilder sql = new StringBuilder("SELECT * FROM Job_Acc_Table WHERE date(JAT_END_TIME) BETWEEN @p0 AND @p1");

			AddInFilter(sql, values, "MAC_ADDRESS", printers);
			AddInFilter(sql, values, "USER_NAME", users);
			AddFilter(sql, values, "JAT_MEDIA_TYPE", media);
			AddFilter(sql, values, "JAT_PRINT_TYPE", printType);
			AddFilter(sql, values, "JAT_PROTOCOL", protocol);

			if(sortColumns != null && sortColumns.Count > 0)
			{
				string[] quoted = new string[sortColumns.Count];
				for(int i = 0; i < sortColumns.Count; i++)
					quoted[i] = "\"" + sortColumns[i].Replace("\"", "\"\"") + "\"";
				sql.Append(" ORDER BY " + string.Join(", ", quoted));
			}

			try
			{
				using(SqliteConnection connection = CDatabase.Open())
				using(SqliteDataReader reader = CDatabase.Command(connection, sql.ToString(), values.ToArray()).ExecuteReader())
				{
					CUsageRecordCollection records = new CUsageRecordCollection();
					while(reader.Read())
						records.Add(ReadRecord(reader));

					usageRecordCollection = records;
				}
				return (int)enErrorCodes.ERROR_SUCCESS;
			}
			catch
			{
				return (int)enErrorCodes.ERROR_FAILURE;
			}
		}

		/// <summary>
		/// Whether the cost of a printer model includes media; an unknown model does not.
		/// </summary>
		public int GetIsMediaCostIncluded(string printerModel, out bool bIsMediaCostIncluded)
		{
			bIsMediaCostIncluded = false;

			try
			{
				using(SqliteConnection connection = CDatabase.Open())
				{
					object included = CDatabase.Command(connection, "SELECT MEDIA_COST_INCLUDED FROM Printer_Models WHERE PRINTER_MODEL = @p0", printerModel).ExecuteScalar();
					bIsMediaCostIncluded = included != null && included != DBNull.Value && Convert.ToInt32(included) != 0;
				}
				return (int)enErrorCodes.ERROR_SUCCESS;
			}
			catch
			{
				return (int)enErrorCodes.ERROR_FAILURE;
			}
		}

		private static void AddInFilter(StringBuilder sql, List<object> values, string column, StringCollection list)
		{
			if(list == null)
				return;

			string[] names = new string[list.Count];
			for(int i = 0; i < list.Count; i++)
			{
				names[i] = "@p" + values.Count;
				values.Add(list[i]);
			}
			sql.Append(" AND " + column + " IN (" + string.Join(", ", names) + ")");
		}

		private static void AddFilter(StringBuilder sql, List<object> values, string column, string value)
		{
			if(value == null || value == "")
				return;

			sql.Append(" AND " + column + " = @p" + values.Count);
			values.Add(value);
		}

		/// <summary>
		/// Fills each field of the record from the column of the same name.
		/// </summary>
		private static CUsageRecord ReadRecord(SqliteDataReader reader)
		{
			CUsageRecord record = new CUsageRecord();

			foreach(FieldInfo field in typeof(CUsageRecord).GetFields())
			{
				object value = reader[field.Name];
				if(value == DBNull.Value)
					continue;

				if(field.FieldType == typeof(DateTime))
					field.SetValue(record, DateTime.ParseExact(value.ToString(), TIME_FORMAT, CultureInfo.InvariantCulture));
				else
					field.SetValue(record, Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
			}
			return record;
		}
	}
}
