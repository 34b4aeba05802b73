/*
 * Tests drawing onto in-memory bitmaps: splitting a PreparedPrint page into bands and printing
 * each band, fitting and wrapping AdjustedText, choosing Primitive fonts, and drawing primitives.
 * The helpers build a white 200 by 200 canvas or a two-colour 20 by 10 image, read one pixel as
 * ARGB, or find the box of all non-white pixels. Each test draws something, then samples pixels at
 * coordinates worked out from the layout it set up.
 */
using System;
using System.Drawing;
using System.Linq;
using PrintVersion1;
using Xunit;

public class DrawTests
{
    /// <summary>
    /// The caller gets both the bitmap and its Graphics and is left to dispose them. The white fill
    /// is what lets Ink treat every non-white pixel as drawn.
    /// </summary>
    static Bitmap Canvas(out Graphics g)
    {
        var b = new Bitmap(200, 200);
        g = Graphics.FromImage(b);
        g.Clear(Color.White);
        return b;
    }

    // 20 x 10, lime on the left half and right on the right.
    static Bitmap Img(Color right)
    {
        var b = new Bitmap(20, 10);
        using (Graphics g = Graphics.FromImage(b))
        {
            g.Clear(Color.Lime);
            g.FillRectangle(new SolidBrush(right), 10, 0, 10, 10);
        }
        return b;
    }

    static int Argb(Bitmap b, int x, int y) { return b.GetPixel(x, y).ToArgb(); }

    // Bounds of the pixels that are not white, as (left, top, right, bottom).
    static int[] Ink(Bitmap b)
    {
        // Visits every pixel column by column. If nothing has been drawn the list is empty, and
        // Min throws InvalidOperationException, so callers must draw before asking for bounds.
        var p = (from x in Enumerable.Range(0, b.Width) from y in Enumerable.Range(0, b.Height)
                 where b.GetPixel(x, y).ToArgb() != Color.White.ToArgb() select new[] { x, y }).ToList();
        return new[] { p.Min(q => q[0]), p.Min(q => q[1]), p.Max(q => q[0]), p.Max(q => q[1]) };
    }

    [Fact]
    public void SplitsAndDrawsPreparedPages()
    {
        var img = Img(Color.Yellow);
        var page = new PreparedPrint.Page();
        // The red rectangle spans 10..60 by 20..70 and the blue one 30..80 by 40..90, so the two
        // overlap in 30..60 by 40..70.
        page.AddItem(new PreparedPrint.Rect { Rectangle = new RectangleF(10, 20, 50, 50), backColor_ = Color.Red, ZOrder = 1 });
        page.AddItem(new PreparedPrint.Rect { Rectangle = new RectangleF(30, 40, 50, 50), backColor_ = Color.Blue, topBorderWidth_ = 4 });
        // The image sits at y 150 and the right-aligned green text at y 200, both below the first
        // band.
        page.AddItem(new PreparedPrint.Img(img) { Rectangle = new RectangleF(100, 150, 80, 40) });
        page.AddItem(new PreparedPrint.Text("III", new Style("fontColor:Green;fontSize:20").Right) { Rectangle = new RectangleF(0, 200, 200, 30) });
        // The first band runs from 0 to 110 (top 10 plus height 100) and the next from 110 to 210.
        // Items go to the band that holds their top: 20 and 40 fall in the first, 150 and 200 in
        // the second.
        var pages = page.Split(new RectangleF(0, 10, 200, 100));
        Assert.Equal(new[] { 2, 2 }, pages.Select(p => p.Items.Count));
        Graphics g;
        Bitmap b = Canvas(out g);
        // Items in the first band keep their coordinates, so the red rectangle is still at 10,20.
        pages[0].Print(g);
        // Red has the higher ZOrder, so it covers blue where they overlap.
        Assert.Equal(new[] { Color.Red.ToArgb(), Color.Red.ToArgb(), Color.Blue.ToArgb(), Color.Black.ToArgb() },
            new[] { Argb(b, 20, 30), Argb(b, 50, 60), Argb(b, 70, 80), Argb(b, 70, 40) });
        b = Canvas(out g);
        pages[1].Print(g);
        // The second band starts at 110 and is moved down by the top margin: 150 becomes 50.
        Assert.Equal(new[] { Color.Lime.ToArgb(), Color.Yellow.ToArgb(), Color.White.ToArgb() },
            new[] { Argb(b, 120, 70), Argb(b, 160, 70), Argb(b, 120, 45) });
        // The text box moves from 200 to 100 in the same way, so this 35-pixel strip starting at
        // 95 holds the whole of it.
        Bitmap text = b.Clone(new Rectangle(0, 95, 200, 35), b.PixelFormat);
        Assert.True(Ink(text)[0] > 100, "right aligned: " + Ink(text)[0]);
        // Row 15 of the strip is y 110, inside the text. The colour test accepts any greenish
        // pixel because anti-aliasing blends the text with white.
        Assert.Contains(Enumerable.Range(100, 100).Select(x => text.GetPixel(x, 15)), c => c.G > 100 && c.R < 60 && c.B < 60);
    }

    [Fact]
    public void SplitCutsByBands()
    {
        var page = new PreparedPrint.Page();
        // Four rectangles, each 20 high, with tops 0, 5, 12 and 35.
        foreach (float top in new[] { 0f, 5, 12, 35 })
            page.AddItem(new PreparedPrint.Rect { Rectangle = new RectangleF(0, top, 1, 20) });
        // The bands are 10 high and the margin top is 0.5, so a band ends at 10.5 + 10k.
        var pages = page.Split(new RectangleF(0, 0.5f, 8, 10));
        // Bands: [0, 10.5], (10.5, 20.5], (20.5, 30.5] left blank, (30.5, 40.5].
        Assert.Equal(new[] { 2, 1, 0, 1 }, pages.Select(p => p.Items.Count));
        // Tops in later bands become top minus band start plus 0.5: 12 becomes 2 and 35 becomes 5.
        // Tops 0 and 5 stay as they are.
        Assert.Equal(new[] { 0f, 5, 2, 5 }, pages.SelectMany(p => p.Items).Select(i => i.Rectangle.Top));
        // A page with no items yields no pages at all, not a single empty one.
        Assert.Empty(new PreparedPrint.Page().Split(new RectangleF(0, 0, 8, 10)));
    }

    [Fact]
    public void FitsTextIntoBox()
    {
        Graphics g;
        Bitmap b = Canvas(out g);
        var box = new RectangleF(20, 30, 160, 100);
        // The box covers x 20..180 and y 30..130.
        AdjustedText.Draw(g, "fit these words into the box", new StringFormat(), box, Brushes.Black, FontFamily.GenericSansSerif);
        int[] ink = Ink(b);
        // All ink must stay strictly inside the box.
        Assert.True(ink[0] >= 20 && ink[1] >= 30 && ink[2] < 180 && ink[3] < 130, string.Join(",", ink));
        // The text must fill at least 120 of the 160 pixels of width or 70 of the 100 of height,
        // so the font was grown to fit and not left small.
        Assert.True(ink[2] - ink[0] > 120 || ink[3] - ink[1] > 70, string.Join(",", ink));
    }

    [Fact]
    public void AdjustsToLargestFittingSize()
    {
        Graphics g;
        Canvas(out g);
        var a = new AdjustedText("one two three four", FontFamily.GenericSansSerif);
        a.Adjust(g, 150, 80);
        Assert.True(a.Width < 150 && a.Height < 80);
        Assert.True(a.Lines.Length > 1);
        // CheckTextInBox returns 1 at 0.1 points above the chosen size, so Adjust stopped at a
        // size where one more step would overflow.
        Assert.Equal(1, AdjustedText.CheckTextInBox(g, "one two three four", new Font(a.family_, a.font_.Size + 0.1f), 150, 80));
        // A text that fits at maxSize keeps it.
        a = new AdjustedText("one", FontFamily.GenericSansSerif, 9);
        a.Adjust(g, 150, 80);
        Assert.Equal(9f, a.font_.Size);
        // A box that nothing fits gets the smallest size.
        a.Adjust(g, 0, 0);
        Assert.True(a.font_.Size > 0);
        var f = new Font("Arial", 10);
        SizeF s = g.MeasureString("ab cd", f);
        // -1 means the text fits with room to spare: here the box is twice the text's width and
        // 1.5 times its height.
        Assert.Equal(-1, AdjustedText.CheckTextInBox(g, "ab cd", f, s.Width * 2, s.Height * 1.5f));
        // A box exactly as high as the measured line also gives 1, the same answer as the
        // oversized font above.
        Assert.Equal(1, AdjustedText.CheckTextInBox(g, "ab", f, 1000, g.MeasureString("ab", f).Height));
    }

    [Fact]
    public void WrapsWords()
    {
        Graphics g;
        Canvas(out g);
        var f = new Font("Arial", 10);
        // Runs of spaces collapse to one, and the blank line between the two newlines is dropped.
        Assert.Equal(new[] { "aa bb", "cc dd" }, AdjustedText.Split(g, "aa   bb\n\ncc dd", f, 1000));
        float w = g.MeasureString("x", f).Width * 3;
        // A word wider than the line width stays whole on its own line. Lines are trimmed before
        // comparing because the wrap can leave spaces at their ends.
        Assert.Equal(new[] { "x", "wwwwwwww", "y" }, AdjustedText.Split(g, "x wwwwwwww y", f, w).Select(l => l.Trim()));
    }

    [Fact]
    public void PicksFontForBox()
    {
        Graphics g;
        Canvas(out g);
        var f = new Font("Arial", 10, FontStyle.Bold);
        SizeF s = g.MeasureString("word", f);
        SizeF ext;
        // Half the width and a quarter of the height: scaled by the width.
        Font f2 = Primitive.AppropriateFont(g, new StringFormat(), new Size((int)(s.Width * 2), (int)(s.Height * 4)), "word", f, out ext);
        Assert.InRange(f2.Size, 19f, 21f);
        Assert.True(f2.Bold);
        // Wrapped to two lines, too tall: shrinks until the text fits on one.
        s = g.MeasureString("ab cd", f);
        // At 80% of the width "ab cd" wraps to two lines, which need twice the height but get only
        // 1.4 times.
        var box = new Size((int)(s.Width * 0.8), (int)(s.Height * 1.4));
        f2 = Primitive.AppropriateFont(g, new StringFormat(), box, "ab cd", f, out ext);
        // The shrunk font must keep Bold, and the measured extent it returns must fit under the
        // box height.
        Assert.True(f2.Size < 10 && f2.Bold && ext.Height < box.Height, f2 + " " + ext);
    }

    [Fact]
    public void DrawsPrimitives()
    {
        Graphics g;
        Bitmap b = Canvas(out g);
        var img = Img(Color.Lime);
        // The PointF scales the rectangle by 2, so 5..25 becomes 10..50, with a black 2-pixel
        // border around the red fill.
        new Primitive(Primitive.Types.Rectangle) { Rect = new Rectangle(5, 5, 20, 20), Fill = Color.Red, Border = 2 }.Draw(g, new PointF(2, 2));
        // Scaled by 2 the image box is 0..100 by 60..160. A 2:1 image kept in shape is 100 by 50
        // and fills y 60..110, so y 85 is lime and y 115 is white.
        new Primitive(Primitive.Types.Image) { Rect = new Rectangle(0, 30, 50, 50), Image = img, AdjustImage = true }.Draw(g, new PointF(2, 2));
        // A 40 by 20 box with AdjustFont set, drawn at scale 1.
        var t = new Primitive(Primitive.Types.Text) { Rect = new Rectangle(60, 0, 40, 20), Text = "Hi", AdjustFont = true, XCentralize = true };
        t.Draw(g, new PointF(1, 1));
        // Scaled by 2: the rectangle spans 10..50 with its border on top of the fill.
        Assert.Equal(new[] { Color.Red.ToArgb(), Color.Black.ToArgb(), Color.Black.ToArgb(), Color.White.ToArgb() },
            new[] { Argb(b, 30, 30), Argb(b, 10, 30), Argb(b, 50, 30), Argb(b, 30, 53) });
        // A 2:1 image keeps its shape: 100 wide and 50 high.
        Assert.Equal(new[] { Color.Lime.ToArgb(), Color.White.ToArgb() }, new[] { Argb(b, 50, 85), Argb(b, 50, 115) });
        // AdjustFont grows "Hi" past a 10-point size to fill the box.
        Assert.True(t.Font.Size > 10);
    }
}
