using System.Windows.Forms;

namespace Utils.Dialog
{
	/// <summary>
	/// Lets the user pick one of the items. Value is the one picked.
	/// </summary>
	public class AskItem : Form
	{
		ComboBox items_ = new ComboBox();

		public AskItem(string[] items)
		{
			items_.DropDownStyle = ComboBoxStyle.DropDownList;
			items_.Items.AddRange(items);
			if (items.Length > 0) items_.SelectedIndex = 0;
			AskText.AddInput(this, items_);
		}

		public object Value { get { return items_.SelectedItem; } }
	}

	/// <summary>
	/// One text field, whose text Value presets and reads.
	/// </summary>
	public class AskText : Form
	{
		TextBox text_ = new TextBox();

		public AskText()
		{
			AddInput(this, text_);
		}

		public string Value { get { return text_.Text; } set { text_.Text = value; } }

		/// <summary>
		/// Puts the input above OK and Cancel buttons.
		/// </summary>
		internal static void AddInput(Form form, Control input)
		{
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.StartPosition = FormStartPosition.CenterScreen;
			form.MinimizeBox = false;
			form.MaximizeBox = false;
			form.ClientSize = new System.Drawing.Size(400, 80);
			input.SetBounds(10, 10, 380, 24);
			Button ok = new Button() { Text = "OK", DialogResult = DialogResult.OK };
			Button cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };
			ok.SetBounds(230, 45, 75, 25);
			cancel.SetBounds(315, 45, 75, 25);
			form.Controls.AddRange(new Control[] { input, ok, cancel });
			form.AcceptButton = ok;
			form.CancelButton = cancel;
		}
	}
}
