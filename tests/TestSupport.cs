using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The test database, reached through the DORLAFEN_DB setting, with the shipped schema applied.
/// </summary>
static class TestDb
{
    static sql.database db_;

    public static sql.database Db
    {
        get
        {
            if (db_ == null)
            {
                db_ = new sql.database(Environment.GetEnvironmentVariable("DORLAFEN_DB"));
                sql.database.General = db_;
                Exec(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DORLAFEN", "history.sql")));
            }
            return db_;
        }
    }

    public static void Exec(string query)
    {
        string err = "";
        Assert.True(DORLAFEN.DB.ExecuteOnRow(Db.Open, null, query, ref err), err);
    }

    public static object Scalar(string query)
    {
        return DORLAFEN.DB.QueryCommand(query, Db.Open, null).ExecuteScalar();
    }
}

/// <summary>
/// Runs an action that opens modal forms, and hands each form it opens to answer, which must
/// close it. A Forms timer does the answering, and it does not fire again while its handler
/// runs: an answer that opens forms of its own goes through form.BeginInvoke.
/// </summary>
static class Dialogs
{
    public static List<Form> Answer(Action action, Action<Form> answer)
    {
        List<Form> seen = new List<Form>();
        Timer t = new Timer() { Interval = 200 };
        t.Tick += (s, e) =>
        {
            foreach (Form f in new ArrayList(Application.OpenForms))
            {
                if (seen.Contains(f) || !f.Visible) continue;
                seen.Add(f);
                answer(f);
            }
        };
        t.Start();
        try { action(); }
        finally { t.Stop(); t.Dispose(); }
        return seen;
    }
}
