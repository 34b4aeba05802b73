using System;
using System.Collections.Generic;
using System.Data;
using DBMapper;

namespace DORLAFEN
{
	/// <summary>
	/// History log of tracked record types: one row of the history table (history.sql) per change.
	/// Items whose history type is 0 are not tracked, and nothing is written for them.
	/// </summary>
	public static class HistoryRecord
	{
		public static bool UpdateItem(IHistoryObject item, IDbConnection conn, IDbTransaction tran, ref string err)
		{
			return UpdateItem(conn, tran, ref err, item.GetHistoryId(), item.GetHistoryType(), item.GetHistoryValue(), item.GetHistoryRefValue());
		}

		/// <summary>
		/// A removal is recorded as a row with an empty value.
		/// </summary>
		public static bool RemoveItem(IHistoryObject item, IDbConnection conn, IDbTransaction tran, ref string err)
		{
			return UpdateItem(conn, tran, ref err, item.GetHistoryId(), item.GetHistoryType(), "", item.GetHistoryRefValue());
		}

		public static bool UpdateItem(IDbConnection conn, IDbTransaction tran, ref string err, UInt32 id, uint type, string value, int refValue)
		{
			if (type == 0) return true;

			Dictionary<string, object> values = new Dictionary<string, object>();
			values["item_id"] = id;
			values["type"] = type;
			values["value"] = value;
			values["ref_value"] = refValue;
			values["changed"] = DateTime.Now;
			return DB.ExecuteOnRow(DB.InsertCommand(conn, tran, "history", values, null), ref err);
		}
	}
}
