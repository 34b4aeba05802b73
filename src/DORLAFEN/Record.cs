using System.Collections.Generic;

namespace DORLAFEN
{
	/// <summary>
	/// Field values of one record by field name.
	/// </summary>
	public class Record : Dictionary<string, object>
	{
		public static void copy(Record from, Record to)
		{
			foreach (string key in from.Keys)
				to[key] = from[key];
		}
	}
}
