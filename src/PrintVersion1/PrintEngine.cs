/*
 * Drives printing, preview and image export of a Document through one PrintDocument that both
 * dialogs share. BeginPrint resets the page counter and may switch to a PDF printer, ask for a
 * printer or read page ranges into the source. Each PrintPage call prepares the source's pages,
 * advances currentPage_ and draws that page one of three ways: directly, into a bitmap kept for
 * JPEG export, or into a bitmap turned 180 degrees. PrintCurrentPage skips pages the source marks
 * as out of range, except in preview, and sets HasMorePages. EndPrint lets real (non-preview)
 * PDF-server output be sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using CoolPrintPreview;

using Utils;
using Utils.Dialog;
using System.IO;

namespace PrintVersion1
{
    public class PrintEngine
    {
        /// <summary>
        /// When set, and not previewing, pages are drawn into bitmaps and saved as JPEG files
        /// instead of reaching the printer.
        /// </summary>
        public bool PrintToImage;

        public string ImagePrefixe;
        public string ImageSavePath;

        /// <summary>
        /// 1-based number of the page being drawn once PrintPage has incremented it, and shared
        /// with PrintCurrentPage.
        /// </summary>
        protected int currentPage_;
        protected System.Drawing.Printing.PrintDocument doc_ =
            new System.Drawing.Printing.PrintDocument();

        protected CoolPrintPreviewDialog preview_ =
            new CoolPrintPreviewDialog();

        protected System.Windows.Forms.PrintDialog dialog_ =
            new System.Windows.Forms.PrintDialog();

        protected Document source_;

        protected RectangleF page;

        /// <summary>
        /// Holds 1-based page numbers, matched against currentPage_ after it is incremented.
        /// </summary>
        public List<int> RotatedPages = new List<int>();

        /// <summary>
        /// Holds rendered pages until the last page, when they are written out and disposed.
        /// </summary>
        List<Bitmap> images_ = new List<Bitmap>();

        /// <summary>
        /// Leaves source_ null and attaches no print handlers.
        /// </summary>
        public PrintEngine() { }

        public bool Landscape
        {
            get { return doc_.DefaultPageSettings.Landscape; }
            set
            {
                doc_.DefaultPageSettings.Landscape = value;
            }
        }
        public System.Drawing.Printing.Duplex Duplex
        {
            get { return doc_.DefaultPageSettings.PrinterSettings.Duplex; }
            set
            {
                doc_.DefaultPageSettings.PrinterSettings.Duplex = value;
            }
        }
        /// <summary>
        /// Margins are in hundredths of an inch, so 50 gives half an inch on each side.
        /// </summary>
        public PrintEngine(Document source)
        {
            source_ = source;

            dialog_.Document = doc_;
            preview_.Document = doc_;

            doc_.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(doc__PrintPage);
            doc_.BeginPrint += new System.Drawing.Printing.PrintEventHandler(doc__BeginPrint);
            doc_.EndPrint += new System.Drawing.Printing.PrintEventHandler(doc__EndPrint);

            dialog_.PrinterSettings.PrintToFile = false;

            doc_.DefaultPageSettings.Margins.Left = 50;
            doc_.DefaultPageSettings.Margins.Top = 50;
            doc_.DefaultPageSettings.Margins.Right = 50;
            doc_.DefaultPageSettings.Margins.Bottom = 50;
        }

        public virtual void BeforeEndPrint()
        {
            // Also re-checks preview and PDF-server output, so an override calling base keeps
            // those conditions.
            if ((source_.ServerDoc != null) && (source_.Output == Document.PrintOutput.PDFServer) && (!doc_.PrintController.IsPreview))
                source_.SendPDF();
        }
        void doc__EndPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            // A pass cancelled in BeginPrint sends nothing.
            if (e.Cancel)
                return;
            if (!doc_.PrintController.IsPreview)
                BeforeEndPrint();
        }

        void doc__BeginPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            TimeProfile.Clear("doc__BeginPrint");
            TimeProfile.Start("doc__BeginPrint");
            // Every print or preview pass starts again from page 0.
            currentPage_ = 0;

            if ((source_.Output == Document.PrintOutput.PDFServer) && (source_.ServerDoc != null))
            {
                // Redirects output to a fixed PDF printer, and the document name carries the
                // source's PDF identifier.
                doc_.PrinterSettings.PrinterName = "Bullzip PDF Printer";
                doc_.DocumentName = source_.PDFUID;

                // IsValid is false when no installed printer has that name, and the whole pass is
                // then cancelled.
                if (!doc_.PrinterSettings.IsValid)
                {
                    System.Windows.Forms.MessageBox.Show("PDF Printer not found. Please, ask the system administrator to install it");
                    e.Cancel = true;
                    return;
                }
            }

            if ((source_.ChoosePrinter) && (!doc_.PrintController.IsPreview))
            {
                List<string> printers = new List<string>();
                // The current printer goes first in the list, so it is the first offered choice.
                printers.Add(doc_.PrinterSettings.PrinterName);
                foreach (string printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                {
                    if (doc_.PrinterSettings.PrinterName == printer) continue;
                    printers.Add(printer);
                }
                AskItem asker = new AskItem(printers.ToArray());
                if (asker.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    doc_.PrinterSettings.PrinterName = asker.Value as string;
                else e.Cancel = true;
            }

            if ((source_.AskPage) && (!doc_.PrintController.IsPreview))
            {
                AskText asker = new AskText();
                asker.Text = "Choose Page to print (for ex. 1,3-5,12-) or left the field blank";
                if (source_.PageRange.Count > 0)
                {
                    string def = "";
                    // Turns the stored ranges back into text: [4,4] shows "4", [3,5] shows "3 - 5"
                    // and [12,-1] shows "12 - ", since bounds of 0 or less are left blank.
                    foreach (int[] interval in source_.PageRange)
                    {
                        if (def.Length > 0) def += ", ";
                        if (interval[0] == interval[1]) def += interval[0];
                        else
                            def += (interval[0] <= 0 ? "" : interval[0].ToString()) + " - " + (interval[1] <= 0 ? "" : interval[1].ToString());
                    }
                    asker.Value = def;
                }
                if (asker.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The text replaces the ranges it was filled from, and each piece becomes
                    // [from,to]. "4" gives [4,4], "3-5" gives [3,5], "12-" gives [12,-1] and "-5"
                    // gives [-1,5], with -1 meaning no bound. Blank pieces are skipped.
                    // Non-numeric text makes Convert.ToInt32 throw.
                    source_.PageRange.Clear();
                    if (asker.Value.Length > 0)
                        foreach (string srange in asker.Value.Trim().Split(new char[] { ',', ';' }))
                        {
                            string[] w = srange.Trim().Split(new char[] { '-' });
                            if (srange.Trim().Length == 0) continue;
                            int from = (w[0].Trim().Length == 0 ? -1 : Convert.ToInt32(w[0]));
                            int[] range = new int[2] { from, from };
                            if (w.Length > 1)
                                range[1] = (w[1].Trim().Length == 0 ? -1 : Convert.ToInt32(w[1]));
                            source_.PageRange.Add(range);
                        }
                }
                else e.Cancel = true;
            }
            TimeProfile.Stop("doc__BeginPrint");
        }
        void doc__PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            string timeProName = "doc__PrintPage " + currentPage_;
            TimeProfile.Clear(timeProName);
            TimeProfile.Start(timeProName);

            // A cancelled page draws nothing and stops the page's time profile.
            if (e.Cancel) return;

            Graphics g = e.Graphics;

            g.PageUnit = GraphicsUnit.Inch;

            // MarginBounds are in hundredths of an inch while PageUnit is Inch. With 50 margins on
            // an 850-wide page this gives Left 0.5 and Width 7.5.
            page = new RectangleF(e.MarginBounds.Left / 100f,
                                                    e.MarginBounds.Top / 100f,
                                                    e.MarginBounds.Width / 100f,
                                                    e.MarginBounds.Height / 100f);

            TimeProfile.Start("doc__PrintPage_prepare " + currentPage_);
            source_.PreparePrintPages(g, page);
            TimeProfile.Stop("doc__PrintPage_prepare " + currentPage_);

            // Incremented before drawing, so PrintCurrentPage draws PrintPages[currentPage_ - 1].
            currentPage_++;

            if ((PrintToImage) && (!doc_.PrintController.IsPreview))
            {
                if (currentPage_ == 1)
                    images_.Clear();

                // The save location is asked once, on the first page. If the dialog is cancelled,
                // both values stay null and no page is rendered or saved.
                if (currentPage_ == 1)
                    if ((ImageSavePath == null) || (ImagePrefixe == null))
                    {
                        System.Windows.Forms.SaveFileDialog savedialog = new System.Windows.Forms.SaveFileDialog();
                        savedialog.Filter = "JPEG Images | *.jpg";
                        if (savedialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            FileInfo fs = new FileInfo(savedialog.FileName);
                            ImageSavePath = fs.Directory.FullName;
                            // The prefix is the chosen file name without ".jpg", so page suffixes
                            // can be added later.
                            ImagePrefixe = fs.Name.Replace(".jpg", "");
                        }
                    }

                if ((ImageSavePath != null) && (ImagePrefixe != null))
                {
                    // PageBounds are in hundredths of an inch, and 100 dpi makes one pixel 1/100
                    // in. An 850 x 1100 bitmap therefore spans 8.5 x 11 in under the Inch page
                    // unit.
                    Bitmap mem = new Bitmap(e.PageBounds.Width, e.PageBounds.Height, e.Graphics);
                    mem.SetResolution(100.0f, 100.0f);
                    Graphics gr = Graphics.FromImage(mem);
                    gr.PageUnit = GraphicsUnit.Inch;
                    gr.Clear(Color.White);
                    // Only the bitmap receives this page, so nothing is drawn on the printer's
                    // Graphics.
                    PrintPage(e, gr);
                    gr.Dispose();
                    images_.Add(mem);
                }
            }
            else
            {
                if ((RotatedPages.Contains(currentPage_)) && (!doc_.PrintController.IsPreview))
                {
                    // Not made from e.Graphics: on Mono, turning such a bitmap crashes libgdiplus.
                    Bitmap mem = new Bitmap(e.PageBounds.Width, e.PageBounds.Height);
                    mem.SetResolution(100.0f, 100.0f);
                    Graphics gr = Graphics.FromImage(mem);
                    gr.PageUnit = GraphicsUnit.Inch;
                    gr.Clear(Color.White);

                    PrintPage(e, gr);

                    // Turns the rendered page upside down before copying it to the printer page.
                    mem.RotateFlip(RotateFlipType.Rotate180FlipNone);

                    // The destination is in inches because PageUnit is Inch, and the source is the
                    // whole bitmap in pixels. For example, 850 px / 100 dpi = 8.5 in.
                    RectangleF dest = new RectangleF(0.0f, 0.0f, mem.Width / mem.HorizontalResolution,
                                        mem.Height / mem.VerticalResolution);
                    RectangleF src = new RectangleF(0.0f, 0.0f, mem.Width, mem.Height);
                    e.Graphics.DrawImage(mem, dest, src, GraphicsUnit.Pixel);
                    e.Graphics.Flush();
                    gr.Dispose();
                    mem.Dispose();
                }
                else
                    PrintPage(e, e.Graphics);
            }

            // HasMorePages is set by PrintCurrentPage during this call, so this test sees whether
            // the page just drawn was the last.
            if ((!e.HasMorePages) && (PrintToImage) && (!doc_.PrintController.IsPreview))
            {
                if (images_.Count > 0)
                {
                    for (int i = 0; i < images_.Count; i++)
                        images_[i].Save(Path.Combine(ImageSavePath, ImagePrefixe + (images_.Count == 1 ? "" : "_page_" + (i + 1)) + ".jpg"),
                            System.Drawing.Imaging.ImageFormat.Jpeg);
                    images_.ForEach(img => img.Dispose());
                    images_.Clear();
                }
            }
            TimeProfile.Stop(timeProName);
        }

        /// <summary>
        /// Override point for page drawing, and every path in the PrintPage handler goes through
        /// it.
        /// </summary>
        public virtual void PrintPage(System.Drawing.Printing.PrintPageEventArgs e, Graphics g)
        {
            PrintCurrentPage(e, g);
        }

        /// <summary>
        /// After drawing, skips ahead past pages that are out of range to decide whether more
        /// follow. With five pages and only page 2 in range, currentPage_ climbs from 2 to 5, and 5
        /// &lt;= 4 fails, so HasMorePages stays false.
        /// </summary>
        public void PrintCurrentPage(System.Drawing.Printing.PrintPageEventArgs e, Graphics g)
        {
            if (PrintCurrentPage(g))
            {
                if (!doc_.PrintController.IsPreview)
                {
                    while ((!source_.InRange(currentPage_ + 1)) && (currentPage_ + 1 <= source_.PrintPages.Count))
                        currentPage_++;
                }

                if (currentPage_ <= (source_.PrintPages.Count - 1))
                    e.HasMorePages = true;
            }
        }
        /// <summary>
        /// Expects currentPage_ of at least 1, as the PrintPage handler ensures. Outside preview it
        /// first moves past pages for which source_.InRange is false. It returns false, drawing
        /// nothing, once the counter is beyond PrintPages.Count.
        /// </summary>
        public bool PrintCurrentPage(System.Drawing.Graphics g)
        {
            if (!doc_.PrintController.IsPreview)
            {
                while ((!source_.InRange(currentPage_)) && (currentPage_ <= source_.PrintPages.Count))
                    currentPage_++;
            }

            if (currentPage_ <= source_.PrintPages.Count)
            {
                source_.PrintPages[currentPage_ - 1].Print(g);
                return true;
            }
            return false;
        }
        public void Preview()
        {
            // Prepared pages are cleared so that the preview's print pass builds them again.
            source_.ClearPrintPages();
            preview_.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            preview_.ShowDialog();
        }

        public void DirectPrint()
        {
            source_.ClearPrintPages();
            preview_.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            preview_.Show();
        }

    }
}
