using System;
using System.Data;
using DORLAFEN;

namespace DBMapper
{
	/// <summary>
	/// A record that reads its fields from a data reader row.
	/// </summary>
	public class DBRecord : Record
	{
		public uint getUInt(string name)
		{
			object value;
			if (!TryGetValue(name, out value) || value == null) return 0;
			return Convert.ToUInt32(value);
		}

		public void @set(string name, object value)
		{
			this[name] = value;
		}

		/// <summary>
		/// Reads every column of the current row by name, DBNull as null.
		/// </summary>
		public bool ReadFields(IDataReader reader)
		{
			for (int i = 0; i < reader.FieldCount; ++i)
				this[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
			return reader.FieldCount > 0;
		}
	}

	public interface IIdItem
	{
		UInt32 Id { get; }
	}

	public interface IHistoryObject
	{
		String GetHistoryValue();
		int GetHistoryRefValue();
		UInt32 GetHistoryId();
		uint GetHistoryType();
	}
}
