using System;
using System.Collections.Generic;
using System.Data;
using Common;

namespace sql
{
	/// <summary>
	/// Objects read row by row from a query on database.General.
	/// </summary>
	public class Sql
	{
		public abstract class IdObject<T> where T : IdObject<T>, new()
		{
			public class List_t : List<T>
			{
			}

			protected uint id_;

			public uint Id { get { return id_; } }

			public abstract bool InitMembers(IDbConnection conn, IDbTransaction tran);

			public abstract bool Read(IDataReader r);
		}

		/// <summary>
		/// Makes an item per row with Read, then lets each item InitMembers once the reader is
		/// closed.
		/// </summary>
		public static bool LoadList<T>(string query, IdObject<T>.List_t results) where T : IdObject<T>, new()
		{
			try {
				IDbConnection conn = database.General.Open;
				List<T> read = new List<T>();
				using (IDataReader r = database.Command(conn, null, query).ExecuteReader()) {
					while (r.Read()) {
						T item = new T();
						if (item.Read(r)) read.Add(item);
					}
				}
				foreach (T item in read)
					item.InitMembers(conn, null);
				results.AddRange(read);
				return true;
			} catch (Exception e) {
				Logger.Log(e.Message);
			}
			return false;
		}

		public static void ReadUInt(IDataReader r, string name, ref uint value)
		{
			object v = r[name];
			if (v != DBNull.Value) value = Convert.ToUInt32(v);
		}

		public static void ReadString(IDataReader r, string name, ref string value)
		{
			object v = r[name];
			if (v != DBNull.Value) value = Convert.ToString(v);
		}
	}
}
