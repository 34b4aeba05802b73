/*
 * Checks the DB helpers and SqlFormat against t_db, which the constructor rebuilds before each
 * test. It covers parameterized insert, update, upsert and delete, binding only chosen fields,
 * error texts and return values on failure, and transactions that roll back as a whole. It also
 * covers statements on the default database and the literal SQL that SqlFormat builds, including
 * bulk inserts and numbers written the same in any culture.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DataModel;
using DORLAFEN;
using Xunit;
using Record = DORLAFEN.Record;

public class DBTests
{
    static IDbConnection Conn { get { return TestDb.Db.Open; } }
    static object Of(string col, string name) => TestDb.Scalar("select " + col + " from t_db where name='" + name + "'");
    static object Count() => TestDb.Scalar("select count(*) from t_db");
    static Dictionary<string, object> Vals(string name, object n) => new Dictionary<string, object> { { "name", name }, { "n", n } };

    public DBTests()
    {
        TestDb.Exec("DROP TABLE IF EXISTS t_db; CREATE TABLE t_db (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(20) NOT NULL UNIQUE, n INT, at DATETIME)");
    }

    [Fact]
    public void ParamStatementsInsertUpdateUpsertDelete()
    {
        string err = ""; long id = 0;
        var vals = Vals("ann", 1);
        // InsertRow sets id to the new row's key. Putting it into vals as id lets UpdateCommand
        // find the row.
        Assert.True(DB.InsertRow(DB.InsertCommand(Conn, null, "t_db", vals), ref id, ref err), err);
        vals["id"] = id; vals["n"] = 2;
        Assert.True(DB.ExecuteOnRow(DB.UpdateCommand(Conn, null, "t_db", vals), ref err), err);
        Assert.Equal(2, DB.Select("select n from t_db where id=" + id, Conn).ExecuteScalar());
        vals["n"] = 3;
        // ann already exists, so the upsert updates only n, to 3, instead of adding a row.
        Assert.True(DB.ExecuteOnRow(DB.InsertUpdateCommand(Conn, null, "t_db", vals, new[] { "name", "n" }, new[] { "n" }), ref err), err);
        Assert.Equal(3, DB.Command("select n from t_db where id=@id", Conn, null, "id", id).ExecuteScalar());
        Assert.Equal(1, DB.DeleteRows(DB.ParamSql(Conn, null, "delete from t_db where name=@name", vals, new[] { "name" }), ref err));
        Assert.Equal(0L, Count());
    }

    [Fact]
    public void ParamStatementsBindOnlyChosenFields()
    {
        string err = ""; long id = 0;
        var at = new DateTime(2026, 12, 18, 9, 5, 0);
        var vals = Vals("bob", 1);
        vals["at"] = new DTime(at);
        // n, in the last list, is left out of the insert and stays NULL. The DTime in at is stored
        // as its DateTime.
        Assert.True(DB.InsertRow(DB.InsertCommand(Conn, null, "t_db", vals, "id", null, new[] { "n" }), ref id, ref err), err);
        Assert.Equal(DBNull.Value, Of("n", "bob"));
        Assert.Equal(at, Of("at", "bob"));
        vals["id"] = id; vals["n"] = 5; vals["name"] = "bo";
        Assert.True(DB.ExecuteOnRow(DB.UpdateCommand(Conn, null, "t_db", vals, "id", "name, at"), ref err), err);
        // The row is still found as bob, yet n is 5: name, listed in the string, was left out of
        // the update.
        Assert.Equal(5, Of("n", "bob"));
        Assert.Empty(DB.Command("select 1", Conn, null, "n").Parameters);
    }

    [Fact]
    public void ParamStatementsReportFailures()
    {
        string err = ""; long id = 7;
        Assert.False(DB.InsertRow(DB.InsertCommand(Conn, null, "t_none", Vals("x", 1)), ref id, ref err));
        Assert.Equal(7, id);
        // The error text is the statement, a newline, then ir-error: and the server message.
        Assert.Equal("INSERT INTO t_none(name,n) values(@name,@n); SELECT LAST_INSERT_ID();\nir-error: Table 'dorlafen.t_none' doesn't exist", err);
        Assert.Equal(-1, DB.DeleteRows(DB.QueryCommand("delete from t_none", Conn, null), ref err));
        Assert.Equal("delete from t_none\nerror: Table 'dorlafen.t_none' doesn't exist", err);
    }

    [Fact]
    public void TransactionsRollBackOnFailureWithErrorText()
    {
        string err = "";
        var cmds = new List<IDbCommand> { DB.Command("insert into t_db(name) values(@n)", Conn, null, "n", "a"), DB.QueryCommand("insert into t_db(nope) values(1)", Conn, null) };
        // The second command fails, so the first insert is undone along with it.
        Assert.False(DB.ExecuteInTran(Conn, cmds, ref err));
        Assert.Contains("Unknown column 'nope'", err);
        // Both statements bind the same @name, so the second one hits the unique key.
        Assert.False(DB.ExecuteInTran(Conn, "insert into t_db(name) values(@name); insert into t_db(name) values(@name)", Vals("b", 0), ref err));
        Assert.Contains("Duplicate entry 'b'", err);
        Assert.Equal(0L, Count());
        Assert.True(DB.ExecuteInTran(Conn, "insert into t_db(name) values('c')", ref err), err);
        // Vals binds both name and n, but the statement uses only n, which sets c's n to 4.
        Assert.True(DB.ExecuteInTran(Conn, "update t_db set n=@n", Vals("c", 4), ref err), err);

        string q = "insert into t_db(name, n) values(@name, @n)";
        var tran = DB.BeginTransaction(Conn);
        Assert.True(DB.ExecuteOnList(Conn, tran, q, new List<Record> { new Record { { "name", "d" }, { "n", 1 } }, new Record { { "name", "e" }, { "n", 2 } } }, ref err), err);
        tran.Commit();
        tran = DB.BeginTransaction(Conn);
        Assert.False(DB.ExecuteOnList(Conn, tran, q, new List<Record> { new Record { { "name", "f" }, { "n", 1 } }, new Record { { "name", "d" }, { "n", 2 } } }, ref err));
        Assert.Contains("Duplicate entry 'd'", err);
        // A null record in the list makes the call fail.
        Assert.False(DB.ExecuteOnList(Conn, tran, q, new List<Record> { new Record { { "name", "g" }, { "n", 1 } }, null }, ref err));
        tran.Rollback();
        // After the rollback only c, d and e remain, and c keeps n = 4.
        Assert.Equal(3L, Count());
        Assert.Equal(4, Of("n", "c"));

        bool ok = false;
        Assert.Empty(Dialogs.Answer(() => ok = DB.ExecuteOnRowMessage(Conn, "insert into t_db(name) values('g')"), f => f.Close()));
        Assert.True(ok);
        // g is a duplicate, so one form opens. h is not kept either, which leaves the count at 4
        // (c, d, e, g).
        Assert.Single(Dialogs.Answer(() => ok = DB.ExecuteOnRowMessage(Conn, new[] { "insert into t_db(name) values('h')", "insert into t_db(name) values('g')" }), f => f.Close()));
        Assert.False(ok);
        Assert.Equal(4L, Count());

        // A closed connection starts no transaction: each form reports the failure.
        var closed = new MySql.Data.MySqlClient.MySqlConnection();
        Assert.False(DB.ExecuteInTran(closed, new List<IDbCommand> { DB.QueryCommand("select 1", closed, null) }, ref err));
        Assert.False(DB.ExecuteInTran(closed, "select 1", null, ref err) || DB.ExecuteInTran(closed, "select 1", ref err));
        Assert.Single(Dialogs.Answer(() => ok = DB.ExecuteOnRowMessage(closed, "select 1"), f => f.Close()));
        Assert.False(ok);
    }

    [Fact]
    public void DefaultDatabaseRunsStatements()
    {
        string err = "";
        Assert.True(DB.ExecuteOnRow("insert into t_db(name) values('g')", ref err), err);
        Assert.False(DB.ExecuteOnRow("insert into t_db(name) values('g')", ref err));
        // Without a connection argument the statement runs on the default database, and a repeat
        // fails on the unique name.
        Assert.StartsWith("insert into t_db(name) values('g')\nerror: Duplicate entry 'g'", err);
    }

    [Fact]
    public void SqlFormatWritesLiterals()
    {
        var f = DB.Format;
        var at = new DateTime(2026, 12, 18, 9, 5, 0);
        // Expected literals: null unquoted, strings quoted with quote and backslash escaped by a
        // backslash, and numbers bare. DTime and DateTime come out alike, and bytes are quoted.
        Assert.Equal("null|'it\\'s \\\\'|5|'2026-12-18 09:05:00'|'2026-12-18 09:05:00'|'AQI='",
            string.Join("|", f.Value(null), f.Value("it's \\"), f.Value(5), f.Value(new DTime(at)), f.Value(at), f.Value(new byte[] { 1, 2 })));
        Assert.Equal("2026-12-18 09:05:00|it's|", f.AsString(at) + "|" + f.AsString("it's") + "|" + f.AsString(null));
        var rec = new Record { { "id", 3u }, { "name", "a" }, { "n", 1 } };
        // The key field id is left out of the SET and used in the WHERE.
        Assert.Equal("update t set name='a',n=1 where id = 3", f.UpdateQuery("t", rec, 3, "id"));
        // The field list is split on semicolons. x is not in the record and is skipped, and with
        // no field left the query is empty.
        Assert.Equal("update t set n=1 where id = 3", f.UpdateFieldsQuery("t", rec, 3, "n;x"));
        Assert.Equal("", f.UpdateFieldsQuery("t", rec, 3, "x"));
        // The key id is left out, names are backquoted, and the new id is selected afterwards.
        Assert.Equal("INSERT INTO t (`name`,`n`) VALUES('a',1); SELECT LAST_INSERT_ID(); ", f.InsertQuery("t", rec, "id"));
        Assert.Equal("INSERT INTO t (n) VALUES(NOW())", f.InsertPlain("t", new Record { { "n", "NOW()" } }));
        var tf = new TableFormat("t", "T");
        tf.FieldTypes["n"] = TableFormat.Type.Integer;
        tf.FieldTypes["s"] = TableFormat.Type.String;
        tf.FieldTypes["d"] = TableFormat.Type.DateTime;
        // Field types steer quoting: 5 as String is quoted, and x has no type so it follows its
        // value. null stays null even for Integer.
        Assert.Equal("5|'5'|'o\\'k'|7|null|'2026-12-18 09:05:00'", string.Join("|", f.Value(5, "n", tf), f.Value(5, "s", tf), f.Value("o'k", "x", tf), f.Value(7, "x", tf), f.Value(null, "n", tf), f.Value(at, "d", tf)));
        // Numbers keep a decimal point whatever the user's culture.
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        tf.FieldTypes["v"] = TableFormat.Type.Double;
        try { Assert.Equal("3.5|3.5|3.5", string.Join("|", f.Value(3.5), f.Value(3.5, "v", tf), f.Value(3.5, "x", tf))); }
        finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }

        var list = new List<Record>();
        for (int i = 0; i < 5; i++) list.Add(new Record { { "id", 0 }, { "name", "r" + i }, { "n", i } });
        var qs = SqlFormat.InsertBulkQueries("t_db", list, "id", 2);
        // Five records in batches of two make three queries: two, two and one.
        Assert.Equal(3, qs.Length);
        foreach (var q in qs) TestDb.Exec(q);
        list[0]["n"] = 9;
        TestDb.Exec(SqlFormat.InsertUpdateBulkQuery("t_db", list.GetRange(0, 2), "name,n", "n", "id"));
        Assert.Equal(9, Of("n", "r0"));
        // r0 exists, so the upsert sets its n to 9 and adds no row, leaving five.
        Assert.Equal(5L, Count());
    }
}
