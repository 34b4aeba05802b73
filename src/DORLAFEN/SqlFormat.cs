/*
 * Turns .NET values into MySQL literal text and builds update, insert and bulk insert statements
 * from Record keys. Value picks the literal form by runtime type. Null becomes the word null,
 * strings are quoted with backslashes and quotes escaped, and byte arrays become quoted base64.
 * Dates go through DTime.Toyyyy_MM_ddHHmmSS, and other values use invariant culture. The statement
 * builders take field lists separated by ';', ',' or ' '.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Utils;
using DataModel;
using sql;
using MySql.Data.MySqlClient;
using DBMapper;

namespace DORLAFEN
{
	public class SqlFormat
	{
		/// <summary>
		/// Plain text for display and history: no quotes and no escaping, and null gives an empty
		/// string.
		/// </summary>
		public string AsString(object value)
		{
			string rtnval = "";
			if (value != null)
			{
				if (value.GetType() == typeof(string)) 
				{
					rtnval = System.String.Format("{0}", value);
				} 
				else if (value.GetType() == typeof(DTime)) 
				{
					rtnval = System.String.Format("{0}", DTime.Toyyyy_MM_ddHHmmSS(value as DTime, "-"));
				} 
				else if (value.GetType() == typeof(System.DateTime)) 
				{
					rtnval = System.String.Format("{0}", DTime.Toyyyy_MM_ddHHmmSS(new DTime((System.DateTime)value), "-"));
				} 
				else 
				{
					rtnval = System.String.Format("{0}", value);
				}
			}
			return rtnval;
		}

		public string Value(object value)
		{
			return Value(value, null);
		}

		public string Value(object value, Dictionary<string, string> changes)
		{
			string rtnval = "";

			if (value == null)
			{
				rtnval = "null";
			}
            else if (value.GetType() == typeof(byte[]))
            {
                string b64 = Convert.ToBase64String((byte[])value);
                rtnval = "'"+b64+"'";
            }
			else if (value.GetType() == typeof(string))
			{
				string sval = System.String.Format("{0}", value);
				// Backslashes are doubled before quotes are escaped, so a'b becomes 'a\'b'; in the
				// other order the backslash added for the quote would be doubled too. The changes
				// replacements run after escaping, so their text is not escaped.
				sval = sval.Replace ("\\", "\\\\").Replace ("'", "\\'");
				if (changes != null)
				{
					foreach(String key in changes.Keys)
					{
						sval = sval.Replace (key, changes[key]);
					}
				}

				rtnval = "'" + sval + "'";
			}
			else if (value.GetType() == typeof(DTime))
			{
				rtnval = System.String.Format("'{0}'", DTime.Toyyyy_MM_ddHHmmSS(value as DTime, "-"));
			}
			else if (value.GetType() == typeof(System.DateTime))
			{
				rtnval = System.String.Format("'{0}'", DTime.Toyyyy_MM_ddHHmmSS(new DTime((System.DateTime)value), "-"));
			}
			else
			{
				// Invariant culture keeps 1.5 as 1.5 whatever the machine locale is.
				rtnval = System.String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", value);
			}
			return rtnval;
		}

		/// <summary>
		/// Chooses the literal by the column type declared in format. Integer values use
		/// current-culture formatting and Double values use invariant culture. Types not handled
		/// fall back to Value(value). Names not listed in format are quoted only when the value is
		/// a string.
		/// </summary>
		public string Value(object value, string name, TableFormat format)
		{
			string rtnval = "";
			if (value == null)
			{
				rtnval = "null";
			}
			else
			{
				if (format.FieldTypes.ContainsKey(name))
				{
					switch (format.FieldTypes [name]) 
					{
					case TableFormat.Type.Integer:
						rtnval = System.String.Format ("{0}", value);
						break;
					case TableFormat.Type.Double:
						rtnval = System.String.Format (System.Globalization.CultureInfo.InvariantCulture, "{0}", value);
						break;
					case TableFormat.Type.Text:
					case TableFormat.Type.String:
						rtnval = System.String.Format ("'{0}'", System.String.Format ("{0}", value).Replace ("\\", "\\\\").Replace ("'", "\\'"));
						break;
					default:
						rtnval = Value(value);
						break;
					}
				}
				else
				{
					if (value.GetType () == typeof(string)) {
						rtnval = System.String.Format ("'{0}'", System.String.Format ("{0}", value).Replace ("\\", "\\\\").Replace ("'", "\\'"));
					} else {
						rtnval = System.String.Format (System.Globalization.CultureInfo.InvariantCulture, "{0}", value);
					}
				}
			}
			return rtnval;
		}

		/// <summary>
		/// Writes only the keys named in include and returns "" when none match. "a, b" splits into
		/// "a", "" and "b", and the empty entry matches nothing.
		/// </summary>
		public string UpdateFieldsQuery(string table, Record values, UInt32 id, string include)
		{	/// < build query
			String rtnval = "";
			List<string> fields = new List<string>(include.Split(new char[]{';', ',', ' '}));
			List<string> qs = new List<string>();
			foreach(string key in values.Keys)
			{
				if (fields.Contains(key))
				{
					qs.Add(key + "="+Value(values[key]));
				}
			}
			if (qs.Count > 0)
			{
				rtnval += "update " + table + " set ";
				rtnval += System.String.Join(",", qs.ToArray () );
				rtnval += " where id = "+ id.ToString ();
			}
			return rtnval;
		}
		/// <summary>
		/// Inverse of UpdateFieldsQuery: every key except those in exclude is written.
		/// </summary>
		public string UpdateQuery(string table, Record values, UInt32 id, string exclude)
		{	/// < build query
			String rtnval = "";
			List<string> fields = new List<string>(exclude.Split(new char[]{';', ',', ' '}));
			List<string> qs = new List<string>();
			foreach(string key in values.Keys)
			{
				if (!fields.Contains(key))
				{
					qs.Add(key + "="+Value(values[key]));
				}
			}
			if (qs.Count > 0)
			{
				rtnval += "update " + table + " set ";
				rtnval += System.String.Join(",", qs.ToArray () );
				rtnval += " where id = "+ id.ToString ();
			}
			return rtnval;
		}
        /// <summary>
        /// Column names are taken only while rows is still empty, that is from the first record, so
        /// later records must have the same non-excluded keys in the same order, because values are
        /// placed by position.
        /// </summary>
        public static string InsertBulkQuery(string table, List<Record> list, string exclude)
        {
            var fieldnames = new List<String>();
            var exkeys = new List<String>(exclude.Split(new char[] { ';', ',', ' ' }));
            var rows = new List<String>();
            foreach (Record rec in list)
            {
                var fields = new List<String>();
                foreach (string key in rec.Keys)
                {
                    if (!exkeys.Contains(key))
                    {
                        if (!rows.Any())
                        {
                            fieldnames.Add("`" + key + "`");
                        }
                        fields.Add(DB.Format.Value(rec[key]));
                    }
                }
                rows.Add("(" + String.Join(",", fields.ToArray()) + ")");
            }
			return string.Format("INSERT INTO {0} ({1}) VALUES", table, String.Join(",", fieldnames.ToArray())) + String.Join(",", rows);
        }
        public static string InsertUpdateBulkQuery(string table, List<Record> list, string inserted, string updated, string exclude)
        {
            string rtnval = InsertBulkQuery(table, list, exclude);
            rtnval += " ON DUPLICATE KEY UPDATE ";
            // For updated "a,b" this gives `a`=VALUES(`a`),`b`=VALUES(`b`), so on a key clash the
            // row takes the values just inserted.
            var assignments = updated.Split(new char[] { ';', ',', ' ' }).Select(s => string.Format("`{0}`=VALUES(`{0}`)", s)).ToList();
            rtnval += string.Join(",", assignments);
            return rtnval;
        }
        /// <summary>
        /// Splits list into statements of at most step rows; 250 records with step 100 give
        /// statements of 100, 100 and 50 rows.
        /// </summary>
        public static string[] InsertBulkQueries<T>(string table, List<T> list, string exclude, int step = 100) where T : Record
        {
            var rtnval = new List<string>();
            var remaining = list.ToList();
            while (remaining.Any())
            {
                var part = remaining.Take(step).ToList<Record>();
                rtnval.Add(InsertBulkQuery(table, part, exclude));
                remaining.RemoveAll(part.Contains);
            }
            return rtnval.ToArray();
        }
		/// <summary>
		/// Appends SELECT LAST_INSERT_ID() so the same command also returns the key generated for
		/// the new row.
		/// </summary>
		public string InsertQuery(string table, Record vals, string exclude)
		{	/// < build query
			return InsertWithIDQuery (table, vals, exclude) + "; SELECT LAST_INSERT_ID(); ";
		}

		public string InsertWithIDQuery(string table, Record vals, string exclude)
		{	/// < build query
			List<string> fields = new List<string>();
			List<string> values = new List<string>();
			List<string> exfields = new List<string>(exclude.Split(new char[]{';',',', ' '}));
			foreach(string key in vals.Keys)
			{
				if (!exfields.Contains(key))
				{
					fields.Add("`"+key+"`");
					values.Add(DB.Format.Value(vals[key]));
				}
			}
			return string.Format("INSERT INTO {0} ({1}) VALUES({2})", table, System.String.Join(",", fields.ToArray()), System.String.Join(",", values.ToArray()));
		}

		/// <summary>
		/// Keys are used unquoted and values are inserted as given; a value that is not a string
		/// becomes null through the as cast, which String.Join writes as an empty string.
		/// </summary>
		public string InsertPlain(string table, Record vals)
		{	/// < build query
			List<string> fields = new List<string>();
			List<string> values = new List<string>();
			foreach(string key in vals.Keys)
			{
				fields.Add(key);
				values.Add(vals[key] as string);
			}
			return string.Format("INSERT INTO {0} ({1}) VALUES({2})", table, System.String.Join(",", fields.ToArray()), System.String.Join(",", values.ToArray()));
		}
	}
}
