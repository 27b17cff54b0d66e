using System;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Interop.AccessControl;

namespace Lornevia.Security.AccessCtrl
{
	/// <summary>
	/// The log-in dialog: user name, password and the choice of automatic log-in. OK logs the user in;
	/// a refusal is shown and the dialog stays open
	/// </summary>
	public class LoginFrm : AccessCtrlForm
	{
		public string userName;
		public bool autoLogin;

		readonly IAccessControl accessControl;
		readonly TextBox userNameBox;
		readonly TextBox passwordBox;
		readonly CheckBox autoLoginBox;

		public LoginFrm(IAccessControl accessControl, string lastUserName, bool autoLogin, string title)
		{
			this.accessControl = accessControl;
			Text = (title != null) ? title + " - Log in" : "Log in";
			userNameBox = AddTextRow("User name", "userNameBox", lastUserName, false);
			passwordBox = AddTextRow("Password", "passwordBox", "", true);
			autoLoginBox = AddRow("", "autoLoginBox", new CheckBox());
			autoLoginBox.Text = "Log in automatically";
			autoLoginBox.Checked = autoLogin;
			AddOkCancel(OkClick);
		}

		void OkClick(object sender, EventArgs e)
		{
			try
			{
				accessControl.Login(userNameBox.Text, passwordBox.Text);
				userName = userNameBox.Text;
				autoLogin = autoLoginBox.Checked;
				DialogResult = DialogResult.OK;
			}
			catch (UnauthorizedAccessException exception)
			{
				messageLabel.Text = exception.Message;
			}
		}
	}
}
