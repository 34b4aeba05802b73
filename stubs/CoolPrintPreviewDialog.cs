// Stand-in for the third-party CoolPrintPreview dialog, which no registry serves: it hands on to
// Windows Forms' own PrintPreviewDialog. Mono's dialog leaves its Print button empty, and there
// the stand-in prints the document itself.
using System.Drawing.Printing;
using System.Windows.Forms;

namespace CoolPrintPreview
{
	public class CoolPrintPreviewDialog : PrintPreviewDialog
	{
		public CoolPrintPreviewDialog()
		{
			foreach (Control c in Controls)
			{
				ToolBar bar = c as ToolBar;
				if (bar != null)
					bar.ButtonClick += (s, e) => { if (e.Button == bar.Buttons[0]) Print(); };
			}
		}

		// The preview leaves its own controller on the document, so the standard one goes back first.
		void Print()
		{
			Document.PrintController = new StandardPrintController();
			Document.Print();
		}
	}
}
