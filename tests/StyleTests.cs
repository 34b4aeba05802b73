/*
 * Tests Style, which parses "key:value" pairs separated by semicolons and derives new styles
 * through fluent members and the + operator. Each derivation returns a new Style and leaves its
 * source unchanged. The last test covers alignment words and the strings ApplyStyle ignores.
 */
using System.Drawing;
using PrintVersion1;
using Xunit;

public class StyleTests
{
    [Fact]
    public void BuildsTextStyles()
    {
        // The empty piece between ";;" is skipped, and fontStyle takes a comma list whose names
        // are matched regardless of case.
        var s = new Style("fontSize:12;;align:right;fontStyle:Bold,italic;fontFamily:Arial;fontColor:Blue");
        Assert.Equal(new object[] { 12f, Style.GAlignment.Right, FontStyle.Bold | FontStyle.Italic, Color.Blue },
            new object[] { s.FontSize, s.Align, s.FontStyle, s.ForeColor });
        using (Font f = s.Font)
            Assert.Equal(new object[] { 12f, FontStyle.Bold | FontStyle.Italic }, new object[] { f.Size, f.Style });
        var b = new Style();
        // Resize adds to the size, so the base 10 becomes 12.
        var d = b.Bold.Center.VCenter.BackColor(Color.Red).Resize(2);
        Assert.Equal(new object[] { FontStyle.Bold, Style.GAlignment.Center, Style.VAlignment.Center, Color.Red, 12f },
            new object[] { d.FontStyle, d.Align, d.VAlign, d.CellBackColor, d.FontSize });
        Assert.Equal(new object[] { FontStyle.Italic, Style.GAlignment.Left, 7f }, new object[] { d.Italic.FontStyle, d.Left.Align, d.Size(7).FontSize });
        // Deriving never changes the base.
        Assert.Equal(new object[] { FontStyle.Regular, Style.GAlignment.Left, Style.VAlignment.Top, Color.Empty, 10f, Color.Black, "Tahoma" },
            new object[] { b.FontStyle, b.Align, b.VAlign, b.CellBackColor, b.FontSize, b.ForeColor, b.FontFamilyName });
        // Later parts win: fontSize 8 replaces 12, "far" sets Right, and Bold is kept from d.
        var sum = d + new Style("fontSize:8") + "align:far";
        Assert.Equal(new object[] { 8f, Style.GAlignment.Right, FontStyle.Bold }, new object[] { sum.FontSize, sum.Align, sum.FontStyle });
        Assert.Equal(12f, d.FontSize);
        // A colour without a name keeps its exact ARGB value.
        Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), b.BackColor(Color.FromArgb(1, 2, 3)).CellBackColor.ToArgb());
    }

    [Fact]
    public void ParsesAlignmentWords()
    {
        Assert.Equal(Style.GAlignment.Left, new Style("align:near").Align);
        Assert.Equal(Style.GAlignment.Left, new Style("align:middle").Align);
        // far maps to Bottom and near to Top.
        Assert.Equal(Style.VAlignment.Bottom, new Style("valign:far").VAlign);
        Assert.Equal(Style.VAlignment.Top, new Style("valign:near").VAlign);
        var s = new Style("align:center");
        // Null and blank strings change nothing.
        s.ApplyStyle((string)null);
        s.ApplyStyle("  ");
        // Keys are matched by case, so "Align" is not applied and the alignment stays Center.
        s.ApplyStyle("Align:right");
        Assert.Equal(Style.GAlignment.Center, s.Align);
    }
}
