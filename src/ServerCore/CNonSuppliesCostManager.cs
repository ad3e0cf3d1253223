using System.Collections.Specialized;
using Mono.Data.Sqlite;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.ServerCore
{
	/// <summary>
	/// Reads the non-supplies costs of printers.
	/// </summary>
	public class CNonSuppliesCostManager
	{
		/// <summary>
		/// The costs of the given printers dated startDate to endDate ('yyyy-MM-dd', both days
		/// included), one entry a cost.
		/// </summary>
		public int GetNonSuppliesCost(StringCollection printers, string startDate, string endDate, out CNonSuppliesCostCollection nonSuppliesCostCollection)
		{
			nonSuppliesCostCollection = null;

			try
			{
				CNonSuppliesCostCollection costs = new CNonSuppliesCostCollection();

				using(SqliteConnection connection = CDatabase.Open())
				{
					foreach(string printer in printers)
					{
						using(SqliteDataReader reader = CDatabase.Command(connection, "SELECT COST FROM Non_Supplies_Cost WHERE MAC_ADDRESS = @p0 AND date(COST_DATE) BETWEEN @p1 AND @p2", printer, startDate, endDate).ExecuteReader())
						{
							while(reader.Read())
							{
								CNonSuppliesCost cost = new CNonSuppliesCost();
								cost.MacAddress = printer;
								cost.Cost = reader.GetDouble(0);
								costs.Add(cost);
							}
						}
					}
				}

				nonSuppliesCostCollection = costs;
				return (int)enErrorCodes.ERROR_SUCCESS;
			}
			catch
			{
				return (int)enErrorCodes.ERROR_FAILURE;
			}
		}
	}
}
