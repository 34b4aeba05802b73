/*
 * Checks the record mapping against a live database: saves, updates and deletes with their history
 * rows; loaded lists, dictionaries and single records; upserts; message variants that open a form
 * on failure; id/name items in combo boxes; and table formats. Person and Tracked share t_person,
 * which the constructor rebuilds before each test. Only the test that counts history rows clears
 * the history table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DataModel;
using DORLAFEN;
using Xunit;
using Record = DORLAFEN.Record;

public class Person : DBItem<Person> { }

public class Tracked : DBItem<Tracked>
{
    public override uint GetHistoryType() => 7;
}

// Makes items itself; rows with n = 1 are left out.
class PersonFactory : DBItemFactory<Person>
{
    public override Person Create(IDataReader r)
    {
        var p = new Person();
        p.ReadFields(r);
        // A row whose n reads as int 1 yields null and is dropped. Of ann (n 1) and bob (n 2),
        // only bob is loaded.
        return 1.Equals(p["n"]) ? null : p;
    }
}

public class DBItemTests
{
    static IDbConnection Conn { get { return TestDb.Db.Open; } }
    static object Scalar(string q) => TestDb.Scalar(q);
    static void Close(Form f) => f.Close();

    public DBItemTests()
    {
        Person.DBTable = "t_person";
        // Same table as Person, but with history type 7, which History reads.
        Tracked.DBTable = "t_person";
        TestDb.Exec("DROP TABLE IF EXISTS t_person; CREATE TABLE t_person (id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY, name VARCHAR(20) NOT NULL UNIQUE, n INT)");
    }

    static List<string> History(uint id)
    {
        var rtn = new List<string>();
        using (var r = DB.Select("select value from history where type=7 and item_id=" + id + " order by id", Conn).ExecuteReader())
            while (r.Read()) rtn.Add(r.GetString(0));
        return rtn;
    }

    [Fact]
    public void SaveWritesRowAndHistoryForTrackedTypes()
    {
        TestDb.Exec("DELETE FROM history");
        string err = "";
        var t = new Tracked { { "name", "ann" }, { "n", 1 } };
        Assert.True(t.DBSave(Conn, null, ref err), err);
        Assert.Equal("ann", Scalar("select name from t_person where id=" + t.Id));
        t["n"] = 2;
        Assert.True(t.DBSave(Conn, null, ref err), err);
        Assert.True(t.DBUpdate(Conn, null, new Dictionary<string, object> { { "n", 3 } }, ref err), err);
        Assert.True(t.DBUpdate(Conn, null, "name", "bo", ref err), err);
        Assert.Equal(new object[] { "bo", 3 }, new[] { t["name"], t["n"] });
        Assert.Equal(3, Scalar("select n from t_person where name='bo'"));
        Assert.True(t.DBDelete(Conn, null, ref err), err);
        Assert.Equal(0L, Scalar("select count(*) from t_person"));
        string id = "id<=>" + t.Id;
        // Expected history in order: the two saves write every field plus id, the dictionary
        // update writes only n, the single-field update quotes its value, and the delete writes an
        // empty value.
        Assert.Equal(new[] { "name<=>ann<;>n<=>1<;>" + id, "name<=>ann<;>n<=>2<;>" + id, "n<=>3", "name<=>'bo'", "" }, History(t.Id));

        Person.ExternalFields = new[] { "shown" };
        var p = new Person { { "name", "cy" }, { "shown", 1 } };
        // Before the record is created, update and delete fail. Create then succeeds even though
        // shown, listed in ExternalFields, has no column in t_person.
        Assert.False(p.DBUpdate(Conn, null, ref err));
        Assert.False(p.DBDelete(Conn, null, ref err));
        Assert.True(p.DBCreate(Conn, null, ref err), err);
        // All five rows are Tracked's: Person has no history type override and adds none.
        Assert.Equal(5L, Scalar("select count(*) from history"));
        var q = new Person { { "name", "cy" } };
        Assert.False(q.DBCreate(Conn, null, ref err));
        Assert.Contains("Duplicate entry 'cy'", err);
        // A failed create leaves Id at 0 and puts the server's duplicate-key text in err.
        Assert.Equal(0u, q.Id);
        Assert.True(p.DBUpdate(Conn, null, ref err), err);
        // ExternalFields is static, so it is reset for the other tests.
        Person.ExternalFields = new string[0];
    }

    [Fact]
    public void LoadsRecords()
    {
        TestDb.Exec("INSERT INTO t_person(name, n) VALUES('ann', 1), ('bob', 2)");
        var all = new Person.List_t();
        Assert.True(Person.LoadAll(TestDb.Db, all, null));
        Assert.Equal(new[] { "ann", "bob" }, all.Select(p => p["name"]));
        var viaFactory = new Person.List_t();
        Assert.True(Person.LoadAll(TestDb.Db, viaFactory, new Person.Factory_t()));
        Assert.Equal(new[] { "ann", "bob" }, viaFactory.Select(p => p["name"]));
        var made = new Person.List_t();
        Assert.True(Person.LoadList(TestDb.Db, "select * from t_person", made, new PersonFactory()));
        Assert.Equal("bob", made.Single()["name"]);
        var dict = new Person.Dict_t();
        Assert.True(Person.LoadDict(DB.Select("select * from t_person", Conn), dict));
        // Loading twice into one dictionary, the second time with the flag set, still leaves bob
        // under his id.
        Assert.True(Person.LoadDict(DB.Select("select * from t_person", Conn), dict, true));
        Assert.Equal("bob", dict[all[1].Id]["name"]);
        var one = Person.LoadOne(Conn, all[0].Id);
        Assert.Equal("ann", one["name"]);
        Assert.Null(Person.LoadOne(Conn, 999));
        var c = one.Clone();
        c["name"] = "x";
        // Clone is a separate copy, and CloneFrom copies its fields back.
        Assert.Equal("ann", one["name"]);
        one.CloneFrom(c);
        Assert.Equal("x", one["name"]);
        Assert.False(Person.LoadList(DB.Select("select * from t_nowhere", Conn), made));
    }

    [Fact]
    public void UpsertsRecords()
    {
        string err = "";
        Assert.True(new Person { { "name", "ann" }, { "n", 1 } }.DBInsertUpdate(Conn, ref err), err);
        // Trace of n: the first upsert inserts 1, and this one hits the unique name and updates n
        // to 5. The next one updates only name, so n stays 5.
        Assert.True(new Person { { "name", "ann" }, { "n", 5 } }.DBInsertUpdate(Conn, null, ref err, new[] { "n" }), err);
        Assert.True(Person.DBInsertUpdate("t_person", new Record { { "name", "ann" }, { "n", 6 } }, Conn, null, ref err, new[] { "name" }), err);
        Assert.False(new Person { { "name", "bob" }, { "nope", 1 } }.DBInsertUpdate(Conn, ref err));
        Assert.Contains("Unknown column 'nope'", err);
        Assert.Equal(1L, Scalar("select count(*) from t_person"));
        Assert.Equal(5, Scalar("select n from t_person"));
    }

    [Fact]
    public void MessageFormsShowErrors()
    {
        var p = new Person { { "name", "ann" } };
        bool ok = false;
        // Answer's result is expected to be empty when the calls succeed and to hold one entry
        // when one of them fails.
        Assert.Empty(Dialogs.Answer(() => ok = p.DBSaveMessage(Conn) && p.DBUpdateMessage(Conn, "n", 3), Close));
        Assert.True(ok);
        Assert.Single(Dialogs.Answer(() => ok = new Person { { "name", "ann" } }.DBSaveMessage(Conn), Close));
        Assert.False(ok);
        Assert.Single(Dialogs.Answer(() => ok = p.DBUpdateMessage(Conn, "nope", 1), Close));
        // A failed field update leaves the unknown key out of the record.
        Assert.False(ok || p.ContainsKey("nope"));
        Assert.Single(Dialogs.Answer(() => ok = p.DBUpdateMessage(Conn, new Dictionary<string, object> { { "n", 4 }, { "nope", 1 } }), Close));
        Assert.False(ok);
        // n is still 3: the dictionary update with a bad column changed nothing, not even n.
        Assert.Equal(3, Scalar("select n from t_person"));
        TestDb.Exec("DROP TABLE t_person");
        Assert.Single(Dialogs.Answer(() => ok = p.DBDeleteMessage(Conn), Close));
        Assert.False(ok);
    }

    [Fact]
    public void DictItemsFillCombos()
    {
        TestDb.Exec("INSERT INTO t_person(id, name) VALUES(4, 'ann'), (9, 'bob')");
        var list = new DictItem.List_t();
        Assert.True(DictItem.LoadList("select id, name from t_person order by id", list));
        // Id 5 is not in the list and adds no text to the joined string.
        Assert.Equal("bob|", DictItem.FindName(9, list) + "|" + DictItem.FindName(5, list));
        Assert.Same(list[0], DictItem.FindItem(4, list));
        var cob = new ComboBox();
        cob.Items.Add("none");
        cob.Items.AddRange(list.ToArray());
        cob.Items.Add(DictItem.Special(1, "all"));
        // Combo indexes: 0 is the plain string, 1 is ann (4), 2 is bob (9) and 3 is the special
        // item with id 1. Id 5 gives -1.
        Assert.Equal(new[] { 2, 3, -1 }, new[] { DictItem.IndexOf(9, cob), DictItem.IndexOf(1, cob), DictItem.IndexOf(5, cob) });
        // IdOf maps indexes back: 1 gives 4, the plain string at 0 gives 0, and the special item
        // gives 1.
        Assert.Equal(new[] { 4u, 0u, 1u }, new[] { DictItem.IdOf(1, cob), DictItem.IdOf(0, cob), DictItem.IdOf(3, cob) });
        Assert.False(DictItem.LoadList("select * from t_nowhere", list));
    }

    [Fact]
    public void TableFormatDescribesFields()
    {
        var tf = new TableFormat("t_person", "People");
        tf.SetFieldTitle("name", "Name");
        tf.AddFieldLabel("name", "key");
        tf.AddFieldLabel("name", "key");
        tf.SetNotNullField("name");
        Assert.Equal("Name", tf.FieldTitle("name"));
        Assert.Null(tf.FieldTitle("n"));
        Assert.Equal(2, tf.FieldLabels("name").Count);
        Assert.True(tf.ContainFieldLabel("name", "key") && !tf.ContainFieldLabel("n", "key") && tf.FieldLabels("n") == null);
        Assert.True(tf.IsNotNull("name") && !tf.IsNotNull("n"));
        tf.UnUsedFields = new List<string> { "n" };
        using (var r = DB.Select("select * from t_person", Conn).ExecuteReader())
        {
            // n is left out as unused, and id stays because no used list is set yet.
            Assert.Equal(new[] { "id", "name" }, TableFormat.FieldList(r, tf));
            tf.UsedFields = new List<string> { "name", "n" };
            // With a used list, id drops out while n stays excluded, so unused wins over used.
            Assert.Equal(new[] { "name" }, TableFormat.FieldList(r, tf));
        }
    }
}
