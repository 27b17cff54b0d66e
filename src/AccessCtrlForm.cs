using System;
using System.Drawing;
using System.Windows.Forms;

namespace Lornevia.Security.AccessCtrl
{
	/// <summary>
	/// Base of the component's dialogs: labelled fields in rows, a message line and a row of buttons.
	/// Initialize takes what the manager hands in; Activate shows the dialog modally and gives 1 when
	/// the user confirmed and the dialog's work was done, 0 when cancelled
	/// </summary>
	public class AccessCtrlForm : Form
	{
		protected object[] args;
		protected readonly Label messageLabel = new Label();
		protected int top = 10;

		public AccessCtrlForm()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
		}

		public void Initialize(object[] args)
		{
			this.args = args;
		}

		public int Activate(int mode)
		{
			return (ShowDialog() == DialogResult.OK) ? 1 : 0;
		}

		protected T AddRow<T>(string caption, string controlName, T control) where T : Control
		{
			Label label = new Label();
			label.Text = caption;
			label.SetBounds(10, top + 3, 130, 20);
			control.Name = controlName;
			control.SetBounds(140, top, 210, 20);
			Controls.Add(label);
			Controls.Add(control);
			top += 30;
			return control;
		}

		protected TextBox AddTextRow(string caption, string controlName, string text, bool masked)
		{
			TextBox box = AddRow(caption, controlName, new TextBox());
			box.Text = text;
			if (masked)
			{
				box.PasswordChar = '*';
			}
			return box;
		}

		protected static Button NewButton(string text, string controlName, EventHandler click)
		{
			Button button = new Button();
			button.Text = text;
			button.Name = controlName;
			button.Click += click;
			return button;
		}

		/// <summary>
		/// Places the message line, then the buttons at the right
		/// </summary>
		protected void AddButtons(params Button[] buttons)
		{
			messageLabel.Name = "messageLabel";
			messageLabel.ForeColor = Color.Red;
			messageLabel.SetBounds(10, top, 340, 20);
			Controls.Add(messageLabel);
			top += 25;
			for (int i = 0; i < buttons.Length; ++i)
			{
				buttons[i].SetBounds(370 - (buttons.Length - i) * 90, top, 85, 25);
				Controls.Add(buttons[i]);
			}
			ClientSize = new Size(370, top + 35);
		}

		protected void AddOkCancel(EventHandler okClick)
		{
			Button ok = NewButton("OK", "okButton", okClick);
			Button cancel = NewButton("Cancel", "cancelButton", null);
			cancel.DialogResult = DialogResult.Cancel;
			AddButtons(ok, cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}
	}
}
