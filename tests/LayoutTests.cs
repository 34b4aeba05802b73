/*
 * Tests TableLayoutFormat, which reads a table layout from an XML file into rows and cells. Load
 * writes the XML to a temporary file, checks whether loading succeeded, and deletes the file even
 * if that check fails. The tests then query cells by name, list the bound members, and pad the
 * rows to a common column count.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class LayoutTests
{
    static TableLayoutFormat Load(string xml, bool loads = true)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, xml);
        var t = new TableLayoutFormat();
        try { Assert.Equal(loads, t.Load(path)); }
        finally { File.Delete(path); }
        return t;
    }

    [Fact]
    public void ReadsFormLayout()
    {
        // Mixed-case tags (Table, TD) and a table nested inside a cell are both accepted.
        var t = Load(@"<?xml version=""1.0""?><form><Table>
 <tr><td colspan=""3"" name=""title"" style=""fontSize:14"">Customer</td></tr>
 <tr><td>Name</td><TD type=""text"" member=""name"" length=""40"" mask=""&gt;L"" width=""120""></TD></tr>
 <tr><td type=""table"" name=""addr"" colspan=""2""><table>
  <tr><td type=""combo"" member=""city"" source=""cities"" key=""id"" display=""name"" name=""c""></td>
   <td type=""checkbox"" member=""active"" name=""title"">Active</td></tr></table></td></tr>
</Table></form>");
        Assert.Equal(3, t.Rows.Count);
        var c = t.GetCell("title");
        // A cell with no type attribute comes back as "label".
        Assert.Equal(new object[] { 3, "label", "Customer", "fontSize:14" }, new object[] { c.ColSpan, c.Type, c.Text, c.Style });
        c = t.Rows[1].Cells[1];
        // An empty TD gives an empty string, not null, and the escaped mask is read back as ">L".
        Assert.Equal(new object[] { "name", 40, ">L", 120, "" }, new object[] { c.Member, c.Length, c.Mask, c.Width, c.Text });
        c = t.GetCell("c");
        Assert.Equal(new[] { "city", "cities", "id", "name" }, new[] { c.Member, c.Source, c.Key, c.Display });
        Assert.Equal("Active", t.GetCell("addr").Table.Rows[0].Cells[1].Text);
        // An empty name finds nothing, even though several cells have no name.
        Assert.Null(t.GetCell(""));
        Assert.Null(t.GetCell("none"));
        // Members are listed in document order, nested tables included, and only for cells that
        // have a member attribute.
        Assert.Equal(new[] { "name", "city", "active" }, t.Members);
        t.AdjustColumnCount();
        // Every row is padded to the widest row, which is 3 here because the title spans 3
        // columns.
        Assert.Equal(new[] { 3, 3, 3 }, t.Rows.Select(r => r.ColumnCount));
        // The row's last cell is widened to fill the gap: 1 + 1 becomes 1 + 2, and the
        // nested-table cell grows from 2 to 3.
        Assert.Equal(new[] { 1, 2 }, t.Rows[1].Cells.Select(x => x.ColSpan));
        Assert.Equal(3, t.Rows[2].Cells[0].ColSpan);
    }

    [Fact]
    public void EmptyCellsKeepTheRowsAfterThem()
    {
        var t = Load("<table><tr><td type='text' member='a'/><td>B</td></tr><tr><td type='table'/><td/></tr><tr><td>C</td></tr><tr></tr></table>");
        // Self-closed and empty cells still count, and the empty fourth row is kept.
        Assert.Equal(new[] { 2, 2, 1, 0 }, t.Rows.Select(r => r.Cells.Count));
        Assert.Equal(new[] { "a" }, t.Members);
        t.AdjustColumnCount();
        // The empty row has no cell to widen, so it stays at 0 columns.
        Assert.Equal(new[] { 2, 2, 2, 0 }, t.Rows.Select(r => r.ColumnCount));
    }

    [Fact]
    public void BadLayoutsAreRefused()
    {
        // A file that does not exist gives false and no exception.
        Assert.False(new TableLayoutFormat().Load("/nonexistent/layout.xml"));
        // The root here is form and the tr sits directly under it, with no table, so loading
        // reports failure.
        Load("<form><tr><td>x</td></tr></form>", false);
        // A colspan that is not a number throws instead of returning false.
        Assert.Throws<FormatException>(() => Load("<table><tr><td colspan='two'>x</td></tr></table>"));
    }
}
