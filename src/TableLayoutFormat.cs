/*
 * Reads an HTML-like XML layout of TABLE, TR and TD elements into a tree of TableLayoutFormat,
 * RowLayoutFormat and CellLayoutFormat objects, in which a TD of type table holds a nested
 * TableLayoutFormat. Loading is recursive descent over one forward-only XmlTextReader: each
 * LoadXml expects the reader on its own start element and reads toward its end element before
 * returning to the caller's loop. Tag and type names are matched case-insensitively. After
 * loading, GetCell and Members search the whole tree, and AdjustColumnCount evens out row widths.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

public class TableLayoutFormat
{
    private List<RowLayoutFormat> rows_ = new List<RowLayoutFormat>();

    public TableLayoutFormat()
	{
	}

    /// <summary>
    /// Depth-first search in row and cell order that looks into a nested table right after its
    /// cell; cells with an empty name never match, so GetCell("") returns null, and the first match
    /// is returned.
    /// </summary>
    public CellLayoutFormat GetCell(string name)
    {
        foreach (RowLayoutFormat r in rows_)
        {
            foreach (CellLayoutFormat c in r.Cells)
            {
                if (c.Name.Length > 0 && c.Name == name)
                    return c;

                if (c.Table != null)
                {
                    CellLayoutFormat c1 = c.Table.GetCell(name);
                    if (c1 != null)
                        return c1;
                }
            }            
        }
        return null;
    }

    /// <summary>
    /// Returns false when the file is missing or no TABLE element loads, and true on the first
    /// table that loads. With XmlResolver set to null, no external resources are resolved.
    /// </summary>
    public bool Load(string path)
    {
        if (!File.Exists(path))
            return false;
            
        string text = System.IO.File.ReadAllText(path);

        // This XmlTextReader constructor takes the XML text itself, so the whole file is read into
        // memory first.
        XmlTextReader r = new XmlTextReader(text, XmlNodeType.Document, null);
        r.XmlResolver = null;
        
        while (r.Read())
        {
            if (r.Name.ToUpper() == "TABLE" && r.NodeType == XmlNodeType.Element)
                if (LoadXml(r))
                    return true;
        }
        return false;
    }

    public bool LoadXml(XmlTextReader r)
    {
        // Rows are appended, not replaced, so loading twice into one object doubles the rows; a
        // nested table's end element is read by the nested call, so the first TABLE end seen here
        // belongs to this table.
        if (r.Name.ToUpper() == "TABLE")
        {
            while (r.Read())
            {
                if (r.Name.ToUpper() == "TABLE" && r.NodeType == XmlNodeType.EndElement)
                    break;

                if (r.Name.ToUpper() == "TR" && r.NodeType == XmlNodeType.Element)
                {
                    RowLayoutFormat rowFormat = new RowLayoutFormat();
                    // A failing row stops the load with false and leaves the rows read so far in
                    // place.
                    if (!rowFormat.LoadXml(r))
                        return false;

                    rows_.Add(rowFormat);
                }
            }
            return true;
        }
        else
            return false;       
    }

    public List<RowLayoutFormat> Rows
    {
        get { return rows_; }
    }

    /// <summary>
    /// Collects the non-empty Member of every cell, each followed by the members of its nested
    /// table, in document order; duplicates are kept.
    /// </summary>
    public List<string> Members
    {
        get
        {
            List<string> list = new List<string>();

            foreach (RowLayoutFormat r in rows_)
            {
                foreach (CellLayoutFormat c in r.Cells)
                {
                    if (c.Member.Length > 0)
                        list.Add(c.Member);

                    list.AddRange(c.Members);
                }
            }
            return list;
        }
    }

    /// <summary>
    /// Pads every row to the widest row by widening its last cell. Example: one row has a single
    /// cell with colspan 3, another has two cells of span 1. Then max is 3, and the second row's
    /// last cell gets ColSpan 1 + 3 - 2 = 2. A row with no cells stays empty.
    /// </summary>
    public void AdjustColumnCount()
    {
        //Find count of columns
        int max = 0;
        foreach (RowLayoutFormat r in rows_)
        {
            max = max < r.ColumnCount ? r.ColumnCount : max;
        }

        foreach (RowLayoutFormat r in rows_)
        {
            if (r.ColumnCount < max && r.Cells.Count > 0)
            {
                r.Cells[r.Cells.Count - 1].ColSpan += max - r.ColumnCount;
            }
        }
    }
}

public class RowLayoutFormat
{
    private List<CellLayoutFormat> cells_ = new List<CellLayoutFormat>();

    /// <summary>
    /// Sum of ColSpan over the row's cells, with RowSpan not counted; cells with colspan 2 and 1
    /// give 3.
    /// </summary>
    public int ColumnCount
    {
        get
        {
            int count = 0;
            foreach (CellLayoutFormat c in cells_)            
            {
                count += c.ColSpan;
            }
            return count;
        }
    }

    /// <summary>
    /// Expects the reader on a TR start element; cells are added in document order until the TR end
    /// element, and a cell that fails to load makes the whole row fail.
    /// </summary>
    public bool LoadXml(XmlTextReader r)
    {
        if (r.Name.ToUpper() == "TR")
        {
            while (r.Read())
            {
                if (r.Name.ToUpper() == "TR" && r.NodeType == XmlNodeType.EndElement)
                    break;

                if (r.Name.ToUpper() == "TD" && r.NodeType == XmlNodeType.Element)
                {
                    CellLayoutFormat cell = new CellLayoutFormat();
                    if (!cell.LoadXml(r))
                        return false;
                    cells_.Add(cell);
                }
            }
            return true;
        }
        else
            return false;
    }

    public List<CellLayoutFormat> Cells
    {
        get { return cells_; }
    }
}

/// <summary>
/// Attributes of one TD; with none given, a cell spans one row and one column, has type label, and
/// has empty strings and zero sizes.
/// </summary>
public class CellLayoutFormat
{
    private int colspan_ = 1;
    private int rowspan_ = 1;
    private string type_ = "label";
    private string member_ = "";
    private string text_ = "";
    private string key_ = "";
    private string source_ = "";
    private string display_ = "";
    private string style_ = "";
    private string items_ = "";
    private int length_;
    private int width_;
    private int height_;
    private string mask_ = "";
    private TableLayoutFormat table_;
    private string name_ = "";
    private string autosize_ = "";
    private string align_ = "";

    public int ColSpan { get { return colspan_; } set { colspan_ = value; } }
    public int RowSpan { get { return rowspan_; } set { rowspan_ = value; } }
    public string Type { get { return type_; } set { type_ = value; } }
    public string Member { get { return member_; } set { member_ = value; } }
    public string Text { get { return text_; } set { text_ = value; } }
    public int Length { get { return length_; } set { length_ = value; } }
    public int Width { get { return width_; } set { width_ = value; } }
    public int Height { get { return height_; } set { height_ = value; } }
    public string Name { get { return name_; } set { name_ = value; } }
    public string Autosize { get { return autosize_; } }
    public string Align { get { return align_; } set { align_ = value; } }
    public string Style { get { return style_; } set { style_ = value; } }
    public string Source { get { return source_; }  }
    public string Display { get { return display_; } set { display_ = value; } }
    public string Key { get { return key_; } set { key_ = value; } }
    public string Items { get { return items_; } set { items_ = value; } }
    public string Mask { get { return mask_; } set { mask_ = value; } }
    public TableLayoutFormat Table { get { return table_; } set { table_ = value; } }

    /// <summary>
    /// Holds only the nested table's members, because TableLayoutFormat.Members adds the cell's own
    /// Member itself.
    /// </summary>
    public List<string> Members
    {
        get
        {
            List<string> list = new List<string>();
            if (table_ != null)
            {
                list = table_.Members;
            }
            return list;
        }
    }

    /// <summary>
    /// Attributes must be read while the reader is still on the TD start element, before any Read
    /// moves it. Numeric attributes go through Convert.ToInt32, which throws on non-numeric text
    /// such as colspan="two".
    /// </summary>
    public bool LoadXml(XmlTextReader r)
    {
        if (r.Name.ToUpper() == "TD")
        {
            string s = r.GetAttribute("colspan");
            if(s != null)
                colspan_ = Convert.ToInt32(s);

            s = r.GetAttribute("rowspan");
            if(s != null)
                rowspan_ = Convert.ToInt32(s);

            s = r.GetAttribute("type");
            if (s != null)
                type_ = s;

            s = r.GetAttribute("member");
            if(s != null) 
                member_ = s;

            s = r.GetAttribute("source");
            if (s != null)
                source_ = s;

            s = r.GetAttribute("style");
            if (s != null)
                style_ = s;

            s = r.GetAttribute("key");
            if (s != null)
                key_ = s;

            s = r.GetAttribute("display");
            if (s != null)
                display_ = s;

            s = r.GetAttribute("name");
            if (s != null)
                name_ = s;

            s = r.GetAttribute("autosize");
            if (s != null)
                autosize_ = s;

            s = r.GetAttribute("align");
            if (s != null)
                align_ = s;

            s = r.GetAttribute("items");
            if (s != null)
                items_ = s;

            s = r.GetAttribute("length");
            if (s != null)
                length_ = Convert.ToInt32(s);

            s = r.GetAttribute("width");
            if (s != null)
                width_ = Convert.ToInt32(s);

            s = r.GetAttribute("height");
            if (s != null)
                height_ = Convert.ToInt32(s);

            s = r.GetAttribute("mask");
            if (s != null)
                mask_ = s;

            // A self-closing TD has no content and no end element to skip to.
            if (r.IsEmptyElement)
                return true;

            // A table cell scans forward to the first TABLE node and loads it as the nested table;
            // if the TD ends first, Table stays null.
            if (type_.ToUpper() == "TABLE")
            {
                while (r.Read())
                {
                    if (r.Name.ToUpper() == "TABLE")
                    {
                        table_ = new TableLayoutFormat();
                        if (!table_.LoadXml(r))
                            return false;
                        break;
                    }
                    if (r.Name.ToUpper() == "TD" && r.NodeType == XmlNodeType.EndElement)
                        break;
                }
            }
            else if (type_.ToUpper() == "LABEL")
            {
                
                // ReadString takes the element's text content and leaves the reader on the TD end
                // element, which the row loop then reads past.
                text_ =  r.ReadString();
            }
            else if (type_.ToUpper() == "CHECKBOX" || type_.ToUpper() == "RADIO")
            {
                text_ = r.ReadString();
            }
            else
            {
                // Any other type keeps no content, and everything up to the TD end element is
                // skipped.
                while (r.Read())
                {
                    if (r.Name.ToUpper() == "TD" && r.NodeType == XmlNodeType.EndElement)
                        break;
                }
            }            
            return true;
        }
        else
            return false;
    }
}
