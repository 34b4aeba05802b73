// Stand-in for the third-party CoolPrintPreview dialog, which no registry serves: it hands on to
// Windows Forms' own PrintPreviewDialog.
namespace CoolPrintPreview
{
	public class CoolPrintPreviewDialog : System.Windows.Forms.PrintPreviewDialog
	{
	}
}
