/*
 * Builds printable documents. Style turns a semicolon-separated key:value string into alignment,
 * font and color settings. AdjustedText searches for the largest font that lets wrapped text fit a
 * box, then draws it line by line, and Primitive draws one scaled rectangle, text or image. A
 * Document subclass adds pages in Create, which Preview and DirectPrint run once before handing
 * the document to a new PrintEngine; PreparePrintPages then turns each Page's table into a cached
 * list of prepared pages until ClearPrintPages resets it. SendPDF starts a thread that waits for
 * the PDF named after PDFUID, copies it and passes the copy to ServerDoc.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace PrintVersion1
{
    #region value types

    /// <summary>
    /// Wraps one float that is set at construction and exposed read-only through Value.
    /// </summary>
    public class FloatEx
    {
        float value_;
        public float Value { get { return value_; } }
        public FloatEx(float v) { value_ = v; }
    }
    /// <summary>
    /// Holds settings as a string map under keys such as align, valign, fontStyle, fontSize,
    /// fontFamily, cellBackColor and fontColor, and each typed getter parses its key or falls back
    /// to a default. The fluent members (Right, Bold, Size, BackColor and the like) change a copy
    /// and leave the style they are called on as it was, so baseStyle.Bold.Right yields a new style
    /// while baseStyle keeps its settings.
    /// </summary>
    public class Style
    {
        public enum GAlignment
        {
            Left, Right, Center
        }
        public enum VAlignment
        {
            Top, Bottom, Center
        }
        /// <summary>
        /// Keys are case-sensitive, and a later write to a key replaces the earlier value.
        /// </summary>
        Dictionary<string, string> values_ = new Dictionary<string, string>();
        public Style()
            : base()
        {

        }
        public Style(string style)
        {
            ApplyStyle(style);
        }
        public Style(Style style)
        {
            ApplyStyle(style);
        }
        /// <summary>
        /// Writes the valign key directly because VAlign has no setter; the VAlign getter then
        /// reads it back as Center.
        /// </summary>
        public Style VCenter
        {
            get
            {
                Style s = new Style(this);
                s.values_["valign"] = "center";
                return s;
            }
        }
        public Style Right
        {
            get
            {
                Style s = new Style(this);
                s.Align = GAlignment.Right;
                return s;
            }

        }
        public Style Left
        {
            get
            {
                Style s = new Style(this);
                s.Align = GAlignment.Left;
                return s;
            }

        }
        public Style Center
        {
            get
            {
                Style s = new Style(this);
                s.Align = GAlignment.Center;
                return s;
            }
        }
        public Style Bold
        {
            get
            {
                Style s = new Style(this);
                s.FontStyle = System.Drawing.FontStyle.Bold;
                return s;
            }

        }
        public Style Italic
        {
            get
            {
                Style s = new Style(this);
                s.FontStyle = System.Drawing.FontStyle.Italic;
                return s;
            }
        }
        public Style BackColor(System.Drawing.Color clr)
        {
            Style s = new Style(this);
            s.CellBackColor = clr;
            return s;
        }
        /// <summary>
        /// Adds to the current size rather than replacing it: with no fontSize set, Resize(2) gives
        /// 10 + 2 = 12, and a negative argument shrinks the font.
        /// </summary>
        public Style Resize(float size)
        {
            Style s = new Style(this);
            s.FontSize += size;
            return s;
        }
        public Style Size(float size)
        {
            Style s = new Style(this);
            s.FontSize = size;
            return s;
        }
        public GAlignment Align
        {
            get
            {
                // A missing key and an unrecognised value both give Left; "far" and "near" are
                // accepted as synonyms for right and left.
                GAlignment a = GAlignment.Left;
                if (values_.ContainsKey("align"))
                {
                    switch (values_["align"])
                    {
                        case "far":
                        case "right": a = GAlignment.Right; break;
                        case "near":
                        case "left": a = GAlignment.Left; break;
                        case "center": a = GAlignment.Center; break;
                    }
                }
                return a;
            }
            set
            {
                // Stores the lower-case word that the getter recognises, so a value written here
                // reads back unchanged.
                if (value == GAlignment.Center)
                    values_["align"] = "center";

                if (value == GAlignment.Left)
                    values_["align"] = "left";

                if (value == GAlignment.Right)
                    values_["align"] = "right";
            }
        }
        public VAlignment VAlign
        {
            get
            {
                // As with Align, an absent or unknown valign yields Top, and far/near map to
                // bottom/top.
                VAlignment a = VAlignment.Top;
                if (values_.ContainsKey("valign"))
                {
                    switch (values_["valign"])
                    {
                        case "far":
                        case "bottom": a = VAlignment.Bottom; break;
                        case "near":
                        case "top": a = VAlignment.Top; break;
                        case "center": a = VAlignment.Center; break;
                    }
                }
                return a;
            }
        }

        #region operators
        /// <summary>
        /// Copies s1 and overlays every key of s2, so on a key present in both the right operand
        /// wins: align:left + align:right gives Right.
        /// </summary>
        public static Style operator +(Style s1, Style s2)
        {
            Style s = new Style(s1);
            s.ApplyStyle(s2);
            return s;
        }

        /// <summary>
        /// The string operand is parsed as in ApplyStyle(string), e.g. style +
        /// "fontSize:12;valign:center".
        /// </summary>
        public static Style operator +(Style s1, string s2)
        {
            Style s = new Style(s1);
            s.ApplyStyle(s2);
            return s;
        }
        #endregion

        public void ApplyStyle(string style)
        {
            // Null and whitespace-only input leave the map unchanged.
            style = (style == null) ? "" : style.Trim();
            if (style != null && style.Length > 0)
            {
                // Empty entries from doubled or trailing semicolons are dropped, but keys and
                // values are not trimmed, so "align: right" stores " right", which the Align
                // getter does not match and reads as Left.
                string[] values = style.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string v in values)
                {
                    string[] pair = v.Split(new char[] { ':' });
                    // The key is the text before the first colon and the value the text between
                    // the first and second colon.
                    values_[pair[0]] = pair[1];
                }
            }
        }

        /// <summary>
        /// Copies every key of the other style into this one, overwriting shared keys; the copy
        /// constructor clones a style this way.
        /// </summary>
        public void ApplyStyle(Style style)
        {
            foreach (string k in style.values_.Keys)
            {
                values_[k] = style.values_[k];
            }
        }
        public System.Drawing.FontStyle FontStyle
        {
            get
            {
                System.Drawing.FontStyle s = System.Drawing.FontStyle.Regular;
                if (values_.ContainsKey("fontStyle"))
                {
                    // The stored value may list several styles separated by commas, in any letter
                    // case, e.g. "Bold,Italic" gives Bold | Italic; unknown words are ignored.
                    string[] styles = values_["fontStyle"].ToLower().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string st in styles)
                    {
                        switch (st)
                        {
                            case "bold": s |= System.Drawing.FontStyle.Bold; break;
                            case "italic": s |= System.Drawing.FontStyle.Italic; break;
                        }
                    }
                }
                return s;
            }
            // Only the exact values Bold and Italic are written, each replacing the whole
            // fontStyle entry, so setting Bold and then Italic leaves only italic; a comma list
            // has to come through ApplyStyle.
            set
            {
                if (value == System.Drawing.FontStyle.Bold)
                    values_["fontStyle"] = "bold";

                if (value == System.Drawing.FontStyle.Italic)
                    values_["fontStyle"] = "italic";
            }
        }
        public string FontFamilyName
        {
            get
            {
                // Font uses Tahoma and the size default of 10 when the style names no family or
                // size.
                string family = "Tahoma";
                if (values_.ContainsKey("fontFamily"))
                {
                    family = values_["fontFamily"];
                }
                return family;
            }
        }
        public float FontSize
        {
            get
            {
                float size = 10;
                if (values_.ContainsKey("fontSize"))
                {
                    size = Convert.ToSingle(values_["fontSize"]);
                }
                return size;
            }
            set
            {
                // The value is written with float.ToString and read back with Convert.ToSingle,
                // both under the current culture.
                values_["fontSize"] = value.ToString();
            }
        }
        public System.Drawing.Color CellBackColor
        {
            get
            {
                // Color.Empty marks that no cell background was set.
                System.Drawing.Color c = System.Drawing.Color.Empty;
                if (values_.ContainsKey("cellBackColor"))
                {
                    c = System.Drawing.ColorTranslator.FromHtml(values_["cellBackColor"]);
                }
                return c;
            }
            set
            {
                // Stored as an HTML color string so that the getter's ColorTranslator.FromHtml
                // reads it back.
                values_["cellBackColor"] = System.Drawing.ColorTranslator.ToHtml(value);
            }
        }
        public System.Drawing.Color ForeColor
        {
            get
            {
                System.Drawing.Color c = System.Drawing.Color.Black;
                if (values_.ContainsKey("fontColor"))
                {
                    // fontColor is looked up as a color name such as Red, not as an HTML code the
                    // way cellBackColor is.
                    c = System.Drawing.Color.FromName(values_["fontColor"]);
                }
                return c;
            }
        }
        /// <summary>
        /// Builds a new Font on every read from the family, size and style getters.
        /// </summary>
        public Font Font { get { return new Font(FontFamilyName, FontSize, FontStyle); } }
    }
    #endregion

    #region helpers functions
    /// <summary>
    /// Fits text into a box: Adjust picks a font size, wraps the text to the box width and records
    /// Lines, Width and Height, then the instance Draw paints those lines. The static Draw does
    /// both steps for a single call.
    /// </summary>
    public class AdjustedText
    {
        public string[] Lines;
        public float Width;
        public float Height;

        public FontFamily family_;
        float size_;
        public Font font_;
        string text_;
        float maxSize_;

        /// <summary>
        /// Returns -1 when the wrapped text is strictly smaller than the box in both dimensions and
        /// 1 otherwise, so text exactly as tall as the box counts as not fitting; Adjust's search
        /// relies on this sign.
        /// </summary>
        public static int CheckTextInBox(Graphics gr, string s, Font f, float width, float height)
        {
            SizeF size = Measure(Split(gr, s, f, width), gr, f);
            if (size.Width < width && size.Height < height)
                return -1;
            return 1;
        }

        /// <summary>
        /// Greedy word wrap: the text is broken at newlines, each paragraph into space-separated
        /// words, and words are appended while the measured line stays under width. A single word
        /// wider than width goes on its own line unbroken, so such a line still exceeds width, and
        /// paragraphs with no words add no line.
        /// </summary>
        public static string[] Split(Graphics gr, string text, Font f, float width)
        {
            List<string> lines = new List<string>();
            
            // The width of one space is measured once and reused for every gap between words.
            SizeF s = gr.MeasureString(" ", f);     
            foreach (string s1 in text.Split(new char[] { '\n' }))
            {   
                string[] words = s1.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                string line = "";                
                float linesize = 0;
                foreach (string w in words)
                {
                    if (line.Length > 0)
                    {
                        //add blank for non-first word
                        if (linesize + s.Width >= width)
                        {
                            // When even the space would reach the width, the current line is
                            // closed before the next word.
                            lines.Add(line);
                            line = "";
                            linesize = 0;
                        }
                        else
                        {
                            line += " ";
                            linesize += s.Width;
                        }
                    }

                    SizeF wordsize = gr.MeasureString(w, f);
                    // Trace with width 100, a 5-wide space and three 40-wide words: "aa" (40), "aa
                    // " (45), "aa bb" (85), "aa bb " (90); 90 + 40 reaches 100, so "aa bb " is
                    // emitted with its trailing space and "cc" starts the next line.
                    if (linesize + wordsize.Width >= width)
                    {
                        //split word
                        if (line.Length > 0)
                        {
                            lines.Add(line);
                            line = w;
                            linesize = wordsize.Width;
                        }
                        else
                        {
                            // An empty line here means this word alone is too wide, so it is
                            // emitted by itself.
                            lines.Add(w);
                            line = "";
                            linesize = 0;
                        }
                    }
                    else
                    {
                        line += w;
                        linesize += wordsize.Width;
                    }
                }
                if (line.Length > 0)
                {
                    lines.Add(line);
                }
            }
            return lines.ToArray();
        }

        public static SizeF Measure(string[] lines, Graphics gr, Font f)
        {
            // Measures the lines as one newline-joined block, so Height covers all lines and Width
            // is that of the widest.
            return gr.MeasureString(string.Join("\n", lines.ToArray()), f);
        }

        public AdjustedText(string text, FontFamily family, float maxSize = 0)
        {
            text_ = text;
            family_ = family;
            maxSize_ = maxSize;
        }

        /// <summary>
        /// Bisects the font size between b and e until they are within 0.02. Example with height 40
        /// and maxSize 0: if the text overflows at 40, try 20; if 20 fits, b = 20 and 30 is tried
        /// next, and so on, ending on b, the last size that fitted.
        /// </summary>
        public void Adjust(Graphics gr, float width, float height)
        {
            float error = 0.02F;
            float b = 0;
            float e = (maxSize_ == 0) ? height : maxSize_;
            float s = 0;

            try
            {
                //Text already fits with maximum size
                if (maxSize_ > 0 && CheckTextInBox(gr, text_, new Font(family_, e), width, height) < 0)
                {
                    s = maxSize_;
                }
                else
                {
                    // Reached with maxSize 0 or when the text overflows at maxSize; e is raised by
                    // a tenth of the height only while the text still fits at e, so the search
                    // starts from a size that does not fit.
                    while (CheckTextInBox(gr, text_, new Font(family_, e), width, height) < 0)
                    {
                        e += height / 10;
                    }

                    s = (b + e) / 2;                
                    int res = CheckTextInBox(gr, text_, new Font(family_, s), width, height);

                    while (e - b > error)
                    {
                        // A failing midpoint lowers the upper bound, a fitting one raises the
                        // lower bound.
                        if (res > 0)
                            e = s;
                        else if (res < 0)
                            b = s;

                        if (e - b < error)
                        {
                            // b is the largest size known to fit, so it is taken rather than the
                            // midpoint.
                            s = b;
                            break;
                        }
                        s = (b + e) / 2;
                        res = CheckTextInBox(gr, text_, new Font(family_, s), width, height);
                    }
                }
            }
            catch (Exception ex)            
            {
            }
            // When nothing fits, s stays 0, which no Font takes: the search's precision is used.
            size_ = s > 0 ? s : error;
            font_ = new Font(family_, size_);
            // The text is wrapped again at the chosen size so that Lines and the measured Width
            // and Height match what Draw paints.
            Lines = Split(gr, text_, font_, width);
            SizeF s1 = Measure(Lines, gr, font_);
            Width = s1.Width;
            Height = s1.Height;
            
        }

        public static void Draw(Graphics gr, string text, StringFormat sf, System.Drawing.RectangleF rect, Brush b, FontFamily family, float maxSize = 0)
        {
            AdjustedText a = new AdjustedText(text, family, maxSize);
            // The box is truncated to whole units before fitting, e.g. a width of 120.7 is fitted
            // as 120.
            a.Adjust(gr, (int)rect.Width, (int)rect.Height);
            a.Draw(gr, sf, rect, b);
        }

        /// <summary>
        /// Must run after Adjust, which sets Lines and font_. Lines are stacked down from rect.Top
        /// using each line's own measured height; sf.Alignment sets each line's horizontal place,
        /// while sf.LineAlignment is not read.
        /// </summary>
        public void Draw(Graphics gr, StringFormat sf, System.Drawing.RectangleF rect, Brush b)
        {
            float y = rect.Top;
            foreach (string s in Lines)
            {
                SizeF size = gr.MeasureString(s, font_);
                PointF pnt = new PointF(rect.Left, y);
                y += size.Height;

                switch (sf.Alignment)
                {
                    case StringAlignment.Center:
                        // Example: rect 100 wide with Left 10 and a 60-wide line; Center puts it
                        // at 10 + 20 = 30, Far at 110 - 60 = 50.
                        pnt.X = rect.Left + (rect.Width - size.Width) / 2;
                        break;
                    case StringAlignment.Far:
                        pnt.X = rect.Right - size.Width;
                        break;
                    case StringAlignment.Near:
                        pnt.X = rect.Left;
                        break;
                }
                gr.DrawString(s, font_, b, pnt);
            }
        }
      

    }
    #endregion


    #region other
    /// <summary>
    /// One drawable element in unscaled coordinates; Type chooses whether Draw paints Rect as an
    /// outlined and optionally filled box, as Text in Font and Color, or as Image.
    /// </summary>
    public class Primitive
    {
        public enum Types
        {
            Rectangle,
            Text,
            Image
        }
        public Rectangle Rect;
        public Types Type;
        public Image Image;
        public bool AdjustImage;
        public String Text = "";
        public Color Fill = Color.Transparent;
        public Color Color = Color.Black;
        public float Border = 0.01F;
        public Font Font = new Font("Arial", 10);
        public bool XCentralize;
        public bool YCentralize;
        public bool AdjustFont;

        public Primitive()
        {
        }
        public Primitive(Types t)
        {
            Type = t;
        }
        /// <summary>
        /// Rect grown by 5 units on every side, e.g. (10, 10, 20, 20) becomes (5, 5, 30, 30).
        /// </summary>
        public Rectangle Ext
        {
            get
            {
                return new Rectangle(Rect.X - 5, Rect.Y - 5, Rect.Width + 10, Rect.Height + 10);
            }
        }
        public static void DrawStringInBox(Graphics g, StringFormat sf, int w, int h, string text, FontFamily f)
        {

        }
        /// <summary>
        /// Compares the text block, measured wrapped at the layout width, to the layout box as
        /// ratios w and h, where 1 is an exact fit, and returns a font resized from them; extent
        /// receives the measurement taken with the returned font.
        /// </summary>
        public static System.Drawing.Font AppropriateFont(Graphics g, StringFormat sf, Size layoutSize, string s, System.Drawing.Font f, out SizeF extent)
        {
            extent = g.MeasureString(s, f, layoutSize.Width, sf);
            try
            {
                float sz = f.Size;
                float h = extent.Height / layoutSize.Height;
                float w = extent.Width / layoutSize.Width;

                //current size is OK
                if (w == 0 || h == 0)
                    return f;

                // Width is under 95% used and height still less: the size is scaled by 1/w in one
                // step, e.g. size 10 at w 0.5 becomes 20.
                if (w < 0.95 && h < w)
                {
                    //Adjust width
                    sz = sz / w;
                    f = new System.Drawing.Font(f.FontFamily, sz, f.Style);
                }
                else if (h < 0.95)
                {
                    //Adjust height
                    float new_sz = sz / h;
                    // Grows in ten steps toward sz / h and keeps the step before the first whose
                    // height reaches the box; size 10 at h 0.5 tries 11, 12, ... 20, and if 14
                    // reaches the box height, 13 is kept.
                    for (int i = 1; i <= 10; ++i)
                    {
                        extent = g.MeasureString(s, new System.Drawing.Font(f.FontFamily, sz + (new_sz - sz) * i / 10, f.Style), layoutSize.Width, sf);
                        if (extent.Height >= layoutSize.Height)
                        {
                            f = new System.Drawing.Font(f.FontFamily, sz + (new_sz - sz) * (i - 1) / 10, f.Style);
                            break;
                        }
                    }
                }
                else if (h > 1)
                {
                    //Current size is too large - shrink it
                    float new_sz = sz / h;
                    // Shrinks in ten steps toward sz / h and keeps the first step that fits; size
                    // 10 at h 2 tries 9.5, 9, ... 5.
                    for (int i = 1; i <= 10; ++i)
                    {
                        extent = g.MeasureString(s, new System.Drawing.Font(f.FontFamily, sz + i * (new_sz - sz) / 10, f.Style), layoutSize.Width, sf);
                        if (extent.Height < layoutSize.Height)
                        {
                            f = new System.Drawing.Font(f.FontFamily, sz + i * (new_sz - sz) / 10, f.Style);
                            break;
                        }
                    }
                }

                extent = g.MeasureString(s, f, layoutSize.Width, sf);

            }
            catch (Exception ex)
            {
            }
            return f;
        }
        public void Draw(Graphics gr, PointF scale)
        {
            // Rect is multiplied by scale on each axis and truncated to int, so Rect (10, 10, 50,
            // 20) at scale (2, 3) draws at (20, 30, 100, 60).
            Rectangle drawRect = new Rectangle((int)(Rect.X * scale.X), (int)(Rect.Y * scale.Y), (int)(Rect.Width * scale.X), (int)(Rect.Height * scale.Y));
            if (Type == Types.Rectangle)
            {
                // A Transparent fill skips painting, while the outline is drawn in every case.
                if (Fill != Color.Transparent)
                {
                    using (Brush b = new SolidBrush(Fill))
                        gr.FillRectangle(b, drawRect);
                }
                gr.DrawRectangle(new Pen(Color, Border), drawRect);
            }
            else if (Type == Types.Text)
            {
                StringFormat fmt = new StringFormat();
                if (XCentralize)
                    fmt.Alignment = StringAlignment.Center;
                if (YCentralize)
                    fmt.LineAlignment = StringAlignment.Center;

                if (AdjustFont)
                {
                    SizeF size = SizeF.Empty;
                    // The fitted font replaces the Font field, so the next Draw starts from the
                    // adjusted size.
                    this.Font = AppropriateFont(gr, fmt, drawRect.Size, Text, Font, out size);
                }
                gr.DrawString(Text, Font, new SolidBrush(Color), drawRect, fmt);
            }
            else if (Type == Types.Image && Image != null)
            {
                if (!AdjustImage)
                {
                    gr.DrawImage(Image, drawRect, new Rectangle(0, 0, Image.Width, Image.Height), System.Drawing.GraphicsUnit.Pixel);
                }
                else
                {
                    // Keeps the image's aspect ratio by shrinking one side of drawRect, anchored
                    // at its top-left corner: a 200x100 image in a 100x100 box gives ratios 2 and
                    // 1, so the height becomes 100 / 2 = 50 and the image draws at 100x50.
                    float widthRatio = (float)Image.Width / drawRect.Width;
                    float heightRatio = (float)Image.Height / drawRect.Height;

                    if (widthRatio < heightRatio)
                    {
                        drawRect.Width = (int)(Image.Width / heightRatio);
                    }
                    else
                    {
                        drawRect.Height = (int)(Image.Height / widthRatio);
                    }
                    gr.DrawImage(Image, drawRect, new Rectangle(0, 0, Image.Width, Image.Height), System.Drawing.GraphicsUnit.Pixel);
                }


            }
        }
    }

    public class Document
    {
        public enum PrintOutput
        {
            Default, PDFServer, JPGServer, JPG
        }
        public PrintOutput Output;

        public IStoredDocument ServerDoc;

        System.Threading.Thread waitThread_;
        public bool AskPage;
        public bool Landscape;
        public bool ChoosePrinter;
        /// <summary>
        /// The file named by PDFUID in the user's Personal folder; WaitPDF polls for this path.
        /// </summary>
        public string PDFPath { get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\" + PDFUID + ".pdf"; } }



        /// <summary>
        /// Runs on the thread that SendPDF starts. It polls every 200 ms until the PDF exists,
        /// retries the copy to a name with "_" before .pdf once a second until File.Copy stops
        /// throwing, hands the copy to ServerDoc.Add, and then repeats the delete of the first file
        /// until it no longer exists.
        /// </summary>
        public void WaitPDF()
        {            
            string copyPath = PDFPath.Replace(".pdf", "_.pdf");
            while (!System.IO.File.Exists(PDFPath))
            {
                System.Threading.Thread.Sleep(200);
            }
            
            while (true)
            {
                try
                {
                    System.IO.File.Copy(PDFPath, copyPath);
                    break;
                }
                catch (Exception ex)
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }

            ServerDoc.Add(copyPath, true);
            while (System.IO.File.Exists(PDFPath))
            {
                try
                {
                    System.IO.File.Delete(PDFPath);
                }
                catch (Exception ex)
                {
                }
            }
            waitThread_.Abort();

        }

        /// <summary>
        /// Fills ServerDoc's page count, extension and author (empty when there is no current user)
        /// and returns at once while WaitPDF waits for the file on another thread; ServerDoc must
        /// be set and the pages created before the call, since Pages.Count is read here.
        /// </summary>
        public void SendPDF()
        {
            ServerDoc.PageCount = (uint)Pages.Count;
            ServerDoc.Extension = "pdf";
            ServerDoc.Author = DORLAFEN.User.Current != null ? DORLAFEN.User.Current.Name : "";
            
            //wait PDF is created
            waitThread_ = new System.Threading.Thread(new System.Threading.ThreadStart(WaitPDF));
            waitThread_.Start();
        }

        /// <summary>
        /// A new GUID for each Document instance gives each document its own PDF file name.
        /// </summary>
        public string PDFUID = Guid.NewGuid().ToString();

        /// <summary>
        /// Each entry is a [from, to] pair of page numbers; a bound of 0 or less leaves that side
        /// open.
        /// </summary>
        public List<int[]> PageRange = new List<int[]>();
        public System.Drawing.Printing.Duplex Duplex = System.Drawing.Printing.Duplex.Default;

        /// <summary>
        /// An empty range list accepts every page; otherwise a page is accepted when any pair
        /// contains it. E.g. [3, 0] accepts page 3 and later, [0, 5] pages up to 5, [2, 4] pages 2
        /// to 4.
        /// </summary>
        public bool InRange(int pg)
        {
            if (PageRange.Count == 0)
                return true;

            foreach (int[] r in PageRange)
            {
                if ((r[0] <= 0 || (r[0] >= 1 && pg >= r[0])) &&
                    (r[1] <= 0 || (r[1] >= 1 && pg <= r[1])))
                    return true;
            }
            return false;
        }
        public virtual void Preview()
        {
            // created_ makes Create run only once per document, so repeated previews or prints
            // reuse the same pages, while each call still gets a fresh PrintEngine.
            if (!created_)
            {
                Create();
                created_ = true;
            }
            
            
            eng_ = new PrintEngine(this);
            eng_.Landscape = Landscape;
            eng_.Duplex = Duplex;
            
            eng_.Preview();
        }
        public void DirectPrint()
        {
            if (!created_)
            {
                Create();
                created_ = true;
            }

            eng_ = new PrintEngine(this);
            eng_.Landscape = Landscape;
            eng_.Duplex = Duplex;

            eng_.DirectPrint();
        }
        bool created_;
        PrintEngine eng_;

        public virtual void Create() { }
        private List<Page> pages_ = new List<Page>();

        List<PreparedPrint.Page> printPages_;
        List<Page> splitPages_;
                

        public List<PreparedPrint.Page> PrintPages
        {
            get
            {
                // Before PreparePrintPages has run, each read returns a new empty list, so
                // anything added to it is lost.
                if (printPages_ == null)
                    return new List<PreparedPrint.Page>();
                return printPages_;
            }
        }
        /// <summary>
        /// Because PreparePrintPages does nothing while a cache exists, this must run before new
        /// bounds can take effect; it also clears each page's table sizes.
        /// </summary>
        public void ClearPrintPages()
        {
            printPages_ = null;
            splitPages_ = null;
            foreach (Page p in pages_)
                p.ClearSizes();
        }
        /// <summary>
        /// Builds the prepared pages only once, so a later call with other bounds changes nothing.
        /// Each page gets bounds, and a positive DefaultBounds X or Y replaces only that
        /// coordinate; width and height still come from bounds, and the default of -1 keeps both
        /// coordinates from bounds.
        /// </summary>
        public void PreparePrintPages(Graphics gr, RectangleF bounds)
        {
            if (printPages_ == null)
            {
                printPages_ = new List<PreparedPrint.Page>();
                int num = 0;
                foreach (Page p in pages_)
                {
                    ++num;

                    p.Bounds = bounds;

                    if (p.DefaultBounds.Y > 0)
                        p.Bounds.Y = p.DefaultBounds.Y;

                    if (p.DefaultBounds.X > 0)
                        p.Bounds.X = p.DefaultBounds.X;
                    
                    PreparedPrint.Page pp = p.PrintPage(gr);
                    printPages_.Add(pp);
                }
            }
        }
        public List<Page> Pages { get { return pages_; } }
        /// <summary>
        /// Pages are kept, and prepared, in the order they were added.
        /// </summary>
        public Page AddPage()
        {
            Page p = new Page();
            pages_.Add(p);
            return p;
        }
    }
    /// <summary>
    /// One printed page whose content lives in a root Table; PrintPage turns that table into a
    /// prepared page.
    /// </summary>
    public class Page
    {
        public RectangleF Bounds;
        /// <summary>
        /// An X or Y of -1 means no override; see PreparePrintPages.
        /// </summary>
        public RectangleF DefaultBounds = new RectangleF(-1, -1, -1, -1);
        Table table_ = new Table();
        public Table Table { get { return table_; } }

        public Page()
        {
            table_ = new Table(this);
            table_.WidthPolicy = Item.SizePolicy.ExtendByParent;
            table_.HeightPolicy = Item.SizePolicy.ExtendByParent;
        }

        public PreparedPrint.Page PrintPage(System.Drawing.Graphics gr)
        {
            PreparedPrint.Page p = new PreparedPrint.Page();
            // The table's own rectangle is added first, then the print items of each item from
            // GetItems(false), in the order returned.
            PreparedPrint.Rect r = table_.PrintRect(gr);
            p.AddItem(r);

            foreach (Item it in table_.GetItems(false))
            {
                foreach (PreparedPrint.Item i in it.PrintItems(gr))
                {
                    p.AddItem(i);
                }
            }
            return p;
        }

        public void ClearSizes()
        {
            // Forwards to the table; Document.ClearPrintPages calls this for every page.
            table_.ClearSizes();
        }
    }
    #endregion
}
