/*
 * Tests Document and PrintEngine from layout through to paper. Doc builds three identical two-row
 * pages, and the tests check the laid-out rectangles, the preview images, the dialogs asked along
 * the way, page ranges, JPEG files, and PDFs that a PDF printer writes under $HOME/PDF.
 * Dialogs.Answer supplies every modal form the print path opens. PrintFromPreview presses Print,
 * Printed waits for the finished PDF, and HasText looks for dark pixels in a cell.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using PrintVersion1;
using Utils.Dialog;
using Xunit;

public class PrintTests
{
    // Each page: a red cell beside a text, then a row with a nested table of two cells.
    class Doc : Document
    {
        /// <summary>
        /// Each page has a row of two text cells with the first on red, then a row holding a nested
        /// table whose second cell is blue.
        /// </summary>
        public override void Create()
        {
            for (int i = 1; i <= 3; i++)
            {
                var nested = new Table();
                nested.AddRow(new TextItem("a", new Style()), new TextItem("b", new Style().BackColor(Color.Blue)));
                Page p = AddPage();
                p.Table.AddRow(new TextItem("Page " + i, new Style("fontSize:20").BackColor(Color.Red)), new TextItem("x", new Style()));
                p.Table.AddRow(nested);
            }
        }
    }

    class Stored : IStoredDocument
    {
        public uint PageCount { get; set; }
        public string Extension { get; set; }
        public string Author { get; set; }
        /// <summary>
        /// Marked volatile because HandsPdfToStoredDocument polls it in a sleep loop until Add has
        /// set it.
        /// </summary>
        public volatile string Added;
        public bool Delete;
        public void Add(string path, bool deleteFile) { Delete = deleteFile; Added = path; }
    }

    // Presses the preview's Print button, then closes the preview.
    static void PrintFromPreview(Form f)
    {
        // The preview is expected to have exactly one ToolBar, whose first button is Print.
        var bar = f.Controls.OfType<ToolBar>().Single();
        var click = typeof(ToolBar).GetMethod("OnButtonClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // The click is queued with BeginInvoke so this answer returns first. The print can then
        // open its own dialogs, which the timer only answers once its handler has finished.
        f.BeginInvoke((Action)(() => { click.Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(bar.Buttons[0]) }); f.Close(); }));
    }

    // Runs print and returns the text of the PDF that cups-pdf then writes to $HOME/PDF.
    static string Printed(Action print)
    {
        string dir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
        Directory.CreateDirectory(dir);
        // Only files that appear after this snapshot are taken as the output.
        string[] before = Directory.GetFiles(dir);
        print();
        // Polls up to 150 times, 200 ms apart, which is about 30 seconds.
        for (int i = 0; i < 150; i++, Thread.Sleep(200))
            foreach (string f in Directory.GetFiles(dir).Except(before))
            {
                string s = Encoding.ASCII.GetString(File.ReadAllBytes(f));
                // A file counts as finished only once it ends with %%EOF; a partly written file is
                // skipped and checked again on the next pass.
                if (s.TrimEnd().EndsWith("%%EOF")) { File.Delete(f); return s; }
            }
        throw new TimeoutException("no PDF in " + dir);
    }

    // Whether a cell, in inches, holds dark pixels (its text) on a page image of dpi pixels an inch.
    // Its edges are left out, where JPEG blurs the colours that meet.
    static bool HasText(Bitmap b, RectangleF cell, float dpi)
    {
        // Shrinks the cell by 0.05 inch on each side.
        cell.Inflate(-0.05f, -0.05f);
        for (int x = (int)(cell.Left * dpi); x < cell.Right * dpi; x++)
            for (int y = (int)(cell.Top * dpi); y < cell.Bottom * dpi; y++)
            {
                Color c = b.GetPixel(x, y);
                // Dark means all three channels are below 100, which rules out the red and blue
                // cell backgrounds.
                if (c.R < 100 && c.G < 100 && c.B < 100) return true;
            }
        return false;
    }

    /// <summary>
    /// The \b keeps /Pages tree nodes out of the count.
    /// </summary>
    static int Pages(string pdf) { return Regex.Matches(pdf, @"/Type\s*/Page\b").Count; }

    static string NewDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void LaysOutPages()
    {
        var d = new Doc();
        d.Create();
        // Only the top is set to 50; the -1 values leave the other edges to the page bounds, so
        // this page starts at (10,50).
        d.Pages[1].DefaultBounds = new RectangleF(-1, 50, -1, -1);
        var bmp = new Bitmap(400, 500);
        Graphics g = Graphics.FromImage(bmp);
        g.Clear(Color.White);
        // Bounds of 10,20,300,400 split into two 150-wide columns.
        d.PreparePrintPages(g, new RectangleF(10, 20, 300, 400));
        Assert.Equal(3, d.PrintPages.Count);
        var r = d.PrintPages[0].Items.Select(i => i.Rectangle).ToList();
        // Table, red cell, its text, "x", nested table, "a", blue cell, its text.
        Assert.Equal(8, r.Count);
        // Item 0 is the outer table and fills the whole bounds.
        Assert.Equal(new RectangleF(10, 20, 300, 400), r[0]);
        Assert.Equal(new[] { 10f, 20, 150 }, new[] { r[1].X, r[1].Y, r[1].Width });
        Assert.Equal(new[] { 160f, 20, 150, r[1].Height }, new[] { r[3].X, r[3].Y, r[3].Width, r[3].Height });
        // The nested table takes only the first column, directly below the first row.
        Assert.Equal(new RectangleF(10, r[1].Bottom, 150, r[4].Height), r[4]);
        // Its two cells split 150 into 75 and 75, so the blue one starts at 10 + 75 = 85.
        Assert.Equal(new RectangleF(85, r[4].Y, 75, r[4].Height), r[6]);
        // The first row is the taller one because of its 20-point text.
        Assert.True(r[1].Height > r[4].Height && r[4].Height > 0);
        Assert.Equal(new PointF(10, 50), d.PrintPages[1].Items[0].Rectangle.Location);
        d.PrintPages[0].Print(g);
        Assert.Equal(new[] { Color.Red.ToArgb(), Color.Blue.ToArgb(), Color.White.ToArgb() },
            new[] { bmp.GetPixel(15, 25), bmp.GetPixel(150, (int)r[6].Y + 2), bmp.GetPixel(300, 25) }.Select(c => c.ToArgb()));
        // After ClearPrintPages, which clears the pages' sizes, the layout follows new bounds.
        d.ClearPrintPages();
        // With the sizes cleared, a 600-wide bounds gives 300-wide columns.
        d.PreparePrintPages(g, new RectangleF(0, 0, 600, 400));
        Assert.Equal(300, d.PrintPages[0].Items[1].Rectangle.Width);
    }

    [Fact]
    public void PreviewsDocument()
    {
        var d = new Doc();
        Bitmap page = null;
        float dpi = 0;
        // Create is never called here, so Preview itself must build the pages.
        var seen = Dialogs.Answer(d.Preview, f =>
        {
            f.Refresh();
            // Mono's preview control keeps its page images in page_infos.
            var infos = typeof(PrintPreviewControl).GetField("page_infos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var info = ((PreviewPageInfo[])infos.GetValue(((PrintPreviewDialog)f).PrintPreviewControl))[0];
            page = new Bitmap(info.Image);
            // PhysicalSize is in hundredths of an inch, so multiplying by 100 gives pixels per
            // inch.
            dpi = info.Image.Width * 100f / info.PhysicalSize.Width;
            f.Close();
        });
        Assert.IsAssignableFrom<PrintPreviewDialog>(Assert.Single(seen));
        Assert.Equal(3, d.PrintPages.Count);
        // Item 2 is the text of the red cell.
        Assert.True(HasText(page, d.PrintPages[0].Items[2].Rectangle, dpi));
        // Create runs once, and the next preview prepares the pages again, for the new layout.
        var first = d.PrintPages;
        d.Landscape = true;
        Dialogs.Answer(d.Preview, f => { f.Refresh(); f.Close(); });
        Assert.NotSame(first, d.PrintPages);
        Assert.True(d.PrintPages[0].Items[0].Rectangle.Width > first[0].Items[0].Rectangle.Width);
        // There are still 3 pages after a second preview, so Create did not add them again.
        Assert.Equal(new[] { 3, 3 }, new[] { d.Pages.Count, d.PrintPages.Count });
        first = d.PrintPages;
        d.DirectPrint();
        // Pumps messages every 50 ms, up to 50 times, until DirectPrint has filled PrintPages.
        for (int i = 0; i < 50 && d.PrintPages.Count == 0; i++, Thread.Sleep(50))
            Application.DoEvents();
        // The test expects exactly one preview dialog left open here and closes it.
        Application.OpenForms.OfType<PrintPreviewDialog>().Single().Close();
        Assert.NotSame(first, d.PrintPages);
        Assert.Equal(3, d.PrintPages.Count);
    }

    [Fact]
    public void PrintsChosenPagesOnChosenPrinter()
    {
        var d = new Doc { AskPage = true, ChoosePrinter = true, Landscape = true, Duplex = Duplex.Vertical };
        // The prompt shows this range as "12 - ".
        d.PageRange.Add(new[] { 12, 0 });
        var asked = new List<object>();
        string pdf = Printed(() => Dialogs.Answer(d.Preview, f =>
        {
            var text = f as AskText;
            // The printer choice lists the default printer first.
            if (f is AskItem) asked.Add(f.Controls.OfType<ComboBox>().Single().Items[0]);
            if (text != null) { asked.Add(text.Value); text.Value = "-1, 3-5;12-, "; }
            // Every other form is accepted with OK, so the chosen printer and the typed ranges are
            // used.
            if (f is PrintPreviewDialog) { asked.Add(((PrintPreviewDialog)f).Document.PrinterSettings.Duplex); PrintFromPreview(f); }
            else f.DialogResult = DialogResult.OK;
        }));
        // The order shows the preview appears first, then the printer choice, then the page
        // prompt.
        Assert.Equal(new object[] { Duplex.Vertical, new PrinterSettings().PrinterName, "12 - " }, asked);
        // The text replaces the ranges it was filled from; its blank piece adds none.
        Assert.Equal(new[] { "-1,1", "3,5", "12,-1" }, d.PageRange.Select(r => string.Join(",", r)));
        // Of the three pages only 1 (from -1..1) and 3 (from 3..5) are in range, which makes 2; 12
        // onward matches none.
        Assert.Equal(2, Pages(pdf));
        Match m = Regex.Match(pdf, @"/MediaBox\s*\[0 0 (\d+) (\d+)\]");
        // Landscape makes the MediaBox wider than it is high.
        Assert.True(int.Parse(m.Groups[1].Value) > int.Parse(m.Groups[2].Value), m.Value);
    }

    [Fact]
    public void CancelledChoicePrintsNothing()
    {
        var d = new Doc { ChoosePrinter = true };
        int printed = 0;
        Dialogs.Answer(d.Preview, f =>
        {
            var p = f as PrintPreviewDialog;
            // Cancelling the printer choice must stop printing after Print is pressed.
            if (p == null) f.DialogResult = DialogResult.Cancel;
            else
            {
                // Counts only PrintPage events from a real print, not from preview rendering.
                p.Document.PrintPage += (s, e) => printed += p.Document.PrintController.IsPreview ? 0 : 1;
                PrintFromPreview(f);
            }
        });
        Assert.Equal(0, printed);
    }

    [Fact]
    public void PageRangesAreInclusiveAndOpenEnded()
    {
        var d = new Document();
        // With no ranges, every page is in range.
        Assert.True(d.InRange(7));
        d.PageRange.Add(new[] { 0, 2 });
        d.PageRange.Add(new[] { 5, 5 });
        d.PageRange.Add(new[] { 9, -1 });
        // {0,2} gives 1 and 2, {5,5} gives 5, and {9,-1} gives 9 and everything after it.
        Assert.Equal(new[] { 1, 2, 5, 9, 10, 11 }, Enumerable.Range(1, 11).Where(d.InRange));
    }

    [Fact]
    public void TurnsRotatedPagesOnPaper()
    {
        var d = new Doc();
        d.Create();
        var eng = new PrintEngine(d);
        eng.RotatedPages.Add(2);
        string pdf = Printed(() => Dialogs.Answer(eng.Preview, PrintFromPreview));
        // The turned page goes to paper as a bitmap of the whole page.
        Assert.Equal(3, Pages(pdf));
        // Only the turned page is sent as an image, so there is exactly one image object.
        Assert.Single(Regex.Matches(pdf, @"/Subtype\s*/Image"));
    }

    [Fact]
    public void SavesPagesAsJpeg()
    {
        string dir = NewDir();
        var d = new Doc();
        d.Create();
        var eng = new PrintEngine(d) { PrintToImage = true, ImageSavePath = dir, ImagePrefixe = "pg" };
        Printed(() => Dialogs.Answer(eng.Preview, PrintFromPreview));
        // File names are the prefix, then "_page_", then the 1-based page number.
        Assert.Equal(new[] { "pg_page_1.jpg", "pg_page_2.jpg", "pg_page_3.jpg" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
        // 100 pixels an inch, with the page inside half-inch margins.
        using (var b = new Bitmap(Path.Combine(dir, "pg_page_2.jpg")))
        {
            // At 100 pixels an inch, (300,60) lies just inside the top margin in the red cell, and
            // (20,20) lies in the margin. The G check tells white from red.
            Color red = b.GetPixel(300, 60), margin = b.GetPixel(20, 20);
            Assert.True(red.R > 200 && red.G < 50 && margin.G > 200, red + " " + margin);
            Assert.True(HasText(b, d.PrintPages[1].Items[2].Rectangle, 100));
        }
        Directory.Delete(dir, true);
    }

    [Fact]
    public void AsksWhereToSaveJpeg()
    {
        string dir = NewDir();
        var d = new Doc();
        d.Create();
        // Leaves only the first page.
        d.Pages.RemoveRange(1, 2);
        var eng = new PrintEngine(d) { PrintToImage = true };
        Printed(() => Dialogs.Answer(eng.Preview, f =>
        {
            if (f is PrintPreviewDialog) { PrintFromPreview(f); return; }
            // The exact type check skips ComboBox subclasses; the editable one takes the file
            // name.
            f.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = Path.Combine(dir, "one.jpg");
            f.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
        }));
        // A single page keeps the chosen name.
        Assert.Equal(new[] { "one.jpg" }, Directory.GetFiles(dir).Select(Path.GetFileName));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void HandsPdfToStoredDocument()
    {
        var store = new Stored();
        // The current user supplies the Author name that the store is expected to record.
        DORLAFEN.User.Current = new DORLAFEN.User { Name = "ann" };
        var d = new Doc { Output = Document.PrintOutput.PDFServer, ServerDoc = store };
        try
        {
            // Its PDF printer is missing here: each run shows a message and stops.
            var seen = Dialogs.Answer(d.Preview, f => { if (f is PrintPreviewDialog) PrintFromPreview(f); else f.Close(); });
            Assert.Contains(seen, f => !(f is PrintPreviewDialog));
            // Nothing reaches the store until SendPDF is called.
            Assert.Null(store.Extension);
            d.SendPDF();
            Assert.Equal(new object[] { 3u, "pdf", "ann" }, new object[] { store.PageCount, store.Extension, store.Author });
            byte[] pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF\n");
            // A minimal PDF ending in %%EOF written to PDFPath is enough to be picked up.
            File.WriteAllBytes(d.PDFPath, pdf);
            // Polls up to 50 times, 200 ms apart, until Add has run and the original file has
            // gone.
            for (int i = 0; i < 50 && (store.Added == null || File.Exists(d.PDFPath)); i++)
                Thread.Sleep(200);
            // The file is handed over under its name with "_" added before .pdf, its bytes
            // unchanged, with deleteFile set.
            Assert.Equal(d.PDFPath.Replace(".pdf", "_.pdf"), store.Added);
            Assert.Equal(pdf, File.ReadAllBytes(store.Added));
            Assert.True(store.Delete);
            Assert.False(File.Exists(d.PDFPath));
            File.Delete(store.Added);
        }
        finally { DORLAFEN.User.Current = null; }
    }
}
