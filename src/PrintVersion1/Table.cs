using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PrintVersion1
{
    /// <summary>
    /// What a table holds. The layout gives it Rectangle, in the units of the graphics it prints
    /// on.
    /// </summary>
    public abstract class Item
    {
        /// <summary>
        /// ByContent sizes the item by what it holds; ExtendByParent takes the parent's size.
        /// </summary>
        public enum SizePolicy
        {
            ByContent, ExtendByParent
        }
        public SizePolicy WidthPolicy;
        public SizePolicy HeightPolicy;
        public Style Style = new Style();
        public RectangleF Rectangle;

        /// <summary>
        /// Height the item needs at the given width.
        /// </summary>
        public abstract float MeasureHeight(Graphics gr, float width);

        public abstract List<PreparedPrint.Item> PrintItems(Graphics gr);

        public virtual void ClearSizes() { }
    }

    /// <summary>
    /// Text in a Style, over a background of the style's CellBackColor where one is set.
    /// </summary>
    public class TextItem : Item
    {
        public string Text;

        public TextItem(string text, Style style)
        {
            Text = text;
            Style = style;
        }

        /// <summary>
        /// Measured in pixels on a screen-resolution Graphics of its own, which every GDI+ measures
        /// alike (Mono's ignores PageUnit and the printer's resolution when it measures text), then
        /// turned into gr's page unit by the ratio of the font's heights.
        /// </summary>
        public override float MeasureHeight(Graphics gr, float width)
        {
            using (Font f = Style.Font)
            using (Bitmap bmp = new Bitmap(1, 1))
            using (Graphics screen = Graphics.FromImage(bmp))
            {
                screen.PageUnit = GraphicsUnit.Pixel;
                float pixels = f.GetHeight(screen.DpiY) / f.GetHeight(gr);
                return screen.MeasureString(Text, f, (int)(width * pixels)).Height / pixels;
            }
        }

        public override List<PreparedPrint.Item> PrintItems(Graphics gr)
        {
            List<PreparedPrint.Item> items = new List<PreparedPrint.Item>();
            if (Style.CellBackColor != Color.Empty)
                items.Add(new PreparedPrint.Rect() { Rectangle = Rectangle, backColor_ = Style.CellBackColor });
            items.Add(new PreparedPrint.Text(Text, Style) { Rectangle = Rectangle });
            return items;
        }
    }

    /// <summary>
    /// Rows of items in equal columns across the table's width. Each row is as tall as its
    /// tallest item, and a nested table fills its cell. A page's root table takes the page's
    /// Bounds. Sizes are kept until ClearSizes.
    /// </summary>
    public class Table : Item
    {
        List<List<Item>> rows_ = new List<List<Item>>();
        Page page_;
        bool sized_;

        public Table() { }

        public Table(Page page)
        {
            page_ = page;
        }

        public void AddRow(params Item[] items)
        {
            rows_.Add(items.ToList());
        }

        int Columns { get { return rows_.Count == 0 ? 1 : rows_.Max(r => r.Count); } }

        /// <summary>
        /// A row is as tall as its tallest item at the column width w.
        /// </summary>
        static float RowHeight(Graphics gr, List<Item> row, float w)
        {
            return row.Count == 0 ? 0 : row.Max(it => it.MeasureHeight(gr, w));
        }

        public override float MeasureHeight(Graphics gr, float width)
        {
            float w = width / Columns;
            return rows_.Sum(r => RowHeight(gr, r, w));
        }

        /// <summary>
        /// Lays the rows out in area, which the table fills.
        /// </summary>
        void Layout(Graphics gr, RectangleF area)
        {
            float w = area.Width / Columns;
            float y = area.Top;
            foreach (List<Item> row in rows_)
            {
                float h = RowHeight(gr, row, w);
                for (int i = 0; i < row.Count; i++)
                {
                    row[i].Rectangle = new RectangleF(area.Left + w * i, y, w, h);
                    Table t = row[i] as Table;
                    if (t != null)
                        t.Layout(gr, row[i].Rectangle);
                }
                y += h;
            }
            Rectangle = area;
            sized_ = true;
        }

        /// <summary>
        /// Lays the table out, unless it is sized already, and gives its frame.
        /// </summary>
        public PreparedPrint.Rect PrintRect(Graphics gr)
        {
            if (!sized_)
            {
                RectangleF area = page_ != null ? page_.Bounds : Rectangle;
                if (HeightPolicy != SizePolicy.ExtendByParent)
                    area.Height = MeasureHeight(gr, area.Width);
                Layout(gr, area);
            }
            return new PreparedPrint.Rect() { Rectangle = Rectangle, backColor_ = Style.CellBackColor };
        }

        public List<Item> GetItems(bool recursive)
        {
            List<Item> items = new List<Item>();
            foreach (List<Item> row in rows_)
            {
                foreach (Item it in row)
                {
                    items.Add(it);
                    Table t = it as Table;
                    if (recursive && t != null)
                        items.AddRange(t.GetItems(true));
                }
            }
            return items;
        }

        public override List<PreparedPrint.Item> PrintItems(Graphics gr)
        {
            List<PreparedPrint.Item> items = new List<PreparedPrint.Item>();
            items.Add(PrintRect(gr));
            foreach (Item it in GetItems(false))
                items.AddRange(it.PrintItems(gr));
            return items;
        }

        public override void ClearSizes()
        {
            sized_ = false;
            foreach (Item it in GetItems(false))
                it.ClearSizes();
        }
    }
}
