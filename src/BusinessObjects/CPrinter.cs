using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace Obrefen.UAT.BusinessObjects
{
	public class CPrinter
	{
		public string	MacAddress;
		public string	PrinterName;
	}

	public class CPrinterGroup
	{
		public List<CPrinter>	printerCollection = new List<CPrinter>();
	}

	public class CUser
	{
		public string	UserName;
	}

	public class CUserGroup
	{
		public string			GroupName;
		public List<CUser>		userCollection = new List<CUser>();
	}

	public class CUserGroupCollection : List<CUserGroup>
	{
	}

	/// <summary>
	/// A string kept in the CallContext, such as the base64 chart of a report. It is serializable
	/// and logical-thread affine, so it flows back to a remote caller.
	/// </summary>
	[Serializable]
	public class CallContextString : ILogicalThreadAffinative
	{
		private string	m_value;

		public CallContextString(string value)
		{
			m_value = value;
		}

		public override string ToString()
		{
			return m_value;
		}
	}
}
