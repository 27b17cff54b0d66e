/*
 * Drives the security component's login, user-account and change-password dialogs through the same
 * entry points the manager offers, then checks what the dialogs showed and what the manager and
 * its storage hold afterwards. Each test calls Dialog, which starts a polling timer and then makes
 * the call that opens a modal form. The timer's tick runs inside that form's message loop, finds
 * the form and runs the test's fill action on it. Fill reaches controls only by name through
 * Control, Type and Click, so a renamed control fails the test. Manager setup and storage reads
 * come from the ManagerTests helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Interop.AccessControl;
using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.Interop.Parameter;
using Lornevia.CommonAndInterfaces.Interop.PersistState;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
using Lornevia.CommonAndInterfaces.Utility.Parameter;
using Lornevia.Security.AccessCtrl;
using Lornevia.Security.Host;
using Xunit;

namespace Lornevia.Security.Tests
{
	/// <summary>
	/// Opens the dialogs as the manager does, fills and confirms them from their named controls
	/// </summary>
	public class DialogTests
	{
		/// <summary>
		/// Runs open; once the modal loop shows a form of type T, hands it to fill, and closes it if fill left it open
		/// </summary>
		static void Dialog<T>(Action<T> fill, Action open) where T : Form
		{
			// Holds an exception thrown in fill so it can be rethrown after open returns; escaping
			// the tick handler would raise it inside the dialog's message loop instead of at the
			// test.
			Exception failure = null;
			Timer timer = new Timer();
			timer.Interval = 50;
			// A Windows Forms timer ticks on the UI thread only while messages are pumped, so
			// these ticks run inside the modal loop that open starts.
			timer.Tick += (sender, e) =>
			{
				// With T as Form, any visible form matches, which lets a test detect whether any
				// dialog opened at all.
				T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
				if (form == null)
				{
					return;
				}
				// Stopped before fill so this timer cannot fire again while fill runs; a nested
				// Dialog call inside fill then has only its own timer looking for its own form
				// type.
				timer.Stop();
				try
				{
					fill(form);
				}
				catch (Exception exception)
				{
					failure = exception;
				}
				// Closing ends the modal loop so open returns even when fill neither confirmed nor
				// cancelled the dialog.
				if (form.Visible)
				{
					form.Close();
				}
			};
			timer.Start();
			open();
			// If no form of type T ever became visible, as when automatic login skips the dialog,
			// open returns without fill having run, and disposing stops the timer.
			timer.Dispose();
			if (failure != null)
			{
				throw new Exception("The dialog's fill failed", failure);
			}
		}

		static T Control<T>(Form form, string name) where T : Control
		{
			// Searches nested containers too; Single throws when the name matches no control or
			// several, and the cast throws when the control is of another type.
			return (T)form.Controls.Find(name, true).Single();
		}

		static void Type(Form form, params string[] namesAndTexts)
		{
			// Arguments come as name and text pairs, so an odd count throws on its last name.
			for (int i = 0; i < namesAndTexts.Length; i += 2)
			{
				Control<TextBox>(form, namesAndTexts[i]).Text = namesAndTexts[i + 1];
			}
		}

		static void Click(Form form, string name)
		{
			Control<Button>(form, name).PerformClick();
		}

		[Fact]
		public void LoginDialogIsTitledForTheHostAndLogsInOnlyWithTheRightPassword()
		{
			AccessControlManager manager = ManagerTests.Load(null);
			((IObjectRunControl)manager).AcquireServices(new HostContext());
			string title = null;
			string shownName = null;
			string refusal = null;
			bool stayedOpen = false;

			Dialog<LoginFrm>(form =>
			{
				title = form.Text;
				shownName = Control<TextBox>(form, "userNameBox").Text;
				// The first confirmation uses a wrong password, so the dialog must stay open and
				// show the refusal.
				Type(form, "userNameBox", "Operator", "passwordBox", "guess");
				Click(form, "okButton");
				refusal = Control<Label>(form, "messageLabel").Text;
				stayedOpen = form.Visible;
				// Operator's password is empty, so clearing the box and confirming logs in;
				// unchecking automatic login is what the saved autoLogin value is checked against
				// below.
				Type(form, "passwordBox", "");
				Control<CheckBox>(form, "autoLoginBox").Checked = false;
				Click(form, "okButton");
			}, () => ((IAccessControl)manager).ShowLoginDialog(0));

			Assert.Equal(new object[] { "Security - Log in", "Administrator", "Wrong password", true }, new object[] { title, shownName, refusal, stayedOpen });
			Assert.Equal("Operator", ((IAccessControl)manager).CurrentUserName);
			// The state goes into a storage that is never saved, so no file is written.
			XmlParameterStorage state = new XmlParameterStorage(ManagerTests.NewFile());
			((IPersistState)manager).SaveState(state, false, null);
			ParamStg saved = new ParamStg(state);
			Assert.Equal("Operator", saved.GetStrValue("userNameLastLogin", null));
			// A default of true means false can only come from the stored value.
			Assert.False(saved.GetBoolValue("autoLogin", true));
		}

		[Fact]
		public void AutomaticLoginAndTheLastUserNameOutliveARestart()
		{
			AccessControlManager manager = ManagerTests.Load(null);
			bool dialogOpened = false;
			// With the flag set to 1 and no earlier login, the manager is expected to log in
			// Administrator without showing the dialog.
			Dialog<LoginFrm>(form => dialogOpened = true, () => ((IAccessControl)manager).ShowLoginDialog(1));
			Assert.False(dialogOpened);
			Assert.Equal("Administrator", ((IAccessControl)manager).CurrentUserName);

			Dialog<LoginFrm>(form =>
			{
				// Only the user name is typed because Operator's password is empty.
				Type(form, "userNameBox", "Operator");
				Click(form, "okButton");
			}, () => ((IAccessControl)manager).ShowLoginDialog(0));
			string file = ManagerTests.NewFile();
			XmlParameterStorage state = new XmlParameterStorage(file);
			((IPersistState)manager).SaveState(state, false, null);
			// Written to disk because the restarted manager reads a new storage loaded from this
			// file.
			state.Save();

			AccessControlManager restarted = ManagerTests.Load(null);
			((IPersistState)restarted).LoadState(new XmlParameterStorage(file), false, null);
			File.Delete(file);
			// After loading the saved state, automatic login is expected to pick the last user,
			// Operator, again without a dialog.
			Dialog<LoginFrm>(form => dialogOpened = true, () => ((IAccessControl)restarted).ShowLoginDialog(1));
			Assert.False(dialogOpened);
			Assert.Equal("Operator", ((IAccessControl)restarted).CurrentUserName);
		}

		[Fact]
		public void UsersDialogAddsRemovesAndSetsPasswords()
		{
			XmlParameterStorage configuration = new XmlParameterStorage(ManagerTests.NewFile());
			AccessControlManager manager = ManagerTests.Load(configuration);
			// Ends up holding two counts in one number, the initial row count times ten plus the
			// final count: 45 means four rows before and five after, with Anna added, Bert added
			// and removed, and the built-in row kept.
			int listed = 0;
			string duplicate = null;
			string builtIn = null;

			Dialog<UserAccountManagementForm>(form =>
			{
				ListView accounts = Control<ListView>(form, "accountList");
				listed = accounts.Items.Count;
				Type(form, "userNameBox", "Anna", "passwordBox", "first", "descriptionBox", "Shift lead");
				// Index 1 is what the stored AccessLevel of "1" is checked against below.
				Control<ComboBox>(form, "accessLevelBox").SelectedIndex = 1;
				Click(form, "addButton");
				// The second click adds the same name again and must be refused with a message.
				Click(form, "addButton");
				duplicate = Control<Label>(form, "messageLabel").Text;
				Type(form, "userNameBox", "Bert");
				Click(form, "addButton");

				// The first row is a built-in account, so removing it must be refused.
				accounts.Items[0].Selected = true;
				Click(form, "removeButton");
				builtIn = Control<Label>(form, "messageLabel").Text;
				accounts.Items.Cast<ListViewItem>().Single(i => i.Text == "Bert").Selected = true;
				Click(form, "removeButton");
				accounts.Items.Cast<ListViewItem>().Single(i => i.Text == "Anna").Selected = true;
				// The outer timer is already stopped, so this nested call's own timer finds the
				// password form the button opens; setting another user's password shows no
				// old-password box.
				Dialog<ChangePasswordForm>(passwordForm =>
				{
					Assert.Empty(passwordForm.Controls.Find("oldPasswordBox", true));
					Type(passwordForm, "newPasswordBox", "second", "repeatPasswordBox", "second");
					Click(passwordForm, "okButton");
				}, () => Click(form, "setPasswordButton"));
				listed = listed * 10 + accounts.Items.Count;
				Click(form, "closeButton");
			}, () => ((IParameterProvider)manager).SetParameter("OnCommand", "UsersAndPassword"));

			Assert.Equal(45, listed);
			Assert.Equal("User name already exists", duplicate);
			Assert.Equal("Built-in accounts can not be removed", builtIn);
			// Values are read back from the configuration under Anna's key, so the dialog's
			// changes must reach the storage and not only the list.
			Assert.Equal(new object[] { "second", "1", "Shift lead" }, new[] { "Password", "AccessLevel", "Description" }.Select(n => ManagerTests.Stored(configuration, "Anna", n)));
			Assert.Null(ManagerTests.Account(manager, "Bert"));
			((IAccessControl)manager).Login("Anna", "second");
		}

		[Fact]
		public void CurrentUserChangesHisOwnPasswordAndItIsStored()
		{
			XmlParameterStorage configuration = new XmlParameterStorage(ManagerTests.NewFile());
			AccessControlManager manager = ManagerTests.Load(configuration);
			((IAccessControl)manager).Login("Operator", "");
			string wrongOld = null;
			string mismatch = null;

			Dialog<ChangePasswordForm>(form =>
			{
				// The wrong old password fails first; the second attempt corrects the old password
				// to Operator's empty one but mistypes the repeat, while newPasswordBox still
				// holds "new" from the first call.
				Type(form, "oldPasswordBox", "guess", "newPasswordBox", "new", "repeatPasswordBox", "new");
				Click(form, "okButton");
				wrongOld = Control<Label>(form, "messageLabel").Text;
				Type(form, "oldPasswordBox", "", "repeatPasswordBox", "typo");
				Click(form, "okButton");
				mismatch = Control<Label>(form, "messageLabel").Text;
				Type(form, "repeatPasswordBox", "new");
				Click(form, "okButton");
			}, () => ((IAccessControlMMI)manager).ShowChangePasswordDialog());

			Assert.Equal(new[] { "Wrong password", "The new passwords do not match" }, new[] { wrongOld, mismatch });
			// The change must be written to the configuration as well as accepted at the login
			// below.
			Assert.Equal("new", ManagerTests.Stored(configuration, "Operator", "Password"));
			((IAccessControl)manager).Login("Operator", "new");
		}

		[Fact]
		public void OnCommandLogInOpensTheLoginDialogUntilServicesAreReleased()
		{
			AccessControlManager manager = ManagerTests.Load(null);
			IParameterProvider parameters = manager;
			int opened = 0;

			// Any visible form counts; an unknown command is expected to open none, since a single
			// opened form would add 1 and break the total.
			Dialog<Form>(form => opened++, () => parameters.SetParameter("OnCommand", "NoSuchCommand"));
			Dialog<LoginFrm>(form => opened += 10, () => parameters.SetParameter("OnCommand", "LogIn"));
			Dialog<LoginFrm>(form => opened += 10, () => parameters.SetParameter("OnCommand", "LogIn"));
			((IObjectRunControl)manager).ReleaseServices();
			// After ReleaseServices the LogIn command is expected to open no form, so 20 means
			// exactly the two login dialogs before it.
			Dialog<Form>(form => opened++, () => parameters.SetParameter("OnCommand", "LogIn"));

			Assert.Equal(20, opened);
			// Both login dialogs were closed by Dialog without being confirmed, so no one logged
			// in.
			Assert.Equal(0, ((IAccessControl)manager).IsLoggedIn);
		}
	}
}
