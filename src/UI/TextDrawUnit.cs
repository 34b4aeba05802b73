/*
 * Custom-paints a DataGridView cell split into equal-width columns, one per TextDrawUnit. Each
 * column gets its own background, centred text and optional left or right border. Columns are
 * divided by thin gray lines. A selection frame and the grid's own border are then drawn, and the
 * event is marked handled so the default cell painting is skipped.
 */
using System.Drawing;
using System.Windows.Forms;

namespace UI
{
    public class TextDrawUnit
    {
        public Color BackColor = Color.White;
        public Color ForeColor = Color.Black;
        public DrawBorder LeftBorder, RightBorder;
        public string Text = "";

        public static void Draw(DataGridViewCellPaintingEventArgs e, TextDrawUnit[] units, Font f)
        {
            DataGridViewPaintParts pp = DataGridViewPaintParts.Background | DataGridViewPaintParts.ErrorIcon |
                                        DataGridViewPaintParts.Focus | DataGridViewPaintParts.SelectionBackground;
            // Lets the grid paint its background, error icon, focus and selection first. Content
            // and border are left for the code below.
            e.Paint(e.CellBounds, pp);

            RectangleF cb = e.CellBounds;

            Graphics gr = e.Graphics;

            // A 90-pixel cell with three units gives three columns of 30 pixels.
            float w = cb.Width / units.Length;

            RectangleF[] rects = new RectangleF[units.Length];

            bool selected = e.State.HasFlag(DataGridViewElementStates.Selected);

            for (int i = 0; i < units.Length; i++)
            {
                rects[i] = new RectangleF(cb.X + w * i, cb.Y, w, cb.Height);


                string text = units[i].Text;

                Pen back = new Pen(units[i].BackColor);
                Pen fore = new Pen(units[i].ForeColor);

                gr.FillRectangle(back.Brush, rects[i]);
                SizeF size = gr.MeasureString(text, f);

                // Centres the measured text in its column. Text 20 px tall in a 30 px row starts 5
                // px below the column top.
                float cliptop = rects[i].Y + (rects[i].Height - size.Height) / 2;
                float clipleft = rects[i].X + (rects[i].Width - size.Width) / 2;
                gr.DrawString(text, f, fore.Brush, new RectangleF(clipleft, cliptop, size.Width, size.Height));
                back.Dispose();
                fore.Dispose();

                // Each column after the first gets a gray divider on its left edge.
                if (i > 0)
                    gr.DrawLine(new Pen(Brushes.Gray, 0.01f), rects[i].X, rects[i].Y, rects[i].X, rects[i].Bottom);

                // Shifting by half the pen width keeps a wide line inside its own column, since
                // lines are centred on their coordinates.
                if (units[i].LeftBorder != null)
                    gr.DrawLine(new Pen(units[i].LeftBorder.Color, units[i].LeftBorder.Width),
                        rects[i].X + units[i].LeftBorder.Width / 2, rects[i].Y,
                        rects[i].X + units[i].LeftBorder.Width / 2, rects[i].Bottom);

                if (units[i].RightBorder != null)
                    gr.DrawLine(new Pen(units[i].RightBorder.Color, units[i].RightBorder.Width),
                        rects[i].Right - units[i].RightBorder.Width / 2, rects[i].Y,
                        rects[i].Right - units[i].RightBorder.Width / 2, rects[i].Bottom);

            }

            if (selected)
                gr.DrawRectangle(new Pen(SystemColors.Highlight, 3), e.CellBounds.Left + 1,
                    e.CellBounds.Top + 1, e.CellBounds.Width - 3, e.CellBounds.Height - 3);

            // The grid border is painted last, so it lies over the column contents.
            e.Paint(e.CellBounds, DataGridViewPaintParts.Border);
            e.Handled = true;
        }
    }

    public class DrawBorder
    {
        /// <summary>
        /// Pen width in the Graphics' current unit. Draw offsets the line by half of it.
        /// </summary>
        public float Width;
        public Color Color = Color.Transparent;
        public DrawBorder(Color clr, float w = 0.01f)
        {
            this.Width = w;
            this.Color = clr;
        }
    }
}
