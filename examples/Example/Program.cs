/*
 * Runs the library end to end against a MySQL database. It creates the history and customer
 * tables, saves three customers, renames the first and deletes the last. It then lists ids and
 * names, counts history rows and previews a printed list. Every step uses the one connection
 * opened at the start.
 */
using System;
using System.IO;
using DataModel;
using DORLAFEN;
using PrintVersion1;

/// <summary>
/// A caller of the library, end to end: records saved, changed, loaded and deleted, an id/name
/// list, and a printed list of the records in a preview. The connection string comes from the
/// first argument or the DORLAFEN_DB setting.
/// </summary>
class Program
{
    class Customer : DBItem<Customer>
    {
        /// <summary>
        /// Runs on the first use of Customer itself, such as new Customer(). A call of an inherited
        /// static such as LoadAll does not count as one, so the saves come before any load.
        /// </summary>
        static Customer() { DBTable = "example_customer"; }

        public string Name { get { return this["name"] as string; } set { this["name"] = value; } }

        /// <summary>
        /// The type is nonzero, so changes to customers go to history; the history count in Main
        /// reads rows of type 1.
        /// </summary>
        public override uint GetHistoryType() { return 1; }
    }

    class CustomerList : Document
    {
        public Customer.List_t Customers;

        public override void Create()
        {
            Table table = AddPage().Table;
            // A bold header row comes first, then one row per customer. The two columns split the
            // page width equally.
            table.AddRow(new TextItem("Id", new Style().Bold), new TextItem("Name", new Style().Bold));
            foreach (Customer c in Customers)
                table.AddRow(new TextItem(c.Id.ToString(), new Style()), new TextItem(c.Name, new Style()));
        }
    }

    [STAThread]
    static void Main(string[] args)
    {
        sql.database.General = new sql.database(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("DORLAFEN_DB"));
        var conn = sql.database.General.Open;
        string err = "";
        string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DORLAFEN", "history.sql"));
        // Short-circuit order: the customer table is made only when the schema ran. On failure,
        // err holds the text of the failing statement.
        if (!DB.ExecuteOnRow(schema, ref err) ||
            !DB.ExecuteOnRow("CREATE TABLE IF NOT EXISTS example_customer (id INT UNSIGNED AUTO_INCREMENT PRIMARY KEY, name VARCHAR(100))", ref err))
        {
            Console.WriteLine(err);
            return;
        }

        foreach (string name in new[] { "Ada", "Grace", "Linus" })
        {
            var c = new Customer() { Name = name };
            if (!c.DBSaveMessage(conn)) return;
            Console.WriteLine("Saved " + name + " as " + c.Id);
        }

        var list = new Customer.List_t();
        Customer.LoadAll(sql.database.General, list, null);
        list[0].DBUpdateMessage(conn, "name", list[0].Name + " L.");
        Console.WriteLine("Renamed " + list[0].Id + " to " + list[0].Name);
        list[list.Count - 1].DBDeleteMessage(conn);
        Console.WriteLine("Deleted " + list[list.Count - 1].Id);

        var names = new DictItem.List_t();
        DictItem.LoadList("select id, name from example_customer order by id", names);
        Console.WriteLine("Id/name list: " + names.Count + " items, first " + DictItem.FindName(names[0].Id, names));
        Console.WriteLine("History rows: " + DB.QueryCommand("select count(*) from history where type = 1", conn, null).ExecuteScalar());

        // Loaded again so that the preview shows the rename and the delete.
        var printed = new Customer.List_t();
        Customer.LoadAll(sql.database.General, printed, null);
        Console.WriteLine("Opening the print preview of " + printed.Count + " customers");
        new CustomerList() { Customers = printed }.Preview();
    }
}
