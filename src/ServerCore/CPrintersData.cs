/*
 * Reads printers and user groups from the SQLite store. Each method opens its own connection
 * through CDatabase and disposes it before returning. ReadPrinter maps the first two columns, so
 * both printer queries select the MAC address before the name.
 */
using Mono.Data.Sqlite;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.ServerCore
{
	/// <summary>
	/// Reads printers and printer groups.
	/// </summary>
	public class CPrintersData
	{
		/// <summary>
		/// The printers of a group; null when no group has that name.
		/// </summary>
		public CPrinterGroup GetPrinterGroup(string groupName)
		{
			CPrinterGroup group = new CPrinterGroup();

			using(SqliteConnection connection = CDatabase.Open())
			using(SqliteDataReader reader = CDatabase.Command(connection, "SELECT p.MAC_ADDRESS, p.PRINTER_NAME FROM Printer_Group_Members g JOIN Printers p ON p.MAC_ADDRESS = g.MAC_ADDRESS WHERE g.GROUP_NAME = @p0", groupName).ExecuteReader())
			{
				while(reader.Read())
					group.printerCollection.Add(ReadPrinter(reader));
			}

			// An empty result gives null, so a group with no members is indistinguishable from an
			// unknown one, as is a group whose members are missing from Printers because of the
			// join.
			return group.printerCollection.Count == 0 ? null : group;
		}

		/// <summary>
		/// The printer with that MAC address; null when unknown.
		/// </summary>
		public CPrinter GetPrinter(string macAddress)
		{
			using(SqliteConnection connection = CDatabase.Open())
			using(SqliteDataReader reader = CDatabase.Command(connection, "SELECT MAC_ADDRESS, PRINTER_NAME FROM Printers WHERE MAC_ADDRESS = @p0", macAddress).ExecuteReader())
			{
				// Only the first matching row is read.
				return reader.Read() ? ReadPrinter(reader) : null;
			}
		}

		private static CPrinter ReadPrinter(SqliteDataReader reader)
		{
			CPrinter printer = new CPrinter();
			printer.MacAddress = reader.GetString(0);
			printer.PrinterName = reader.GetString(1);
			return printer;
		}
	}

	/// <summary>
	/// Reads user groups.
	/// </summary>
	public class CUsersData
	{
		public CUserGroupCollection GetUserGroups()
		{
			CUserGroupCollection groups = new CUserGroupCollection();
			CUserGroup group = null;

			using(SqliteConnection connection = CDatabase.Open())
			using(SqliteDataReader reader = CDatabase.Command(connection, "SELECT GROUP_NAME, USER_NAME FROM User_Group_Members ORDER BY GROUP_NAME").ExecuteReader())
			{
				while(reader.Read())
				{
					// Relies on ORDER BY GROUP_NAME keeping a group's rows adjacent: rows (A,
					// ann), (A, bob), (B, cy) give groups A with two users and B with one.
					if(group == null || group.GroupName != reader.GetString(0))
					{
						group = new CUserGroup();
						group.GroupName = reader.GetString(0);
						groups.Add(group);
					}

					CUser user = new CUser();
					user.UserName = reader.GetString(1);
					group.userCollection.Add(user);
				}
			}
			// With no member rows, the list is empty rather than null.
			return groups;
		}
	}
}
