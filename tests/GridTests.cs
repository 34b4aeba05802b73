/*
 * Tests TextDrawUnit.Draw, which paints one DataGridView cell as a row of coloured segments, and
 * the HasFlag extension on DataGridViewElementStates. The grid is put on a shown form so it has
 * real cell bounds; it is then rendered with DrawToBitmap and sampled relative to the cell's
 * display rectangle.
 */
using System.Drawing;
using System.Windows.Forms;
using UI;
using Xunit;

public class GridTests
{
    [Fact]
    public void PaintsCellInColouredSegments()
    {
        // With a 240-pixel cell, the samples at 40, 120 and 200 expect three equal segments of 80
        // pixels each.
        var units = new[] { new TextDrawUnit { BackColor = Color.Red },
            new TextDrawUnit { BackColor = Color.Lime, ForeColor = Color.Blue, Text = "WW" },
            new TextDrawUnit { BackColor = Color.Yellow, LeftBorder = new DrawBorder(Color.Black, 4) } };
        using (var f = new Form { ClientSize = new Size(300, 100) })
        {
            var g = new DataGridView { Dock = DockStyle.Fill, RowHeadersVisible = false, ColumnHeadersVisible = false, AllowUserToAddRows = false };
            g.Columns.Add("a", "a");
            g.Columns[0].Width = 240;
            g.Rows.Add("x");
            g.Rows[0].Height = 40;
            // Only cell (0,0) is custom painted; every other cell keeps the grid's default
            // painting.
            g.CellPainting += (s, e) => { if (e.RowIndex == 0 && e.ColumnIndex == 0) TextDrawUnit.Draw(e, units, new Font("Arial", 14)); };
            f.Controls.Add(g);
            f.Show();
            Rectangle cb = g.GetCellDisplayRectangle(0, 0, false);
            var bmp = new Bitmap(g.Width, g.Height);
            // The first cell is selected by default, and its highlight frame would spoil the
            // colour samples.
            g.ClearSelection();
            g.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
            int y = cb.Y + 5;
            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(cb.X + 40, y).ToArgb());
            Assert.Equal(Color.Lime.ToArgb(), bmp.GetPixel(cb.X + 120, y).ToArgb());
            Assert.Equal(Color.Yellow.ToArgb(), bmp.GetPixel(cb.X + 200, y).ToArgb());
            // The third segment starts at x 160, and its 4-pixel black left border covers
            // 160..163, so x 162 falls inside it.
            Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(cb.X + 162, y).ToArgb());
            int blue = 0;
            // Counts the blue text pixels over the full height of the middle segment.
            for (int x = cb.X + 80; x < cb.X + 160; x++)
                for (int yy = cb.Y; yy < cb.Bottom; yy++)
                    if (bmp.GetPixel(x, yy).ToArgb() == Color.Blue.ToArgb()) blue++;
            Assert.True(blue > 20, "text pixels: " + blue);
            // A selected cell gets a frame in the highlight colour.
            g.Rows[0].Cells[0].Selected = true;
            g.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
            // The highlight frame is expected 2 pixels in from the cell's left edge.
            Assert.Equal(SystemColors.Highlight.ToArgb(), bmp.GetPixel(cb.X + 2, cb.Y + 20).ToArgb());
        }
    }

    [Fact]
    public void HasFlagMatchesAnyBit()
    {
        var s = DataGridViewElementStates.Selected | DataGridViewElementStates.Visible;
        Assert.True(DataGridViewElementStatesExt.HasFlag(s, DataGridViewElementStates.Visible));
        // A match on any shared bit counts, whichever argument holds the extra flags.
        Assert.True(DataGridViewElementStatesExt.HasFlag(DataGridViewElementStates.Visible, s));
        // Here the two values share no bit, so the result is false.
        Assert.False(DataGridViewElementStatesExt.HasFlag(s, DataGridViewElementStates.Frozen | DataGridViewElementStates.ReadOnly));
    }
}
