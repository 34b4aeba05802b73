using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using Common;

namespace  DORLAFEN
{
	/// <summary>
	/// Command builders and runners over IDbConnection. Runners report failure through a bool and
	/// an error string; only ExecuteOnRowMessage shows it to the user.
	/// </summary>
	public static class DB
	{
		/// <summary>
		/// Подготовить команду с параметрическим SQL-запросом paramQuery, полями из списка fields и значениями из словаря values.
		/// </summary>
		public static IDbCommand ParamSql(IDbConnection conn, IDbTransaction tran, string paramQuery, Dictionary<string, object> values, string[] fields = null, string[] excluded = null)
		{
			IDbCommand cmd = QueryCommand(paramQuery, conn, tran);

			// Only keys present in values are bound. A name in the query with no matching key gets
			// no parameter. fields narrows the bound keys and excluded removes keys from that set.
			foreach (string f in values.Keys) {
				if (fields == null || fields.Contains(f))
					if (excluded == null || !excluded.Contains(f))
						cmd = AddParam(cmd, f, values[f]); 
			}
			
			if (cmd == null)
				Logger.Trace("CMD is null...");
			return cmd;
		}
		
		/// <summary>
		/// Команда для обновления записей
		/// </summary>
		public static IDbCommand UpdateCommand(IDbConnection conn, IDbTransaction tran, string table, Dictionary<string, object> values, string keyField = "id", string exclude = null)
		{
			// The key column is kept out of the SET list but still bound from values, so values
			// must hold keyField for the WHERE clause to match.
			string paramQuery = UpdateParamSql(table, values.Keys.ToArray(), keyField, exclude);
			// exclude is split on spaces and commas, so "a, b" yields "a", "" and "b". The empty
			// entry matches no key.
			return ParamSql(conn, tran, paramQuery, values, null, exclude == null? null : exclude.Split(new char[]{' ', ','}));
		}
		
		/// <summary>
		/// Команда добавления записей
		/// </summary>
		public static IDbCommand InsertCommand(IDbConnection conn, IDbTransaction tran, string table, Dictionary<string, object> values, string keyField = "id", string[] fields = null, string[] excluded = null)
		{
			List<string> insertFields = new List<string>();
			// With fields given, only those columns are inserted, and ParamSql binds only those
			// keys.
			if (fields!=null) {
				insertFields.AddRange(fields);
			} else {
				insertFields.AddRange(values.Keys.ToArray());
			}
			if (excluded!=null) {
				foreach (string ef in excluded)
					insertFields.Remove(ef);
			}
			
			// With a non-null keyField, that column is left to the server and the query also
			// returns LAST_INSERT_ID for InsertRow.
			string paramQuery = InsertParamSql(table, insertFields.ToArray(), keyField);
			return ParamSql(conn, tran, paramQuery, values, fields, excluded);
		}
		
		/// <summary>
		/// Команда добавления записей ON DUPLICATE KEY UPDATE
		/// </summary>
		public static IDbCommand InsertUpdateCommand(IDbConnection conn, IDbTransaction tran, string table, Dictionary<string, object> values, string[] inserted, string[] updated)
		{
			List<string> fields = new List<string>();
			// Update columns reuse the insert parameters, so the union binds each name once.
			fields.AddRange(inserted);
			foreach (string f in updated) {
				if (!fields.Contains(f)) fields.Add(f);
			}
			
			string paramQuery = InsertUpdateParamSql(table, inserted, updated);
			return ParamSql(conn, tran, paramQuery, values, fields.ToArray(), null);
		}
		
		/// <summary>
		/// Dynamic insert
		/// </summary>
		public static string InsertParamSql(string table, string[] fields, string keyField = "id")
		{
			List<string> flds = new List<string>();
			List<string> vals = new List<string>();
			string paramQuery = "INSERT INTO {0}({1}) values({2});";
			// For fields {id,name} on table t: "INSERT INTO t(name) values(@name); SELECT
			// LAST_INSERT_ID(); ". With keyField null no column is skipped.
			if (keyField != null) paramQuery += " SELECT LAST_INSERT_ID(); ";
			
			foreach (string f in fields) {
				if (keyField == f) continue;
				flds.Add(f);
				vals.Add("@"+f);
			}
			paramQuery = string.Format(paramQuery, table, string.Join(",", flds), string.Join(",", vals));
			
			return paramQuery;
		}
		
		/// <summary>
		/// Dynamic update
		/// </summary>
		public static string UpdateParamSql(string table, string[] fields, string keyField = "id", string exclude = null)
		{
			List<string> updates = new List<string>();
			
			string[] excluded = exclude == null ? null : exclude.Split(new char[]{' ', ','});
			// For fields {id,name}: "UPDATE t set name=@name where id=@id".
			string paramQuery = "UPDATE {0} set {1} where {2}=@{2}";
			
			foreach (string f in fields) {
				if (keyField!=f && (excluded == null || !excluded.Contains(f)))
					updates.Add(f+"=@"+f);
			}
			
			paramQuery = string.Format(paramQuery, table, string.Join(",", updates), keyField);
			return paramQuery;
		}
		
		/// <summary>
		/// Dynamic INSERT ... ON DUPLICATE KEY UPDATE
		/// </summary>
		public static string InsertUpdateParamSql(string table, string[] inserted, string[] updated)
		{
			List<string> flds = new List<string>();
			List<string> vals = new List<string>();
			List<string> upds = new List<string>();
			string paramQuery = "INSERT INTO {0}({1}) values({2}) on duplicate key update {3}";
			
			foreach (string f in inserted) {
				flds.Add(f);
				vals.Add("@"+f);
			}
			
			foreach (string f in updated) {
				upds.Add(f+"=@"+f);
			}
			
			paramQuery = string.Format(paramQuery, table, string.Join(",", flds), string.Join(",", vals), string.Join(",", upds));
			return paramQuery;
		}
		
		public static IDbCommand Select(string q, IDbConnection conn)
		{
			return QueryCommand(q, conn, null);
		}
		
		// выполнить запрос на сервере, вернуть ошибку в строке
		public static bool ExecuteOnRow(string query, ref string error) 
		{
			return ExecuteOnRow(QueryCommand(query, sql.database.General.Open, null), ref error);
		}
			
		public static bool ExecuteOnRow(IDbConnection conn, IDbTransaction tran, string query, ref string err)
		{
			return ExecuteOnRow(QueryCommand(query, conn, tran), ref err);
		}	
		
		/// <summary>
		/// Выполняет SQL-запрос query, возвращает ошибку в сообщении.
		/// </summary>
		public static bool ExecuteOnRowMessage(IDbConnection conn, string query)
		{
			return ExecuteOnRowMessage(conn, new string[]{query});
		}
		
		/// <summary>
		/// Выполняет массив SQL-выражений (INSERT, UPDATE...) в транзакции, возвращает ошибку в сообщении.
		/// </summary>
		public static bool ExecuteOnRowMessage(IDbConnection conn, string[] query)
		{
			// All statements share one transaction. The first failure stops the loop, rolls
			// everything back and shows the error. An empty array commits nothing and returns
			// true.
			IDbTransaction tran = BeginTransaction(conn);
			
			string error = "";
			bool result = true;
			
			foreach (string q in query) { 
				result = ExecuteOnRow(QueryCommand(q, conn, tran), ref error);
				if (!result)
					break;
			}
			if (result) {
				if (tran != null) tran.Commit();
			} else {
				if (tran != null) tran.Rollback();
				MessageBox.Show(error);
			}
			
			return result;
		}
		
		/// <summary>
		/// Выполнить запрос query с каждой записью из списка записей, записями являются наборы полей и значений, например:
		/// query : INSERT INTO table VALUES (field1, field2) (@value1, @value2)
		/// records: new Record({"field1", v1}, {"field2", v2}), new Record({"field1", v3}, {"field2", v4}).
		/// </summary>
		public static bool ExecuteOnList(IDbConnection conn, IDbTransaction tran, string query, List<Record> records, ref string err)
		{
			bool result = true;
			// A fresh command per record keeps parameters from piling up across records. The
			// caller owns tran and must commit or roll back.
			try {
				foreach (Record rec in records) {
					IDbCommand cmd = QueryCommand(query, conn, tran);
					foreach (string f in rec.Keys)
						AddParam(cmd, f, rec[f]);
					result = ExecuteOnRow(cmd, ref err);
					if (!result) break;
				}
			} catch (Exception e) {
				err = e.Message;
				result = false;
			}
			
			return result;
		}
		
		/// <summary>
		/// Выполняет SQL-запрос на серверер.
		/// </summary>
		public static bool ExecuteOnRow(IDbCommand cmd, ref string error)
		{
			error = "";
			
			try {
				cmd.ExecuteNonQuery();
				return true;
			} catch (Exception e) {
				error = e.Message;
			}
			// The failing statement text is prefixed to the message and logged. The method returns
			// false instead of throwing.
			error = cmd.CommandText + "\nerror: " + error;
			Logger.Trace(error);
			return false;
		}
		
		/// <summary>
		/// Выполняет SQL-запрос INSERT на серверер и возвращает id вставленной записи.
		/// </summary>
		public static bool InsertRow(IDbCommand cmd, ref long id, ref string error)
		{
			error = "";
			
			try {
				long res = Convert.ToInt64(cmd.ExecuteScalar());
				// A non-positive scalar counts as failure with an empty server message. id is
				// changed only on success.
				if (res > 0) {
					id = res;
					return true;
				}
			} catch (Exception e) {
				error = e.Message;
			}
			error = cmd.CommandText + "\nir-error: " + error;
			Logger.Trace(error);
			return false;
		}
		
		/// <summary>
		/// Выполняет SQL-запрос на серверер и возвращает число удаленных записей.
		/// </summary>
		public static int DeleteRows(IDbCommand cmd, ref string error)
		{
			error = "";
			
			try {
				return cmd.ExecuteNonQuery();
			} catch (Exception e) {
				error = e.Message;
			}
			// Returns -1 on failure. Unlike ExecuteOnRow, the error is not logged here.
			error = cmd.CommandText + "\nerror: " + error;
			return -1;
		}
		
		// Добавить параметр в команду SQL.
		public static IDbCommand AddParam(IDbCommand cmd, string name, object value)
		{
			try {
				IDbDataParameter prm = cmd.CreateParameter();
				// DbType is taken from the original value before a DTime is swapped for its Value.
				prm.DbType = sql.database.getDBType(value);
				prm.Value = value;
				
				if (value != null && value.GetType() == typeof(DTime))
					prm.Value = (value as DTime).Value;
				
				prm.ParameterName = name;
				
				cmd.Parameters.Add(prm);
				
			} catch (Exception e) {
				// On any error the parameter is skipped and the same command is returned.
				Logger.Trace(e.Message);
			}
			return cmd;
		}

		/// <summary>
		/// Выполнить список запросов в транзакции.
		/// </summary>
		public static bool ExecuteInTran(IDbConnection conn, List<IDbCommand> cmdlist, ref string err)
		{
			IDbTransaction tran = BeginTransaction(conn);

			bool result = true;
			foreach (var cmd in cmdlist) {
				// Each command is rebound to conn and the new transaction, so commands built
				// elsewhere join this one.
				cmd.Connection = conn;
				cmd.Transaction = tran;
				result = ExecuteOnRow(cmd, ref err);
				if (!result)
					break;
			}

			if (result) {
				if (tran != null) tran.Commit();
			} else {
				if (tran != null) tran.Rollback();
			}

			return result;
		}

		/// <summary>
		/// Выполнить запрос в транзакции.
		/// </summary>
		public static bool ExecuteInTran(IDbConnection conn, string query, Dictionary<string, object> parameters, ref string err)
		{
			IDbTransaction tran = BeginTransaction(conn);
			IDbCommand cmd = QueryCommand(query, conn, tran);
			if (parameters != null) {
				foreach (string f in parameters.Keys)
					AddParam(cmd, f, parameters[f]);
			}
			bool result = ExecuteOnRow(cmd, ref err);
			if (result) {
				if (tran != null) tran.Commit();
				return result;
			}

			if (tran != null) tran.Rollback();
			return result;
		}

		/// <summary>
		/// Выполнить запрос в транзакции.
		/// </summary>
		public static bool ExecuteInTran(IDbConnection conn, string query, ref string err)
		{
			IDbTransaction tran = BeginTransaction(conn);
			bool result = ExecuteOnRow(QueryCommand(query, conn, tran), ref err);
			if (result) {
				if (tran != null) tran.Commit();
				return result;
			}

			if (tran != null) tran.Rollback();
			return result;
		}

		
		/// <summary>
		/// Сконструировать IDbCommand из запроса query, соединения conn, транзакции tran, и списка параметров data, параметры чередуются "p1", val1, "p2", val2, ...
		/// </summary>
		public static IDbCommand Command(string query, IDbConnection conn, IDbTransaction tran, params object[] data)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			// An empty or odd-length list binds no parameters at all. A non-string name becomes a
			// null key, and the dictionary throws on it.
			if (data!=null && data.Length>0 && data.Length%2==0) {
				for (int i=0; i<data.Length; i+=2) {
					parameters[data[i] as string] = data[i+1];
				}
			}
			return Command(query, parameters, conn, tran);
		}
		
		/// <summary>
		/// Сконструировать IDbCommand из запроса query, соединения conn, транзакции tran, и словаря параметров data.
		/// </summary>
		public static IDbCommand Command(string query, Dictionary<string, object> data, IDbConnection conn, IDbTransaction tran)
		{
			IDbCommand cmd = conn.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = query;
			cmd.Transaction = tran;
			
			foreach (string f in data.Keys) {
				AddParam(cmd, f, data[f]);
			}
			
			return cmd;
		}
		
		/// <summary>
		/// Сконструировать IDbCommand из запроса query, соединения conn и транзакции tran.
		/// </summary>
		public static IDbCommand QueryCommand(string query, IDbConnection conn, IDbTransaction tran)
		{
			IDbCommand cmd = conn.CreateCommand();
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = query;
			cmd.Transaction = tran;
			
			return cmd;
		}
		
		public static IDbTransaction BeginTransaction(IDbConnection conn)
		{
			// Returns null for a missing, closed or broken connection. No transaction is started
			// then.
			if (conn == null || conn.State == System.Data.ConnectionState.Broken || conn.State == System.Data.ConnectionState.Closed) return null;
				
			return conn.BeginTransaction();
		}
		
		public static SqlFormat Format = new SqlFormat();
	}
	
	
}
