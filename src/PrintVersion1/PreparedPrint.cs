/*
 * Lays out drawable items in page coordinates, splits them into printer-sized pages and draws each
 * page. Split repeatedly calls TakePage with one running offset. Each call takes the items whose
 * top falls in the next band and moves their rectangles into that page's coordinates. Page.Print
 * draws items grouped by ZOrder. Rect, Img and Text each draw themselves inside their own
 * Rectangle on the given Graphics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Utils;

namespace PrintVersion1
{
    public class PreparedPrint
    {
        public class Page
        {
            /// <summary>
            /// Items are not copied when pages are split: the new pages hold the same objects,
            /// whose rectangles TakePage has moved.
            /// </summary>
            protected List<Item> items_ = new List<Item>();

            public List<Item> Items { get { return items_; } }

            public void AddItem(Item it) { items_.Add(it); }

            /// <summary>
            /// Takes items whose top lies in (begin, cur_end], on the first page any top up to
            /// cur_end. Items are never cut, so a tall item runs past its page. begin is advanced
            /// and items is replaced with what is left.
            /// </summary>
            private static List<Item> TakePage(RectangleF bounds, ref List<Item> items, ref float begin)
            {
                List<Item> remain = new List<Item>();
                List<Item> ret = new List<Item>();

                // The first band also covers the top margin. With Top 0.5 and Height 10, the first
                // page takes tops up to 10.5 and the second takes (10.5, 20.5].
                float cur_end = (begin == 0 ? begin + bounds.Top + bounds.Height : begin + bounds.Height);

                foreach (Item it in items)
                {
                    // On the first page the begin == 0 test also takes items with a negative top,
                    // so nothing above the origin is lost.
                    if ((begin == 0 || it.Rectangle.Top > begin) && (it.Rectangle.Top <= cur_end))
                    {
                        // Later pages shift items by the band start and then down by the top
                        // margin. With begin 10.5 and Top 0.5, an item at 12 lands at 12 - 10.5 +
                        // 0.5 = 2.0. First-page items keep their position.
                        it.Rectangle = new RectangleF(it.Rectangle.X, it.Rectangle.Y - begin + (begin == 0 ? 0.0f : bounds.Top),
                            it.Rectangle.Width, it.Rectangle.Height);
                        ret.Add(it);
                    }
                    else remain.Add(it);
                }
                // The next band starts exactly where this one ended, so an item top is never
                // counted in two bands.
                begin = cur_end;
                items = remain;

                return ret;
            }

            /// <summary>
            /// Produces one Page per band until every item is placed. A band with no item tops
            /// still yields an empty Page, so gaps become blank pages. bounds.Height must be
            /// positive, otherwise begin stops advancing and the loop does not end.
            /// </summary>
            public List<Page> Split(RectangleF bounds)
            {
                List<Page> ret = new List<Page>();
                float cur_pos = 0;
                List<Item> remain = new List<Item>();
                // TakePage replaces this working list through ref, so items_ itself is not shrunk.
                remain.AddRange(items_);

                while (remain.Count > 0)
                {
                    List<Item> nitems = TakePage(bounds, ref remain, ref cur_pos);
                    Page p = new Page();
                    p.items_.AddRange(nitems);
                    ret.Add(p);
                }
                return ret;
            }

            /// <summary>
            /// Draws lower ZOrder values first so that higher ones paint over them. Items that
            /// share a ZOrder keep the order in which they were added.
            /// </summary>
            public void Print(Graphics gr)
            {
                Dictionary<int, List<Item>> zitems = new Dictionary<int, List<Item>>();

                foreach (Item it in Items)
                {
                    if (!zitems.ContainsKey(it.ZOrder)) zitems[it.ZOrder] = new List<Item>();
                    zitems[it.ZOrder].Add(it);
                }

                List<int> keys = zitems.Keys.ToList();
                keys.Sort();

                foreach (int key in keys)
                {
                    foreach (Item it in zitems[key])
                        it.Print(gr);
                }
            }
        }

        public abstract class Item
        {
            protected RectangleF rectangle_ = new RectangleF(0.0f, 0.0f, 0.0f, 0.0f);

            public int ZOrder;

            public abstract void Print(Graphics gr);


            /// <summary>
            /// Virtual so that derived items can adjust placement. TakePage writes through this
            /// setter when it moves items onto a page.
            /// </summary>
            public virtual RectangleF Rectangle { get { return rectangle_; } set { rectangle_ = value; } }
        }


        public class Rect : Item
        {
            /// <summary>
            /// Switches the outer border from a rectangle to an ellipse inscribed in the same
            /// bounds.
            /// </summary>
            public bool ellipceBorder;

            public float outerBorderWidth_;            
            public float bottomBorderWidth_;
            public float leftBorderWidth_;
            public float rightBorderWidth_;
            public float topBorderWidth_;

            /// <summary>
            /// Color.Empty means no fill is painted.
            /// </summary>
            public Color backColor_ = Color.Empty;
            public Color color_ = Color.Black;
                       

            /// <summary>
            /// Paints the fill first, then each side line with its own width, centred on that edge.
            /// The outer border is drawn last, so it lies on top of the side lines.
            /// </summary>
            public override void Print(Graphics gr)
            {
                RectangleF rect = Rectangle;

                if (backColor_ != Color.Empty)
                {
                    using (Brush bck = new SolidBrush(backColor_))
                        gr.FillRectangle(bck, rect);
                }
                if (topBorderWidth_ > 0)
                {
                    using (Pen brd = new Pen(color_, topBorderWidth_))
                        gr.DrawLine(brd, rect.Left, rect.Top, rect.Right, rect.Top);
                }
                if (bottomBorderWidth_ > 0)
                {
                    using (Pen brd = new Pen(color_, bottomBorderWidth_))
                        gr.DrawLine(brd, rect.Left, rect.Bottom, rect.Right, rect.Bottom);
                }
                if (rightBorderWidth_ > 0)
                {
                    using (Pen brd = new Pen(color_, rightBorderWidth_))
                        gr.DrawLine(brd, rect.Right, rect.Bottom, rect.Right, rect.Top);
                }
                if (leftBorderWidth_ > 0)
                {
                    using (Pen brd = new Pen(color_, leftBorderWidth_))
                        gr.DrawLine(brd, rect.Left, rect.Bottom, rect.Left, rect.Top);
                }
                if (outerBorderWidth_ > 0)
                {
                    using (Pen brd = new Pen(color_, outerBorderWidth_))
                        if (this.ellipceBorder)
                            gr.DrawEllipse(brd, rect.X, rect.Y, rect.Width, rect.Height);
                        else
                            gr.DrawRectangle(brd, rect.X, rect.Y, rect.Width, rect.Height);
                }
            }
        }

        public class Img : Item
        {
            public Img(Image img)
            {
                image_ = img;
            }
            Image image_;
            Font font_ = new Font("Arial", 8);

            public override void Print(Graphics gr)
            {
                RectangleF rect = Rectangle;
                RectangleF img_rect = new RectangleF(0, 0, image_.Width, image_.Height);

                // The whole source image, in pixels, is stretched to fill the item rectangle, so
                // its aspect ratio follows the rectangle.
                gr.DrawImage(image_, rect, img_rect, GraphicsUnit.Pixel);
            }
        }

        public class Text : Item
        {
            string text_ = "";
            Font font_ = new Font("Arial", 8);
            public StringFormat Format = new StringFormat();
            Color color_ = Color.Black;
            public bool AdjustFont = false;

            public Text(string text, Style style)
            {
                text_ = text;
                this.font_ = style.Font;
                color_ = style.ForeColor;

                // Any other alignment keeps the StringFormat default of near (left) alignment.
                if (style.Align == Style.GAlignment.Center)
                    Format.Alignment = StringAlignment.Center;
                else
                    if (style.Align == Style.GAlignment.Right)
                        Format.Alignment = StringAlignment.Far;

            }

            public override void Print(Graphics gr)
            {
                RectangleF rect = Rectangle;

                if (AdjustFont)
                {
                    SizeF fin_size;
                    // The returned font replaces font_, so later calls start from the adjusted
                    // font.
                    this.font_ = Primitive.AppropriateFont(gr, Format, new Size((int)rect.Width, (int)rect.Height),
                        this.text_, this.font_, out fin_size);
                }

                Pen clr = new Pen(color_);
                // Drawn in pixels, where Mono's GDI+ places text whatever the PageUnit.
                float pixels = font_.GetHeight(gr.DpiY) / font_.GetHeight(gr);
                GraphicsUnit unit = gr.PageUnit;
                gr.PageUnit = GraphicsUnit.Pixel;
                gr.DrawString(text_, font_, clr.Brush, new RectangleF(rect.X * pixels, rect.Y * pixels, rect.Width * pixels, rect.Height * pixels), Format);
                // Restores the caller's unit, since later items draw in that unit.
                gr.PageUnit = unit;
                clr.Dispose();
            }
        }
    }
}
