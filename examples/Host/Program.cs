/*
 * Runs the access-control component the way a host would. Main hands the component its
 * configuration and its services, then its saved state, and only then starts it. Next it registers
 * an observer and asks for the login dialog. It then applies one command from standard input per
 * line until the input ends. At the end it undoes the start in reverse: stop, save state, save
 * configuration, release services. The two XML storages are written to disk last, after the
 * component has put its data into them.
 */
using System;
using Lornevia.CommonAndInterfaces.Interop.AccessControl;
using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.Interop.Parameter;
using Lornevia.CommonAndInterfaces.Interop.PersistState;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
using Lornevia.Security.AccessCtrl;

namespace Lornevia.Security.Host
{
	/// <summary>
	/// The host's part: starts the component as the host does, drives it with the commands read from
	/// standard input, one a line, and stops and saves it at the end of the input
	/// </summary>
	static class Program
	{
		/// <summary>
		/// Prints every general access level that the manager reports, so level changes show up
		/// between the command outputs.
		/// </summary>
		class Observer : IAccessControlObserver
		{
			public void NotifyGeneralAccessLevelChanged(int accessLevel)
			{
				Console.WriteLine("Access level changed: " + accessLevel);
			}
		}

		[STAThread]
		static void Main()
		{
			XmlParameterStorage configuration = new XmlParameterStorage("Security.Configuration.xml");
			XmlParameterStorage state = new XmlParameterStorage("Security.State.xml");
			AccessControlManager manager = new AccessControlManager();
			IObjectRunControl runControl = manager;
			IPersistState persistState = manager;
			IAccessControl accessControl = manager;
			IAccessControlManager accessControlManager = manager;

			runControl.LoadConfiguration(configuration);
			runControl.AcquireServices(new HostContext());
			persistState.LoadState(state, false, null);
			runControl.Start();
			int level;
			// AddObserver also returns the current level through level; later commands overwrite
			// it before it is printed.
			accessControlManager.AddObserver(new Observer(), out level);
			// Passes 1 as useAutoLogin.
			accessControl.ShowLoginDialog(1);

			string command;
			// ReadLine gives null only at the end of the input, and that ends the loop and starts
			// the shutdown.
			while ((command = Console.ReadLine()) != null)
			{
				// Trimming keeps surrounding spaces from making a command unknown; the match is
				// still case-sensitive.
				command = command.Trim();
				switch (command)
				{
					case "LogIn":
					case "UsersAndPassword":
						((IParameterProvider)manager).SetParameter("OnCommand", command);
						break;
					case "ChangePassword":
						((IAccessControlMMI)manager).ShowChangePasswordDialog();
						break;
					case "Logout":
						accessControl.Logout();
						break;
					default:
						Console.WriteLine("Unknown command: " + command);
						// The continue skips the status line, so only known commands print the
						// user and level.
						continue;
				}
				accessControlManager.GetGeneralAccessLevel(out level);
				// With no current user this prints "(nobody)", as in "User: (nobody), access level
				// 0".
				Console.WriteLine("User: " + (accessControl.CurrentUserName ?? "(nobody)") + ", access level " + level);
			}

			runControl.Stop();
			persistState.SaveState(state, false, null);
			runControl.SaveConfiguration(configuration);
			runControl.ReleaseServices();
			configuration.Save();
			state.Save();
		}
	}
}
