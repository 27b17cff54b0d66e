/*
 * Builds the rows for the old password (only when asked for), the new password and its repeat,
 * then OK and Cancel. If OK finds a wrong old password or two new passwords that differ, it shows
 * a message and keeps the dialog open. Only a passing check writes the password into the
 * UserAccount. The form does not store it anywhere else; that is left to the caller.
 */
using System;
using System.Windows.Forms;

namespace Lornevia.Security.AccessCtrl
{
	/// <summary>
	/// Sets an account's password: the old one where asked, the new one twice
	/// </summary>
	public class ChangePasswordForm : AccessCtrlForm
	{
		readonly UserAccount account;
		readonly TextBox oldPasswordBox;
		readonly TextBox newPasswordBox;
		readonly TextBox repeatPasswordBox;

		public ChangePasswordForm(UserAccount account, bool askOldPassword)
		{
			this.account = account;
			Text = "Change password - " + account.UserName;
			if (askOldPassword)
			{
				oldPasswordBox = AddTextRow("Old password", "oldPasswordBox", "", true);
			}
			newPasswordBox = AddTextRow("New password", "newPasswordBox", "", true);
			repeatPasswordBox = AddTextRow("New password again", "repeatPasswordBox", "", true);
			AddOkCancel(OkClick);
		}

		void OkClick(object sender, EventArgs e)
		{
			// An account with a null password takes an empty old password.
			if ((oldPasswordBox != null) && (oldPasswordBox.Text != (account.Password ?? "")))
			{
				messageLabel.Text = "Wrong password";
			}
			else if (newPasswordBox.Text != repeatPasswordBox.Text)
			{
				messageLabel.Text = "The new passwords do not match";
			}
			else
			{
				account.Password = newPasswordBox.Text;
				// Setting DialogResult closes the modal dialog, so Activate gives 1.
				DialogResult = DialogResult.OK;
			}
		}
	}
}
