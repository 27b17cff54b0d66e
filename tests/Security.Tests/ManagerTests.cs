/*
 * Exercises the access control manager without its dialogs: accounts kept in and restored from the
 * configuration, its object and debug descriptions, observers of the access level, login checks
 * and its parameter interface. Each test builds its own manager, and a storage reaches disk only
 * where a test calls Save, after which it deletes the file. NewFile, Load, Account and Stored are
 * internal so the dialog tests share them. Test parallelization is switched off for the whole
 * assembly because the dialog tests look up forms in the process-wide Application.OpenForms, where
 * a parallel test's forms would be picked up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornevia.CommonAndInterfaces.Interop.AccessControl;
using Lornevia.CommonAndInterfaces.Interop.DebugComponent;
using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.Interop.Parameter;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
using Lornevia.CommonAndInterfaces.Utility.Parameter;
using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;
using Lornevia.Security.AccessCtrl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lornevia.Security.Tests
{
	public class ManagerTests
	{
		/// <summary>
		/// Records each notified level in order so a test can compare the whole sequence.
		/// </summary>
		class Observer : IAccessControlObserver
		{
			public readonly List<int> Levels = new List<int>();

			public void NotifyGeneralAccessLevelChanged(int accessLevel)
			{
				Levels.Add(accessLevel);
			}
		}

		internal static string NewFile()
		{
			// A fresh name per call keeps tests from sharing files; nothing is created until a
			// storage's Save runs.
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
		}

		internal static AccessControlManager Load(XmlParameterStorage configuration)
		{
			// A null configuration is expected to leave only the four built-in accounts, as
			// DescribesItselfAndNamesItsDebugView checks.
			AccessControlManager manager = new AccessControlManager();
			((IObjectRunControl)manager).LoadConfiguration(configuration);
			return manager;
		}

		internal static UserAccount Account(AccessControlManager manager, string userName)
		{
			object accounts;
			((IUserAccountManager)manager).EnumUserAccounts(out accounts);
			// Null when no account has the name; SingleOrDefault throws if two share it.
			return ((IEnumerable)accounts).Cast<UserAccount>().SingleOrDefault(a => a.UserName == userName);
		}

		internal static string Stored(XmlParameterStorage storage, string key, string name)
		{
			// EnterKey_r creates the key when it is missing, so reading an absent account leaves
			// an empty key and returns null; LeaveKey_r restores the level so later calls are not
			// made inside the account key.
			storage.EnterKey_r(key);
			string value = new ParamStg(storage).GetStrValue(name, null);
			storage.LeaveKey_r();
			return value;
		}

		[Fact]
		public void AccountsSavedInTheConfigurationComeBackAfterARestart()
		{
			string file = NewFile();
			XmlParameterStorage configuration = new XmlParameterStorage(file);
			AccessControlManager manager = Load(configuration);
			((IUserAccountManager)manager).AddAccount("Anna", "secret", 1, "Shift lead");
			// The account object is changed in place, and the restart below shows that
			// SaveConfiguration picks up the change.
			Account(manager, "Administrator").Password = "admin";
			((IObjectRunControl)manager).SaveConfiguration(configuration);
			// Written to disk because the restarted manager gets a new storage loaded from the
			// file.
			configuration.Save();

			AccessControlManager restarted = Load(new XmlParameterStorage(file));
			File.Delete(file);

			IObjectInfo info = restarted;
			// Four built-in accounts plus Anna, in the order they were added.
			Assert.Equal(5, info.SubObjectsCount);
			object accounts;
			info.EnumSubObjects(out accounts);
			Assert.Equal(new[] { "Administrator", "Operator", "Observer", "Lornevia", "Anna" },
				((IEnumerable)accounts).Cast<UserAccount>().Select(a => a.UserName));
			UserAccount anna = Account(restarted, "Anna");
			Assert.Equal(new object[] { "secret", 1, "Shift lead", false }, new object[] { anna.Password, anna.AccessLevel, anna.Description, anna.BuiltIn });
			Assert.Equal("admin", Account(restarted, "Administrator").Password);
			Assert.True(Account(restarted, "Administrator").BuiltIn);
		}

		[Fact]
		public void DescribesItselfAndNamesItsDebugView()
		{
			AccessControlManager manager = Load(null);
			IObjectInfo info = manager;
			info.Description = "Access control";
			info.ID = 7;
			string debugView;
			((IDebugComponent3)manager).GetDebugView(out debugView);

			// The four sub-objects are the built-in accounts of an unconfigured manager.
			Assert.Equal(new object[] { "AccessControlManager", "Access control", 7, 4 }, new object[] { info.Name, info.Description, info.ID, info.SubObjectsCount });
			Assert.Equal("Lornevia.AccessCtrl.UserControl", debugView);
		}

		[Fact]
		public void ObserversHearTheLevelAtLoginAndLogoutUntilRemoved()
		{
			AccessControlManager manager = Load(null);
			IAccessControlManager levels = manager;
			IAccessControl accessControl = manager;
			Observer observer = new Observer();
			int level;
			levels.AddObserver(observer, out level);
			// AddObserver reports the current level, which before any login is the observer level.
			Assert.Equal((int)AccessLevelEnum.ACCESS_OBSERVER, level);
			// An object that is not an IAccessControlObserver is refused.
			Assert.Throws<ArgumentException>(() => levels.AddObserver(new object(), out level));

			accessControl.Login("Operator", "");
			levels.GetGeneralAccessLevel(out level);
			Assert.Equal(1, level);
			Assert.Throws<UnauthorizedAccessException>(() => accessControl.Login("Operator", "wrong"));
			accessControl.Login("Operator", "");
			Assert.Throws<UnauthorizedAccessException>(() => accessControl.Login("Nobody", ""));
			accessControl.Logout();
			levels.RemoveObserver(observer);
			accessControl.Login("Administrator", "");

			// Trace: the Operator login gives 1, the wrong password 0, the repeated login 1, the
			// unknown user 0 and the logout 0, while the Administrator login after removal adds
			// nothing; refused logins and a logout already at 0 still notify.
			Assert.Equal(new[] { 1, 0, 1, 0, 0 }, observer.Levels);
		}

		[Fact]
		public void AccountsAreAddedOnceAndRemovedWithTheirStoredKey()
		{
			XmlParameterStorage configuration = new XmlParameterStorage(NewFile());
			AccessControlManager manager = Load(configuration);
			IUserAccountManager accounts = manager;
			accounts.AddAccount("Bert", "pw", 2, "Installer");
			// AddAccount writes the account straight into the configuration, with no
			// SaveConfiguration call.
			Assert.Equal("pw", Stored(configuration, "Bert", "Password"));

			ArgumentException duplicate = Assert.Throws<ArgumentException>(() => accounts.AddAccount("Bert", "other", 0, ""));
			Assert.Equal("User name already exists", duplicate.Message);

			accounts.RemoveAccount("Bert");
			Assert.Null(Account(manager, "Bert"));
			string key = null;
			List<string> keys = new List<string>();
			// Walks the storage's top-level keys; GetNextKey_r yields null past the last, which
			// ends the loop.
			for (configuration.GetFirstKey_r(ref key); key != null; configuration.GetNextKey_r(ref key))
			{
				keys.Add(key);
			}
			// Bert's key is gone, so RemoveAccount deletes it from the configuration as well.
			Assert.Equal(new[] { "Administrator", "Operator", "Observer", "Lornevia" }, keys);
			Assert.Equal(new[] { "Observer", "Operator", "Administrator" }, manager.AccessLevels.Cast<AccessLevel>().Select(a => a.Name));
		}

		[Fact]
		public void LoginRefusesAWrongPasswordAndAnUnknownUser()
		{
			AccessControlManager manager = Load(null);
			IAccessControl accessControl = manager;
			((IUserAccountManager)manager).AddAccount("Anna", "secret", 1, "");
			int level;

			Assert.Equal("Wrong password", Assert.Throws<UnauthorizedAccessException>(() => accessControl.Login("Anna", "guess")).Message);
			Assert.Equal("Unknown user", Assert.Throws<UnauthorizedAccessException>(() => accessControl.Login("Nobody", "")).Message);
			// GetAccessLevel refuses a wrong password just as Login does.
			Assert.Throws<UnauthorizedAccessException>(() => accessControl.GetAccessLevel("Anna", "guess", out level));
			// None of the refused calls logged anyone in.
			Assert.Equal(0, accessControl.IsLoggedIn);

			accessControl.GetAccessLevel("Anna", "secret", out level);
			accessControl.Login("Anna", "secret");
			// Anna was added with level 1, which GetAccessLevel returns; IsLoggedIn reads 1 once
			// she is logged in.
			Assert.Equal(new object[] { 1, "Anna", 1 }, new object[] { level, accessControl.CurrentUserName, accessControl.IsLoggedIn });
			accessControl.Logout();
			Assert.Null(accessControl.CurrentUserName);
		}

		[Fact]
		public void ParametersAreReadAndWrittenAndRefusedWhereLockedOrOutOfRange()
		{
			IParameterProviderDN parameters = new AccessControlManager();
			object value;
			int result;
			string error;

			// Results are 0 on success and 1 on failure; the text "42" is converted to the
			// parameter's integer type.
			parameters.SetParameter_r("testInt", "42", out result);
			parameters.GetParameter_r("testInt", out value, out result);
			Assert.Equal(new object[] { 42, 0 }, new object[] { value, result });
			// A string array is converted to a double array for this parameter.
			parameters.SetParameterByTime_r("testDoubleArray2", new[] { "1.5" }, 0, out result);
			parameters.GetParameterByTime_r("testDoubleArray2", 0, out value, out result);
			Assert.Equal(new[] { 1.5 }, value);
			parameters.SetParameter_r("testLockedIntParameter", 3, out result);
			Assert.Equal(0, result);

			// This write is refused, and the reason, which mentions the lock, is kept for
			// GetErrorInformation.
			parameters.SetParameter_r("testLockedFloatParameter", 3, out result);
			parameters.GetErrorInformation(out error);
			Assert.Equal(1, result);
			Assert.Contains("locked", error);
			// 100.5 is refused as out of range, and testFloat still reads 2.0 at the end.
			parameters.SetParameter_r("testFloat", 100.5f, out result);
			Assert.Equal(1, result);
			// Text that does not parse as an integer is refused.
			parameters.SetParameter_r("testInt", "many", out result);
			Assert.Equal(1, result);
			parameters.GetParameter_r("noSuchParameter", out value, out result);
			Assert.Equal(1, result);
			// The _r form reports an unknown name through the result, the plain form by throwing.
			Assert.Throws<ArgumentException>(() => ((IParameterProvider)parameters).GetParameter("noSuchParameter"));
			Assert.Equal(2.0f, ((IParameterProvider)parameters).GetParameter("testFloat"));
		}

		[Fact]
		public void ParametersAreWalkedDescribedAndSubscribedTo()
		{
			IParameterProviderDN parameters = new AccessControlManager();
			int result;
			int count;
			List<string> names = new List<string>();
			string name;
			// Walks until the result turns nonzero after the last parameter; this walk, the count
			// and the enumerator must agree.
			for (parameters.GetFirstParameter_r(out name, out result); result == 0; parameters.GetNextParameter_r(out name, out result))
			{
				names.Add(name);
			}
			parameters.GetParameterCount_r(out count, out result);
			Assert.Equal(count, names.Count);
			object enumerator;
			parameters.EnumParameters_r(out enumerator, out result);
			IEnumerator all = (IEnumerator)enumerator;
			while (all.MoveNext())
			{
				--count;
			}
			Assert.Equal(0, count);
			Assert.Equal(new[] { "testInt", "testFloat" }, names.Take(2));

			object found;
			parameters.FindParameter_r("OnCommand", out found, out result);
			Assert.Equal("OnCommand", ((ParameterBase)found).Name);
			object attribute;
			parameters.GetParameterAttribute_r("testInt", "AccessLevel", out attribute, out result);
			// testInt is expected to carry access level 5 as an attribute.
			Assert.Equal(5, attribute);
			parameters.SetParameterAttribute_r("testInt", "Unit", "pcs", out result);
			XmlParameterStorage info = new XmlParameterStorage(NewFile());
			// Writes the parameter's name, description, value and attributes as string values into
			// the storage's current level, including the Unit just set; "1" is testInt's value in
			// this fresh manager.
			parameters.SerializeParameterInfo_r("testInt", info, out result);
			ParamStg stored = new ParamStg(info);
			Assert.Equal(new[] { "testInt", "description of testInt", "1", "5", "pcs" },
				new[] { "Name", "Description", "Value", "AccessLevel", "Unit" }.Select(n => stored.GetStrValue(n, null)));

			List<object> heard = new List<object>();
			EventHandler<ParameterChangedEventArgs> callback = (sender, args) => heard.Add(args.Value);
			int cookie;
			object value;
			// SubscribeEx1_r also returns the current value, here 3.0.
			parameters.SubscribeEx1_r("testDouble", callback, out cookie, out value, out result);
			Assert.Equal(3.0, value);
			parameters.SetParameter_r("testDouble", 4.5, out result);
			parameters.SetParameter_r("testInt", 9, out result);
			parameters.CloseSubscriptionEx_r("testDouble", cookie, out result);
			parameters.SetParameter_r("testDouble", 5.5, out result);
			// Only 4.5 is heard: the testInt change belongs to another parameter, and 5.5 was set
			// after the subscription was closed.
			Assert.Equal(new object[] { 4.5 }, heard);
		}
	}
}
