/*
 * Stores each item as one row of a database table, whose name must be set through DBTable before
 * any call that reaches CheckTable, and reads rows back into typed lists and dictionaries. The
 * static fields belong to each closed type DBItem<T>, so every T has its own table name, excluded
 * fields and metadata. DBSave picks DBCreate or DBUpdate by Id. Those methods, DBDelete and the
 * partial DBUpdate overloads write the row, and only after that succeeds do they write a history
 * entry through HistoryRecord. The *Message wrappers and one DBInsertUpdate overload open their
 * own transaction and commit or roll it back. The static Load methods run a command and pass its
 * reader to ReadList, which builds one T per row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DBMapper;
using sql;
using Utils;

namespace DORLAFEN
{
    /// <summary>
    /// Serializable object that can be saved to and loaded from a database.
    /// </summary>
    /// <typeparam name="T">The type to load into the dictionary.</typeparam>
    public class DBItem<T> : DBRecord, IHistoryObject, IIdItem where T : DBRecord, new()
    {
        /// <summary>
        /// Created on first read of MetaData and then kept for the lifetime of this closed generic
        /// type.
        /// </summary>
        protected static Record metadata_ = null; /// < The metadata.
        protected static string tbl_ = null;       /// < Name of the table.
        /// <summary>
        /// Column names left out of create and update statements, together with "id"; empty unless
        /// a subclass or caller sets ExternalFields.
        /// </summary>
        protected static String[] externalFields = new String[] { };

        public virtual void CloneFrom(T t)
        {
            Record.copy(t, this);
        }

        public virtual T Clone()
        {
            T rtn = new T();
            Record.copy(this, rtn);
            return rtn;
        }

        /// <summary>
        /// Serializes every key as "key&lt;=&gt;value", joined with "&lt;;&gt;", in Keys order; for
        /// id 5 and name "A" this gives "id&lt;=&gt;5&lt;;&gt;name&lt;=&gt;A".
        /// </summary>
        public virtual String GetHistoryValue()
        {
            var list = new List<string>();
            foreach (String key in Keys)
            {
                list.Add(key + "<=>" + DB.Format.AsString(this[key]));
            }
            return String.Join("<;>", list.ToArray());
        }

        /// <summary>
        /// Zero by default; subclasses override GetHistoryType to return a positive type, because
        /// DBCreate and both partial DBUpdate overloads write history only when it is above zero.
        /// </summary>
        public virtual int GetHistoryRefValue()
        {
            return 0;
        }

        public UInt32 GetHistoryId()
        {
            return Id;
        }

        public virtual uint GetHistoryType()
        {
            return 0;
        }

        /// <summary>
        /// Gets or sets the name of the database table data is stored in.
        /// </summary>
        /// <value>
        /// The is the table.
        /// </value>
        public static string DBTable
        {
            get
            {
                return tbl_;
            }
            set
            {
                tbl_ = value;
            }
        }

        public static string[] ExternalFields
        {
            get { return externalFields; }
            set { externalFields = value; }
        }

        /// <summary>
        /// Gets the meta data.
        /// </summary>
        /// <value>
        /// The meta data object.
        /// </value>
        public static Record MetaData
        {
            get
            {
                if (metadata_ == null)
                {
                    metadata_ = new Record();
                }
                return metadata_;
            }
        }

        /// <summary>
        /// Returns false without a database call when Id is 0. A delete result of zero still counts
        /// as success. The history entry is removed only after the row delete succeeds.
        /// </summary>
        public bool DBDelete(IDbConnection conn, IDbTransaction tran, ref string err)
        {
            bool rtn = false;

            CheckTable();

            if (Id > 0)
            {
                rtn = DB.DeleteRows(DB.QueryCommand("delete from " + DBTable + "  where id = " + Id, conn, tran), ref err) >= 0;

                rtn = rtn ? HistoryRecord.RemoveItem(this, conn, tran, ref err) : rtn;
            }

            return rtn;
        }

        /// <summary>
        /// Runs the dictionary update in a new transaction, commits on success, and otherwise rolls
        /// back and shows the error text in a message box.
        /// </summary>
        public bool DBUpdateMessage(IDbConnection conn, Dictionary<String, object> vals)
        {
            IDbTransaction tran = DB.BeginTransaction(conn);
            string err = "";
            bool rtn = DBUpdate(conn, tran, vals, ref err);
            if (rtn)
            {
                tran.Commit();
                return rtn;
            }

            tran.Rollback();
            MessageBox.Show(err);
            return rtn;
        }

        public bool DBUpdateMessage(IDbConnection conn, String member, object value)
        {
            IDbTransaction tran = DB.BeginTransaction(conn);
            string err = "";
            bool rtn = DBUpdate(conn, tran, member, value, ref err);
            if (rtn)
            {
                tran.Commit();
                return rtn;
            }

            tran.Rollback();
            MessageBox.Show(err);
            return rtn;
        }

        /// <summary>
        /// Passes every key of rec as an insert column; when updated is null, every key is also
        /// updated.
        /// </summary>
        public static bool DBInsertUpdate(String table, Record rec, IDbConnection conn, IDbTransaction tran, ref string err, String[] updated = null)
        {
            return DB.ExecuteOnRow(DB.InsertUpdateCommand(
                conn,
                tran,
                table,
                rec,
                rec.Keys.ToArray(),
                (updated == null) ? rec.Keys.ToArray() : updated),
                ref err);
        }

        public bool DBInsertUpdate(IDbConnection conn, IDbTransaction tran, ref string err, String[] updated = null)
        {
            CheckTable();
            return DB.ExecuteOnRow(DB.InsertUpdateCommand(
                 conn,
                 tran,
                 DBTable,
                 this,
                 this.Keys.ToArray(),
                 (updated == null) ? this.Keys.ToArray() : updated),
                 ref err);
        }
        /// <summary>
        /// Opens and finishes its own transaction; unlike the *Message methods, a failure is only
        /// rolled back and reported through err.
        /// </summary>
        public bool DBInsertUpdate(IDbConnection conn, ref string err, String[] updated = null)
        {
            CheckTable();
            var tran = DB.BeginTransaction(conn);
            var rtn = DB.ExecuteOnRow(DB.InsertUpdateCommand(
                conn,
                tran,
                DBTable,
                this,
                this.Keys.ToArray(),
                (updated == null) ? this.Keys.ToArray() : updated),
                ref err);
            if (rtn)
            {
                tran.Commit();
                return rtn;
            }

            tran.Rollback();
            return rtn;
        }

        /// <summary>
        /// Acts only on a new item (Id 0); otherwise it returns false. With externalFields
        /// {"a","b"} the exclude list becomes "id,a,b". The generated key comes back through id and
        /// is cast into Id, so later saves go to DBUpdate.
        /// </summary>
        public virtual bool DBCreate(IDbConnection conn, IDbTransaction tran, ref String err)
        {
            bool rtn = false;
            CheckTable();
            if (Id == 0)
            {
                var exclude = "id";
                if (externalFields.Length > 0)
                {
                    exclude += "," + String.Join(",", externalFields);
                }
                String query = DB.Format.InsertQuery(DBTable, this, exclude);
                long id = 0;
                rtn = DB.InsertRow(DB.QueryCommand(query, conn, tran), ref id, ref err);
                if (rtn)
                {
                    Id = (UInt32)id;
                    if (this.GetHistoryType() > 0)
                    {
                        rtn = HistoryRecord.UpdateItem(this, conn, tran, ref err);
                    }
                }
            }
            return rtn;
        }

        /// <summary>
        /// Writes every non-excluded key of this item. On success, history is updated whatever
        /// GetHistoryType returns.
        /// </summary>
        public virtual bool DBUpdate(IDbConnection conn, IDbTransaction tran, ref String err)
        {
            bool rtn = false;
            CheckTable();
            if (Id > 0)
            {
                var exclude = "id";
                if (externalFields.Length > 0)
                {
                    exclude += "," + String.Join(",", externalFields);
                }
                var query = DB.Format.UpdateQuery(DBTable, this, Id, exclude);
                rtn = DB.ExecuteOnRow(DB.QueryCommand(query, conn, tran), ref err);
                rtn = rtn ? HistoryRecord.UpdateItem(this, conn, tran, ref err) : rtn;
            }
            return rtn;
        }

        /// <summary>
        /// Copies vals into a fresh Record so that only those columns appear in the statement.
        /// </summary>
        public virtual bool DBUpdate(IDbConnection conn, IDbTransaction tran, Dictionary<String, object> vals, ref String err)
        {
            bool rtn = false;
            CheckTable();
            if (Id > 0)
            {
                Record rec = new Record();
                foreach (String key in vals.Keys)
                {
                    rec[key] = vals[key];
                }
                var exclude = "id";
                if (externalFields.Length > 0)
                {
                    exclude += "," + String.Join(",", externalFields);
                }
                var query = DB.Format.UpdateQuery(DBTable, rec, Id, exclude);
                rtn = DB.ExecuteOnRow(DB.QueryCommand(query, conn, tran), ref err);
                // The in-memory values change only after the row write succeeds, so a failed
                // update leaves this object as it was; an "id" key is left out of the statement
                // but is still copied here.
                if (rtn)
                {
                    foreach (String key in vals.Keys)
                    {
                        this[key] = vals[key];
                    }
                    if (this.GetHistoryType() > 0)
                    {
                        var temp = new List<String>();
                        foreach (String key in vals.Keys)
                        {
                            // History for a partial update lists only the changed columns, as
                            // "key<=>literal" joined by "; ".
                            temp.Add(key + "<=>" + DB.Format.Value(vals[key]));
                        }
                        rtn = HistoryRecord.UpdateItem(conn, tran, ref err, this.GetHistoryId(), this.GetHistoryType(), String.Join("; ", temp.ToArray()), this.GetHistoryRefValue());
                    }
                }
            }
            return rtn;
        }

        /// <summary>
        /// Single-column form of the dictionary overload, with the same rule that the object
        /// changes only after the database write succeeds.
        /// </summary>
        public virtual bool DBUpdate(IDbConnection conn, IDbTransaction tran, String member, object value, ref String err)
        {
            bool rtn = false;
            CheckTable();
            if (Id > 0)
            {
                var rec = new Record();
                rec[member] = value;
                var exclude = "id";
                if (externalFields.Length > 0)
                {
                    exclude += "," + String.Join(",", externalFields);
                }
                var query = DB.Format.UpdateQuery(DBTable, rec, Id, exclude);
                rtn = DB.ExecuteOnRow(DB.QueryCommand(query, conn, tran), ref err);
                if (rtn)
                {
                    this[member] = value;
                    if (this.GetHistoryType() > 0)
                    {
                        rtn = HistoryRecord.UpdateItem(conn, tran, ref err, this.GetHistoryId(), this.GetHistoryType(), member + "<=>" + DB.Format.Value(value), this.GetHistoryRefValue());
                    }
                }
            }
            return rtn;
        }

        public virtual bool DBSaveMessage(IDbConnection conn)
        {
            IDbTransaction tran = DB.BeginTransaction(conn);
            string err = "";
            bool rtn = DBSave(conn, tran, ref err);
            if (rtn)
            {
                tran.Commit();
                return rtn;
            }

            tran.Rollback();
            MessageBox.Show(err);
            return rtn;
        }

        public virtual bool DBDeleteMessage(IDbConnection conn)
        {
            IDbTransaction tran = DB.BeginTransaction(conn);
            string err = "";
            bool rtn = DBDelete(conn, tran, ref err);
            if (rtn)
            {
                tran.Commit();
                return rtn;
            }

            tran.Rollback();
            MessageBox.Show(err);
            return rtn;
        }

        /// <summary>
        /// A nonzero Id means the row already exists, so it is updated; otherwise it is inserted.
        /// </summary>
        public virtual bool DBSave(IDbConnection conn, IDbTransaction tran, ref string err)
        {
            if (Id != 0)
            {
                return DBUpdate(conn, tran, ref err);
            }
            return DBCreate(conn, tran, ref err);
        }

        /// <summary>
        /// Gets or sets the record identifier.
        /// </summary>
        /// <value>
        /// The id of the record.
        /// </value>
        public UInt32 Id
        {
            get
            {
                // Id is stored under the "id" key of the record itself, so it is one of Keys and
                // appears in GetHistoryValue and in InsertUpdate columns.
                return getUInt("id");
            }
            set
            {
                @set("id", value);
            }
        }
        private static Boolean ReadList(IDataReader reader, List_t results)
        {
            return ReadList(reader, results, null);
        }

        /// <summary>
        /// For each row, a factory may return null to skip the row, and rows whose ReadFields
        /// returns false are dropped. The reader is closed on both paths. On an exception the
        /// message is logged and false returned, and rows already added stay in results.
        /// </summary>
        private static Boolean ReadList(IDataReader reader, List_t results, DBItemFactory<T> factory)
        {
            try
            {
                while (reader.Read())
                {
                    var entry = default(T);
                    if (factory == null)
                    {
                        entry = new T();
                        if (entry.ReadFields(reader))
                        {
                            results.Add(entry);
                        }
                    }
                    else
                    {
                        entry = factory.Create(reader);
                        if (entry != null && entry.ReadFields(reader))
                        {
                            results.Add(entry);
                        }
                    }
                }
                reader.Close();
                return true;
            }
            catch (System.Exception e)
            {
                Common.Logger.Log(e.Message);
                reader.Close();
            }
            return false;
        }

        /// <summary>
        /// Throws when DBTable has not been set, before any statement is built.
        /// </summary>
        protected static void CheckTable()
        {
            if (tbl_ == null)
            {
                throw new Exception("Table not initialized");
            }
        }

        public class List_t : List<T>
        {
        }

        public class Dict_t : Dictionary<UInt32, T>
        {
        }

        public class Factory_t : DBItemFactory<T>
        {
        }

        /// <summary>
        /// Selects every row of this type's table.
        /// </summary>
        public static bool LoadAll(database db, List_t results, DBItemFactory<T> factory)
        {
            CheckTable();
            return LoadList(database.Command(db.Open, null, "select * from " + tbl_), results, factory);
        }

        public static bool LoadList(database db, string query, List_t results, DBItemFactory<T> factory)
        {
            return LoadList(database.Command(db.Open, null, query), results, factory);
        }

        public static Boolean LoadDict(IDbCommand cmd, Dict_t results)
        {
            return LoadDict(cmd, results, false);
        }

        /// <summary>
        /// With overwrite, a later row with the same id replaces the earlier one. Without it,
        /// Dictionary.Add throws on a duplicate id, and that exception is not caught here. Every T
        /// must implement IIdItem for the cast to work.
        /// </summary>
        public static Boolean LoadDict(IDbCommand cmd, Dict_t results, Boolean overwrite)
        {
            List_t list = new List_t();

            Boolean rtn = LoadList(cmd, list);

            if (rtn)
            {
                foreach (T item in list)
                {
                    IIdItem i = (IIdItem)item;
                    if (overwrite)
                    {
                        results[i.Id] = item;
                    }
                    else
                    {
                        results.Add(i.Id, item);
                    }
                }
            }
            return rtn;
        }

        /// <summary>
        /// Returns the first matching row, or default(T) when nothing matches or loading fails;
        /// idField lets callers match on a column other than "id".
        /// </summary>
        public static T LoadOne(IDbConnection conn, UInt32 id, String idField = "id")
        {
            List_t list = new List_t();

            if (LoadList(DB.Select(String.Format("select * from {0} where {1} = {2}", DBTable, idField, id), conn), list))
            {
                return list.FirstOrDefault();
            }
            return default(T);
        }

        public static Boolean LoadList(IDbCommand cmd, List_t results)
        {
            return LoadList(cmd, results, null);
        }

        /// <summary>
        /// Failures from ExecuteReader are logged and reported as false rather than thrown.
        /// </summary>
        public static Boolean LoadList(IDbCommand cmd, List_t results, DBItemFactory<T> factory)
        {
            Boolean rtn = true;
            try
            {
                IDataReader reader = cmd.ExecuteReader();

                rtn = ReadList(reader, results, factory);
            }
            catch (System.Exception err)
            {
                rtn = false;
                Common.Logger.Log(err.Message);
            }
            return rtn;
        }
    }

    /// <summary>
    /// The default Create gives a plain new T; overriding it lets ReadList choose an instance per
    /// row, or skip a row by returning null.
    /// </summary>
    public class DBItemFactory<T> where T : new()
    {
        public virtual T Create(IDataReader reader)
        {
            return new T();
        }
    }
}
