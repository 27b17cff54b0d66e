/*
 * Lays out the dialog top to bottom: the account list, the input rows, the message line and the
 * buttons. Add and Remove go through the manager. After either one succeeds the list is built
 * again from manager.UserAccounts(). Any ArgumentException they throw shows in the message line.
 * Set password edits the selected UserAccount through ChangePasswordForm and then hands it to
 * manager.SaveAccount.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Lornevia.Security.AccessCtrl
{
	/// <summary>
	/// The users-and-passwords dialog: lists the accounts, adds and removes them and sets their passwords
	/// </summary>
	public class UserAccountManagementForm : AccessCtrlForm
	{
		readonly AccessControlManager manager;
		readonly ListView accountList = new ListView();
		readonly TextBox userNameBox;
		readonly TextBox passwordBox;
		readonly ComboBox accessLevelBox;
		readonly TextBox descriptionBox;

		public UserAccountManagementForm(AccessControlManager manager)
		{
			this.manager = manager;
			Text = "Users and passwords";
			accountList.Name = "accountList";
			accountList.View = View.Details;
			accountList.FullRowSelect = true;
			accountList.MultiSelect = false;
			accountList.HideSelection = false;
			accountList.Columns.Add("User name", 100);
			accountList.Columns.Add("Access level", 90);
			accountList.Columns.Add("Description", 146);
			accountList.SetBounds(10, 10, 340, 150);
			Controls.Add(accountList);
			// 170 is the list's top of 10 plus its height of 150 plus a gap of 10, so the rows
			// start below the list.
			top = 170;

			userNameBox = AddTextRow("User name", "userNameBox", "", false);
			passwordBox = AddTextRow("Password", "passwordBox", "", true);
			accessLevelBox = AddRow("Access level", "accessLevelBox", new ComboBox());
			accessLevelBox.DropDownStyle = ComboBoxStyle.DropDownList;
			// The combo holds the AccessLevel objects themselves, which show as their names.
			accessLevelBox.Items.AddRange(manager.AccessLevels.ToArray());
			// Selecting index 0 needs at least one access level. It also means AddClick always
			// finds a selected item.
			accessLevelBox.SelectedIndex = 0;
			descriptionBox = AddTextRow("Description", "descriptionBox", "", false);

			Button close = NewButton("Close", "closeButton", null);
			close.DialogResult = DialogResult.OK;
			// AddButtons right-aligns these four buttons: x = 370 - (4 - i) * 90 gives 10, 100,
			// 190 and 280.
			AddButtons(NewButton("Add", "addButton", AddClick), NewButton("Remove", "removeButton", RemoveClick),
				NewButton("Set password", "setPasswordButton", SetPasswordClick), close);
			// Escape also goes through the Close button, whose result is OK, so Activate gives 1
			// whichever way the dialog closes.
			CancelButton = close;
			ShowAccounts();
		}

		void ShowAccounts()
		{
			// Rebuilding the list drops the current selection.
			accountList.Items.Clear();
			IEnumerator accounts = manager.UserAccounts();
			while (accounts.MoveNext())
			{
				UserAccount account = (UserAccount)accounts.Current;
				string levelName = "";
				// Matches by numeric value. An unknown level leaves the column empty, and if two
				// entries share a value the last one wins.
				foreach (AccessLevel level in manager.AccessLevels)
				{
					if ((int)level.Level == account.AccessLevel)
					{
						levelName = level.Name;
					}
				}
				ListViewItem item = new ListViewItem(new string[] { account.UserName, levelName, account.Description ?? "" });
				// The Tag keeps the account object, which SelectedAccount reads back.
				item.Tag = account;
				accountList.Items.Add(item);
			}
		}

		UserAccount SelectedAccount
		{
			// Gives null when no row is selected. MultiSelect is off, so at most one row can be
			// selected.
			get { return (accountList.SelectedItems.Count > 0) ? (UserAccount)accountList.SelectedItems[0].Tag : null; }
		}

		void AddClick(object sender, EventArgs e)
		{
			try
			{
				manager.AddAccount(userNameBox.Text, passwordBox.Text, (int)((AccessLevel)accessLevelBox.SelectedItem).Level, descriptionBox.Text);
				// Clears the message left by an earlier failure.
				messageLabel.Text = "";
				ShowAccounts();
			}
			catch (ArgumentException exception)
			{
				messageLabel.Text = exception.Message;
			}
		}

		void RemoveClick(object sender, EventArgs e)
		{
			UserAccount account = SelectedAccount;
			if (account == null)
			{
				return;
			}
			try
			{
				manager.RemoveAccount(account.UserName);
				messageLabel.Text = "";
				ShowAccounts();
			}
			catch (ArgumentException exception)
			{
				messageLabel.Text = exception.Message;
			}
		}

		void SetPasswordClick(object sender, EventArgs e)
		{
			UserAccount account = SelectedAccount;
			if (account == null)
			{
				return;
			}
			ChangePasswordForm changePasswordForm = new ChangePasswordForm(account, false);
			// Passes this dialog's own args on to the child dialog.
			changePasswordForm.Initialize(args);
			if (changePasswordForm.Activate(0) == 1)
			{
				// The dialog has already put the new password into the account object; this call
				// hands the account to the manager. A cancelled dialog leaves the password
				// unchanged, so nothing is saved.
				manager.SaveAccount(account);
			}
		}
	}
}
