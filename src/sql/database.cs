using System;
using System.Data;
using DORLAFEN;
using MySql.Data.MySqlClient;

namespace sql
{
	/// <summary>
	/// A database reached by its connection string. General is the program's default database,
	/// which the program sets at start.
	/// </summary>
	public class database
	{
		public static database General;

		string connectionString_;
		MySqlConnection conn_;

		public database(string connectionString)
		{
			connectionString_ = connectionString;
		}

		/// <summary>
		/// The open connection: opened on first use, and opened again when closed or broken.
		/// </summary>
		public IDbConnection Open
		{
			get
			{
				if (conn_ == null)
					conn_ = new MySqlConnection(connectionString_);
				if (conn_.State == ConnectionState.Broken)
					conn_.Close();
				if (conn_.State == ConnectionState.Closed)
					conn_.Open();
				return conn_;
			}
		}

		public static IDbCommand Command(IDbConnection conn, IDbTransaction tran, string query)
		{
			return DB.QueryCommand(query, conn, tran);
		}

		public static DbType getDBType(object value)
		{
			if (value is string) return DbType.String;
			if (value is int) return DbType.Int32;
			if (value is uint) return DbType.UInt32;
			if (value is long) return DbType.Int64;
			if (value is ulong) return DbType.UInt64;
			if (value is float) return DbType.Single;
			if (value is double) return DbType.Double;
			if (value is bool) return DbType.Boolean;
			if (value is DateTime || value is DTime) return DbType.DateTime;
			if (value is byte[]) return DbType.Binary;
			return DbType.Object;
		}
	}
}
