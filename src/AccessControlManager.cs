/*
 * Manages local user accounts, the logged-in user and that user's access level for a host that
 * drives it as a COM component, and also publishes a set of test parameters through an embedded
 * parameter provider. The host calls LoadConfiguration to build the account list, which holds four
 * built-in accounts plus any stored keys, and AcquireServices to obtain the integrator and the
 * status sink. LoadState and SaveState keep the login preferences apart from the account
 * configuration. Login, Logout and the dialog methods change currentLocalUser and push the new
 * level to every registered observer. Account edits are written back through the configuration
 * storage captured earlier, and writes to the OnCommand parameter reach the dialog methods through
 * the ParameterChanged event.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Parameter;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using Lornevia.CommonAndInterfaces.Interop;
using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.Interop.AccessControl;
using Lornevia.CommonAndInterfaces.Interop.ComponentManagement;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.Parameter;
using Lornevia.CommonAndInterfaces.Interop.DisplayContainer;
using Lornevia.CommonAndInterfaces.Interop.PersistState;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
using Lornevia.CommonAndInterfaces.Interop.ScreenManagement;
using Lornevia.CommonAndInterfaces.Interop.DebugComponent;
using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;

namespace Lornevia.Security.AccessCtrl
{
	/// <summary>
	/// Access Control Manager Object - 2 step instatiation
	/// </summary>
	[ComVisible(true)]
	[GuidAttribute("6C4E4896-00A1-44e3-8C34-DC2F2635E2E1")]
	public class AccessControlManager : IObjectRunControl2, IObjectRunControl, IObjectInfo, IAccessControlManager, IUserAccountManager, IAccessControlMMI, IAccessControl,  IPersistState, IDebugComponent3, IParameterProviderDN, IParameterProvider
	{
        /// <summary>
        /// Command channel registered with the provider as "OnCommand"; writing "LogIn" or
        /// "UsersAndPassword" to it opens the matching dialog through paramProv_ParameterChanged.
        /// </summary>
        readonly StringParameter onCommandParameter = new StringParameter();

        /// <summary>
        /// Holds UserAccount entries, with the built-in accounts first; every lookup matches on
        /// UserName, and the first hit wins.
        /// </summary>
        ArrayList userAccounts;
		/// <summary>
		/// Registered observers, stored as the objects passed to AddObserver; each is cast to
		/// IAccessControlObserver when it is notified.
		/// </summary>
		ArrayList observers;
		/// <summary>
		/// AccessLevel entries filled once in the constructor and exposed through the AccessLevels
		/// property.
		/// </summary>
		ArrayList accessLevels;

		/// <summary>
		/// Configuration storage captured by LoadConfiguration or SaveConfiguration; RemoveAccount,
		/// AddAccount and SaveAccount write through it, and they write nothing to storage while it
		/// is null.
		/// </summary>
		IStructuredParameterStorageDN configStorage;


        /// <summary>
        /// State storage from the latest LoadState or SaveState call, handed on to the user
        /// management form.
        /// </summary>
        IStructuredParameterStorage stateStorage;
        /// <summary>
        /// Logged-in account, or null when nobody is logged in; IsLoggedIn, CurrentUserName and
        /// GetGeneralAccessLevel all derive their results from it.
        /// </summary>
        UserAccount currentLocalUser;
		/// <summary>
		/// Name offered in the login dialog; it is updated after each dialog that returns non-zero
		/// and is persisted as state.
		/// </summary>
		string      userNameLastLogin;
		/// <summary>
		/// Account that ShowLoginDialog tries without a prompt while autoLogin is set; Logout
		/// clears both.
		/// </summary>
		string		autoLoginUserName;
		bool		autoLogin;

		/// <summary>
		/// Run context kept from AcquireServices; used to locate the screen manager and passed to
		/// every form.
		/// </summary>
		IComponentIntegrator integrator;
		string				name;
		string				description;
		int					id;


		/// <summary>
		/// Serves every parameter below; all IParameterProviderDN members forward to it.
		/// </summary>
		ParameterProvider paramProv = new ParameterProvider();
		/// <summary>
		/// Test parameters published by the provider under their own names;
		/// ParameterProviderTestThread rewrites them in a loop.
		/// </summary>
		readonly IntParameter   testIntParameter = new IntParameter();
		readonly FloatParameter testFloatParameter = new FloatParameter();
		readonly DoubleParameter testDoubleParameter = new DoubleParameter();
		readonly StringParameter testStringParameter = new StringParameter();
		readonly BoolParameter	 testBoolParameter = new BoolParameter();
		readonly IntArrayParameter   testIntArrayParameter = new IntArrayParameter();
		readonly IntArrayParameter   testIntArrayParameter2 = new IntArrayParameter();
		readonly IntArrayParameter   testIntArrayParameter3 = new IntArrayParameter();
		readonly FloatArrayParameter testFloatArrayParameter = new FloatArrayParameter();
		readonly FloatArrayParameter testFloatArrayParameter2 = new FloatArrayParameter();
		readonly FloatArrayParameter testFloatArrayParameter3 = new FloatArrayParameter();
		readonly DoubleArrayParameter testDoubleArrayParameter = new DoubleArrayParameter();
		readonly DoubleArrayParameter testDoubleArrayParameter2 = new DoubleArrayParameter();
		readonly DoubleArrayParameter testDoubleArrayParameter3 = new DoubleArrayParameter();
		readonly StringArrayParameter testStringArrayParameter = new StringArrayParameter();
		readonly StringArrayParameter testStringArrayParameter2 = new StringArrayParameter();
		readonly StringArrayParameter testStringArrayParameter3 = new StringArrayParameter();

		// Test for locked parameters
		readonly IntParameter testLockedIntParameter = new IntParameter();
		readonly FloatParameter testLockedFloatParameter = new FloatParameter();
		readonly DoubleParameter testLockedDoubleParameter = new DoubleParameter();
		readonly StringParameter testLockedStringParameter = new StringParameter();
		readonly BoolParameter testLockedBoolParameter = new BoolParameter();
		readonly IntArrayParameter testLockedIntArrayParameter = new IntArrayParameter();
		readonly FloatArrayParameter testLockedFloatArrayParameter = new FloatArrayParameter();
		readonly DoubleArrayParameter testLockedDoubleArrayParameter = new DoubleArrayParameter();
		readonly StringArrayParameter testLockedStringArrayParameter = new StringArrayParameter();

		/// <summary>
		/// ctor
		/// </summary>
		public AccessControlManager()
		{

			//	defaults - prior to possible loading of stored configuration
			userNameLastLogin	= "Administrator";
			// These defaults hold until LoadState overwrites them with stored values, so with no
			// stored state a login dialog asked to use auto-login logs in Administrator without a
			// prompt.
			autoLoginUserName	= "Administrator";
			autoLogin			= true;


			userAccounts	= new ArrayList();
			observers		= new ArrayList();
			name = "AccessControlManager";

			accessLevels = new ArrayList();
			// Table of the three levels, ordered from the most restricted to the unrestricted
			// according to their texts; ACCESS_INSTALLATION is listed under the name
			// Administrator.
			accessLevels.Add(new AccessLevel(AccessLevelEnum.ACCESS_OBSERVER, "Observer", 
				"Restrictions : No installation operations. No parameter changes, which" +
				" affect data collection and oprator speciefied output"));
			accessLevels.Add(new AccessLevel(AccessLevelEnum.ACCESS_OPERATOR, "Operator", 
				"Restrictions : No installation operations"));
			accessLevels.Add(new AccessLevel(AccessLevelEnum.ACCESS_INSTALLATION, "Administrator", "No restrictions"));

			//	Parameter Tests
			//
			paramProv.Add(testIntParameter.Initialize("testInt", "description of testInt", 1));
			paramProv.Add(testFloatParameter.Initialize("testFloat", "description of testFloat", 2.0f));
			paramProv.Add(testDoubleParameter.Initialize("testDouble", "description of testDouble", 3.0));
			paramProv.Add(testStringParameter.Initialize("testString", "description of testString", "abcdef"));
			paramProv.Add(testBoolParameter.Initialize("testBool", "description of testBool", false));

			paramProv.Add(testIntArrayParameter.Initialize("testIntArray", "description of testIntArray", new int[10]));
			paramProv.Add(testIntArrayParameter2.Initialize("testIntArray2", "description of testIntArray2", new int[1]));
			paramProv.Add(testIntArrayParameter3.Initialize("testIntArray3", "description of testIntArray3", new int[4]));

			paramProv.Add(testFloatArrayParameter.Initialize("testFloatArray", "description of testFloatArray", new float[10]));
			paramProv.Add(testFloatArrayParameter2.Initialize("testFloatArray2", "description of testFloatArray2", new float[1]));
			paramProv.Add(testFloatArrayParameter3.Initialize("testFloatArray3", "description of testFloatArray3", new float[4]));

			paramProv.Add(testDoubleArrayParameter.Initialize("testDoubleArray", "description of testDoubleArray", new double[10]));
			paramProv.Add(testDoubleArrayParameter2.Initialize("testDoubleArray2", "description of testDoubleArray2", new double[1]));
			paramProv.Add(testDoubleArrayParameter3.Initialize("testDoubleArray3", "description of testDoubleArray3", new double[4]));

			paramProv.Add(testStringArrayParameter.Initialize("testStringArray", "description of testStringArray", new string[10]));
			paramProv.Add(testStringArrayParameter2.Initialize("testStringArray2", "description of testStringArray2", new string[1]));
			paramProv.Add(testStringArrayParameter3.Initialize("testStringArray3", "description of testStringArray3", new string[4]));

			// Fills each string array with "String 0", "String 1" and so on up to its length: ten
			// entries for the first, one for the second and four for the third.
			for (int i = 0; i < testStringArrayParameter.Length; ++i)
			{
				testStringArrayParameter[i] = "String " + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}

			for (int i = 0; i < testStringArrayParameter2.Length; ++i)
			{
				testStringArrayParameter2[i] = "String " + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}

			for (int i = 0; i < testStringArrayParameter3.Length; ++i)
			{
				testStringArrayParameter3[i] = "String " + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}

            // Starts empty; an empty or unrecognised value matches no case in
            // paramProv_ParameterChanged and does nothing.
            paramProv.Add(onCommandParameter.Initialize("OnCommand", "Send commands", ""));


			testIntParameter.UpdateAttribute("AccessLevel", 5);

			// Only testFloat is given a range here, from -100 to 100.
			testFloatParameter.MinValue = -100;
			testFloatParameter.MaxValue =  100;

			paramProv.Add(testLockedIntParameter.Initialize("testLockedIntParameter", "description of testLockedIntParameter", 1));
			paramProv.Add(testLockedFloatParameter.Initialize("testLockedFloatParameter", "description of testLockedFloatParameter", 1.0f));
			paramProv.Add(testLockedDoubleParameter.Initialize("testLockedDoubleParameter", "description of testLockedDoubleParameter", 1.0));
			paramProv.Add(testLockedStringParameter.Initialize("testLockedStringParameter", "description of testLockedStringParameter", "test"));
			paramProv.Add(testLockedBoolParameter.Initialize("testLockedBoolParameter", "description of testLockedBoolParameter", true));
			paramProv.Add(testLockedIntArrayParameter.Initialize("testLockedIntArrayParameter", "description of testLockedIntArrayParameter", new int[10]));
			paramProv.Add(testLockedFloatArrayParameter.Initialize("testLockedFloatArrayParameter", "description of testLockedFloatArrayParameter", new float[10]));
			paramProv.Add(testLockedDoubleArrayParameter.Initialize("testLockedDoubleArrayParameter", "description of testLockedDoubleArrayParameter", new double[10]));
			paramProv.Add(testLockedStringArrayParameter.Initialize("testLockedStringArrayParameter", "description of testLockedStringArrayParameter", new string[10]));

			// Locks all nine locked-test parameters, then unlocks the int one again, so after
			// construction it is the only one of the nine left unlocked.
			testLockedIntParameter.Lock();
			testLockedFloatParameter.Lock();
			testLockedDoubleParameter.Lock();
			testLockedStringParameter.Lock();
			testLockedBoolParameter.Lock();
			testLockedIntArrayParameter.Lock();
			testLockedFloatArrayParameter.Lock();
			testLockedDoubleArrayParameter.Lock();
			testLockedStringArrayParameter.Lock();

			testLockedIntParameter.Unlock();


			// Routes parameter writes to paramProv_ParameterChanged; ReleaseServices removes this
			// handler again.
			paramProv.ParameterChanged += paramProv_ParameterChanged;

		}

		#region IObjectRunContol Implementation
		//======================================================
		public void Start()
		{
		}

		public void LoadConfiguration(object pUnkConfigManager)
		{
			try
			{
				// Kept in the field so later account edits can write back; a manager that does not
				// implement IStructuredParameterStorageDN leaves it null, and then only the
				// built-in accounts are created.
				configStorage = pUnkConfigManager as IStructuredParameterStorageDN;

				/// Built-in accounts. 
				/// Allways avaliable and can not be deleted
				UserAccount account;

				/// Add Administrator
				account = new UserAccount();
				// Built-in accounts are created before storage is read, so stored keys with their
				// names update them instead of adding second entries; BuiltIn makes them
				// undeletable and fixes their name and level.
				account.AccessLevel = (int)AccessLevelEnum.ACCESS_INSTALLATION;
				account.UserName = "Administrator";
				account.Password = "";
				account.Description = "Built-in account";
				account.BuiltIn = true;
				userAccounts.Add(account);

				/// Add Operator
				account = new UserAccount();
				account.AccessLevel = (int)AccessLevelEnum.ACCESS_OPERATOR;
				account.UserName = "Operator";
				account.Password = "";
				account.Description = "Built-in account";
				account.BuiltIn = true;
				userAccounts.Add(account);

				/// Add Observer
				account = new UserAccount();
				account.AccessLevel = (int)AccessLevelEnum.ACCESS_OBSERVER;
				account.UserName = "Observer";
				account.Password = "";
				account.Description = "Built-in account";
				account.BuiltIn = true;
				userAccounts.Add(account);

				/// Add built-in Lornevia acount
				account = new UserAccount();
				// The fourth built-in account is a second operator-level account, with an empty
				// password like the others.
				account.AccessLevel = (int)AccessLevelEnum.ACCESS_OPERATOR;
				account.UserName = "Lornevia";
				account.Password = "";
				account.Description = "Built-in account";
				account.BuiltIn = true;
				userAccounts.Add(account);


				// Without storage the list holds only the four built-ins.
				if (configStorage != null)
				{
					try
					{
						string keyName = null;
						ParamStg paramStg;
						UserAccount foundAccount;

						// Walks the top-level keys; each key name is an account's UserName, as
						// SaveConfiguration writes them, and a null or empty name ends the walk.
						configStorage.GetFirstKey_r(ref keyName);

						/// Loop though all keys
						while ((keyName != null) && (keyName != ""))
						{
							Trace.WriteLine(this, keyName);

							// Values are read inside the key, and LeaveKey_r must exit it before
							// GetNextKey_r moves on to the next sibling.
							configStorage.EnterKey_r(keyName);

							paramStg = new ParamStg(configStorage);

							foundAccount = null;

							/// Find the account in the local list
							foreach (UserAccount existingAccount in userAccounts)
							{
								// String == is an exact, case-sensitive match; for example, a
								// stored key "Operator" updates the built-in Operator, while
								// "operator" becomes a separate account.
								if (existingAccount.UserName == keyName)
								{
									foundAccount = existingAccount;
									break;
								}
							}

							/// If the account was found - update it
							if (foundAccount != null)
							{
								// Built-in accounts keep their coded level and name; only Password
								// and Description come from storage, which mirrors what
								// SaveAccount writes for them.
								if (!foundAccount.BuiltIn)
								{
									foundAccount.AccessLevel = paramStg.GetLongValue("AccessLevel", foundAccount.AccessLevel);
									foundAccount.UserName = paramStg.GetStrValue("Name", foundAccount.UserName);
								}

								foundAccount.Password = paramStg.GetStrValue("Password", foundAccount.Password);
								foundAccount.Description = paramStg.GetStrValue("Description", foundAccount.Description);
							}
							else
							{
								// A key with no matching account becomes a new non-built-in
								// account; missing values default to level 0, name "Unknown" and
								// an empty password and description, so a key that lacks Name is
								// listed as "Unknown" rather than under its key name.
								account = new UserAccount();
								account.AccessLevel = paramStg.GetLongValue("AccessLevel", 0);
								account.UserName = paramStg.GetStrValue("Name", "Unknown");
								account.Password = paramStg.GetStrValue("Password", "");
								account.Description = paramStg.GetStrValue("Description", "");
								userAccounts.Add(account);
							}

							configStorage.LeaveKey_r();
							configStorage.GetNextKey_r(ref keyName);
						}
					}
					catch(Exception)
					{
					}
				}

			}
			catch (Exception e)
			{
				// A failure outside the key walk is written to the trace; failures inside the walk
				// are swallowed by the inner handler, which keeps whatever accounts were read
				// before the error.
				StringBuilder msg = new StringBuilder("Catched execption: ");
				msg.Append(e);
				Trace.WriteLine(this, msg.ToString());
			}
		}

		public void AcquireServices(object pUnkRunContext)
		{
			try
			{
				// Kept for the screen-manager lookup in ShowLoginDialog and for the forms'
				// initialization arguments.
				integrator = pUnkRunContext as IComponentIntegrator;
				ServiceLocator serviceLocator = new ServiceLocator(pUnkRunContext);
				IStatusMessageSink3 sink = serviceLocator.LocateService(typeof(IStatusMessageSink3)) as IStatusMessageSink3;

				if (sink != null)
				{
					// Message logging is set up only when the run context provides
					// IStatusMessageSink3; any exception here is swallowed, so this host call
					// never fails.
					MsgLog.Initialize(sink);
				}
			}
			catch(Exception)
			{}
		}

		public void ReleaseServices()
		{
			// Dropping both storage references means later account edits no longer write to
			// storage.
			configStorage = null;
			stateStorage = null;

			paramProv.ParameterChanged -= paramProv_ParameterChanged;
		}

		public void Stop()
		{
		}

		public void SaveConfiguration(object pUnkConfigManager)
		{
			try
			{
				// Replaces the stored configuration reference with this argument; an argument that
				// is not IStructuredParameterStorageDN clears the reference and skips the save.
				configStorage = pUnkConfigManager as IStructuredParameterStorageDN;
				if (configStorage != null)
				{
					foreach (UserAccount account in userAccounts)
					{
						// Writes one key per account, named by its UserName, which is the key
						// LoadConfiguration matches against; unlike SaveAccount it also writes
						// Name and AccessLevel for built-ins, which the loader ignores, and a null
						// Description is stored as "xx".
						configStorage.EnterKey_r(account.UserName);
						configStorage.SetStrValue_r("Password", account.Password);
						configStorage.SetLongValue_r("AccessLevel", account.AccessLevel);
						configStorage.SetStrValue_r("Name", account.UserName);
						configStorage.SetStrValue_r("Description", (account.Description!=null)?account.Description:"xx");
						configStorage.LeaveKey_r();
					}
				}
			}
			catch (Exception e)
			{
				StringBuilder msg = new StringBuilder("Catched execption: ");
				msg.Append(e);
				Trace.WriteLine(this, msg.ToString());
			}
		}
		//======================================================

		/// IObjectInfo Implementation
		//======================================================
		public void EnumSubObjects(out object ppIUnkEnum)
		{
			// Hands out the live account list itself, so the caller sees later additions and
			// removals.
			ppIUnkEnum = userAccounts;
		}

		public object Owner
		{
			get { return null; }
		}

		public string CLSID
		{
			get { return null; }
		}

		public string Description
		{
			get { return this.description; }
			set { this.description = value; }
		}

		public int ID
		{
			get { return this.id; }
			set { this.id = value; }
		}

		public object MetaObject
		{
			get { return null;  }
		}

		public string Name
		{
			get { return this.name;  }
			set { this.name = value; }
		}

		public int SubObjectsCount
		{
			// Counts every account, built-ins included, which matches the list EnumSubObjects
			// returns.
			get { return userAccounts.Count; }
		}

		//======================================================
		/// IAccessControlManager interface
		//
		public void RemoveObserver(object pObserver)
		{
			// Matches by reference identity and breaks right after the removal, because an
			// ArrayList enumerator throws if it advances after the list has changed.
			foreach (IAccessControlObserver observer in observers)
			{
				if (object.ReferenceEquals(pObserver, observer))
				{
					observers.Remove(observer);
					break;
				}
			}
		}

		public void GetGeneralAccessLevel(out int pAccessLevel)
		{
			// With nobody logged in, the level reported is ACCESS_OBSERVER.
			if (currentLocalUser != null)
                pAccessLevel = currentLocalUser.AccessLevel;
			else
				pAccessLevel = (int)AccessLevelEnum.ACCESS_OBSERVER;
		}

		public void AddObserver(object pObserver, out int pAccessLevel)
		{
			IAccessControlObserver observer = pObserver as IAccessControlObserver;
			if (observer != null)
			{
				// Stores the original object; notifications later cast it back to
				// IAccessControlObserver.
				observers.Add(pObserver);
				// Returns the current level at once, so a new observer starts in step without
				// waiting for the next Login or Logout.
				GetGeneralAccessLevel(out pAccessLevel);
			}
			else
				throw new ArgumentException("Observer must expose IAccessControlObserver interface");
		}

		//	IUserAccountManager interface
		//
		public void RemoveAccount(string userName)
		{
			foreach (UserAccount account in userAccounts)
			{
				// string.CompareTo is culture-sensitive; a null userName throws
				// NullReferenceException as soon as there is an account to compare with.
				if (userName.CompareTo(account.UserName) == 0)
				{
					// The built-in check comes first, so for a built-in account neither storage
					// nor the list is touched.
					if (account.BuiltIn)
					{
						throw new ArgumentException("Built-in accounts can not be removed");
					}

					//	remove account configuration
					string keyName = null;
					// Without configuration storage, keyName stays null, the key loop is skipped,
					// and only the in-memory account is removed.
					if (configStorage != null)
						configStorage.GetFirstKey_r(ref keyName);
					while ((keyName != null) && (keyName != ""))
					{
						if (keyName.CompareTo(account.UserName) == 0)
						{
							// Deleting a key needs IElementRemover on the same storage object; if
							// the object lacks it, the cast throws InvalidCastException and the
							// account stays in the list.
							IElementRemover remover = (IElementRemover) configStorage;
							remover.DeleteKey(keyName);
							break;
						}
						configStorage.GetNextKey_r(ref keyName);
					}
					// The removal inside the foreach is followed by break, so the enumerator is
					// not advanced over the changed list.
					userAccounts.Remove(account);
					break;
				}
			}
		}

		public void EnumUserAccounts(out object ppAccounts)
		{
			ppAccounts = userAccounts;
		}

        public void AddAccount(string userName, string Password, int AccessLevel, string Description)
        {
            //  check that account does not exist
            foreach (UserAccount account in userAccounts)
            {
                // Rejects any name equal under string.CompareTo to an existing one, so Login,
                // which takes the first match, can always reach the new account.
                if (userName.CompareTo(account.UserName) == 0)
                {
                    throw new ArgumentException("User name already exists");
                }
            }

            // New accounts are never BuiltIn, so RemoveAccount can delete them later.
            UserAccount newAccount = new UserAccount();
            newAccount.AccessLevel = AccessLevel;
            newAccount.UserName = userName;
            newAccount.Password = Password;
            newAccount.Description = Description;

            userAccounts.Add(newAccount);

            // Rewrites every account under its key in the current configuration storage, and
            // passing the field reassigns it to itself; with no storage yet, the new account
            // exists in memory only.
            SaveConfiguration(configStorage);
        }

        public void AddAccountEx(object pAccount)
        {
        }

		public void GetFirstAccessLevel(out AccessLevelEnum pLevel, out string pLevelName, out string pLevelDescription)
		{
			// Always reports ACCESS_OBSERVER with a null name and description; the filled level
			// table can be reached only through AccessLevels.
			pLevel   = AccessLevelEnum.ACCESS_OBSERVER;
			pLevelName = null;
			pLevelDescription = null;
		}

		public void GetNextAccessLevel(out AccessLevelEnum pLevel, out string pLevelName, out string pLevelDescription)
		{
			// Returns the same fixed values as GetFirstAccessLevel.
			pLevel   = AccessLevelEnum.ACCESS_OBSERVER;
			pLevelName = null;
			pLevelDescription = null;
		}

		//	IAccessControlMMI interface
		//	IAccessControl interface
		public void Login(string bstrName, string bstrPassword)
		{
			// Clearing the user first means that any failed attempt also logs out the previous
			// user.
			currentLocalUser = null;
			foreach (UserAccount account in userAccounts)
			{
				if (bstrName.CompareTo(account.UserName) == 0)
				{
					// The first account whose name matches decides the outcome; a password
					// mismatch there fails at once, without checking later accounts.
					if (bstrPassword.CompareTo(account.Password) == 0)
					{
						currentLocalUser = account;

						foreach (IAccessControlObserver observer in observers)
						{
							observer.NotifyGeneralAccessLevelChanged(currentLocalUser.AccessLevel);
						}

						return;
					}
					else
					{
						// On failure, observers are told level 0 before the exception is thrown,
						// the same value Logout sends.
						foreach (IAccessControlObserver observer in observers)
						{
							observer.NotifyGeneralAccessLevelChanged(0);
						}
						throw new System.UnauthorizedAccessException("Wrong password");
					}
				}
			}
			// Reached only when no account name matched, since both match branches leave the
			// method.
			if (currentLocalUser == null)
			{
				foreach (IAccessControlObserver observer in observers)
				{
					observer.NotifyGeneralAccessLevelChanged(0);
				}
				throw new System.UnauthorizedAccessException("Unknown user"); //User name does not exist
			}
		}

		public void Logout()
		{
			// Logout also turns auto-login off, so the next ShowLoginDialog shows the dialog even
			// when asked to auto-login, until the dialog turns auto-login on again.
			currentLocalUser = null;
			autoLoginUserName = null;
			autoLogin         = false;
			
			foreach (IAccessControlObserver observer in observers)
			{
				observer.NotifyGeneralAccessLevelChanged(0);
			}
		}

		public void GetAccessLevel(string bstrName, string bstrPassword, out int pAccessLevel)
		{
			// Checks credentials the same way Login does but changes neither the current user nor
			// the observers; a correct Operator password, for example, returns the operator level
			// while the logged-in user stays as it was.
			pAccessLevel = 0;
			foreach (UserAccount account in userAccounts)
			{
				if (bstrName.CompareTo(account.UserName) == 0)
				{
					if (bstrPassword.CompareTo(account.Password) == 0)
					{
						pAccessLevel = account.AccessLevel;
						return;
					}
					else
					{
						throw new System.UnauthorizedAccessException("Wrong password");
					}
				}
			}
			throw new System.UnauthorizedAccessException("Unknown user");
		}

		//	IAccessControl properties
		public string CurrentUserName
		{
			get 
			{ 
				if (currentLocalUser == null)
					return null;

				return currentLocalUser.UserName; 
			}
		}

		public int IsLoggedIn
		{
			get 
			{ 
				if (currentLocalUser != null)
					return 1;

				return 0;
			}
		}

		public void ShowEditUserDialog()
		{

		}

		public void ShowAddUserDialog()
		{
			try
			{
				UserAccountManagementForm frmUserManager = new UserAccountManagementForm(this);
				// The form receives the run context and the state storage from the last LoadState
				// or SaveState call; any failure is shown in a message box and does not reach the
				// caller.
				frmUserManager.Initialize(new object[] { integrator, stateStorage });
				frmUserManager.Activate(0);
			}
			catch(Exception exception)
			{
				MessageBox.Show(exception.Message);
			}
		}
       

		public void ShowLoginDialog(int useAutoLogin)
		{
			try
			{
				/// Check if we should do a automatically login

				if (useAutoLogin > 0) 
				{
					// Auto-login needs the caller's flag, the stored autoLogin flag and a
					// non-empty name; for example, the constructor defaults with no stored state
					// log in Administrator without a dialog.
					if ((autoLogin == true) && (autoLoginUserName != null) && (autoLoginUserName.Length > 0))
					{
						foreach (UserAccount userAccount in userAccounts)
						{
							if (autoLoginUserName.CompareTo(userAccount.UserName) == 0)
							{
								try
								{
									// Uses the account's own stored password; if Login still
									// throws, the code breaks out to the normal dialog instead of
									// passing the exception on.
									Login(autoLoginUserName, userAccount.Password);
									return;
								}
								catch (UnauthorizedAccessException)
								{
									break;
								}
							}
						}
					}
				}

				IDisplayContainer2	displayContainer = null;

				// The dialog title comes from the first IDisplayContainer2 among the screen
				// manager's sub-objects; if none is found, the title stays null.
				IObjectInfo objectinfo = (ServiceLocator.LocateService(integrator, typeof(IScreenManager))) as IObjectInfo;

				if (objectinfo != null)
				{

					object obj;
					objectinfo.EnumSubObjects(out obj);

					ComEnumUnknown enumeratedObjects = new ComEnumUnknown(obj);

					if (enumeratedObjects.IsOK())
					{
						foreach (Object enumObject in enumeratedObjects)
						{
							displayContainer = enumObject as IDisplayContainer2;

							if (displayContainer != null)
							{
								break;
							}
						}
					}
				}

                string containerTitle = null;

                if (displayContainer != null)
                {
                    containerTitle = displayContainer.ApplicationName;
                }

				LoginFrm loginForm = new LoginFrm(this, userNameLastLogin, autoLogin, containerTitle);
				loginForm.Initialize(new object[] { integrator });
				// Only a non-zero result from Activate updates the remembered name and auto-login
				// choice that SaveState persists.
				if (loginForm.Activate(0) != 0)
				{
					userNameLastLogin = loginForm.userName;
					autoLogin         = loginForm.autoLogin;
					// When auto-login is switched off, the previous autoLoginUserName is kept; it
					// is ignored while autoLogin is false.
					if (autoLogin)
						autoLoginUserName = loginForm.userName;
				}
			}
			catch(Exception exception)
			{
				MessageBox.Show(exception.Message);
			}
		}

		public void ShowChangePasswordDialog()
		{
			// Without a logged-in user there is no account to edit, and no dialog is shown.
			if (currentLocalUser == null)
			{
				return;
			}
			ChangePasswordForm changePasswordForm = new ChangePasswordForm(currentLocalUser, true);
			changePasswordForm.Initialize(new object[] { integrator });
			// A result of 1 persists only the current account; the form was given this same
			// UserAccount object, so SaveAccount writes that object's fields as they stand after
			// the dialog.
			if (1 == changePasswordForm.Activate(0))
			{
				SaveAccount(currentLocalUser);
			}
		}
		//======================================================

		// IAccessControlManager Methods
		//======================================================

		public IEnumerator UserAccounts()
		{
			// Enumerates the live list; adding or removing accounts during the enumeration makes
			// the enumerator throw.
			return userAccounts.GetEnumerator();
		}

		public ArrayList AccessLevels
		{
			get { return accessLevels; }
		}

		internal void SaveAccount(UserAccount account)
		{
			// A null account, or missing storage, writes nothing.
			if (account == null)
			{
				return;
			}

			if (configStorage != null)
			{
				configStorage.EnterKey_r(account.UserName);
				configStorage.SetStrValue_r("Password", account.Password);
				configStorage.SetStrValue_r("Description", (account.Description!=null)?account.Description:"xx");
				// Built-ins get only Password and Description, the same fields LoadConfiguration
				// reads back for them.
				if (!account.BuiltIn)
				{
					configStorage.SetStrValue_r("Name", account.UserName);
					configStorage.SetLongValue_r("AccessLevel", account.AccessLevel);
				}
				configStorage.LeaveKey_r();
			}
		}

		//======================================================
        #region IPersistState implementation
        /// <summary>
        /// Loads the login state
        /// </summary>
        /// <param name="pUnkStateContext"></param>
        /// <param name="bPartialLoad"></param>
        /// <param name="pIUnkClientsEnum"></param>
        public void LoadState(object pUnkStateContext, bool bPartialLoad, object pIUnkClientsEnum)
        {
            // Kept for the user management form. Stored values override the current fields, which
            // act as defaults when a value is absent; with no stored autoLogin, for example, the
            // constructor's true remains.
            stateStorage = pUnkStateContext as IStructuredParameterStorage;
            if (stateStorage != null)
            {
                ParamStg state = new ParamStg(stateStorage);

                userNameLastLogin = state.GetStrValue("userNameLastLogin", this.userNameLastLogin);
                autoLoginUserName = state.GetStrValue("autoLoginUserName", this.autoLoginUserName);
                autoLogin = state.GetBoolValue("autoLogin", this.autoLogin);
            }
        }

        public void SaveState(object pUnkStateContext, bool bPartialSave, object pIUnkClientsEnum)
        {
            // Writes the three login preferences that LoadState reads; the account list is saved
            // separately by SaveConfiguration.
            stateStorage = pUnkStateContext as IStructuredParameterStorage;
            if (stateStorage != null)
            {
                ParamStg state = new ParamStg(stateStorage);

                state.SetStrValue("userNameLastLogin", this.userNameLastLogin);
                state.SetStrValue("autoLoginUserName", this.autoLoginUserName);
                state.SetBoolValue("autoLogin", this.autoLogin);
            }
        }
        #endregion end (IPersistState implementation)
		//======================================================

		void ParameterProviderTestThread()
		{
			// Each pass bumps testInt, spreads values derived from it into the arrays and notifies
			// subscribers; across passes, index runs 1 to 9 and then 0, because the modulo by the
			// ten-element array wraps it.
			int index = 0;
			for (int i = 0; i < 100000000; ++i)
			{
				int val;

				val = testIntParameter;
				// testInt reads as its int value; when it holds 1, for example, val becomes 2,
				// testFloat becomes 2.8 and testDouble becomes 2.8.
				testIntParameter.Set(++val);
				testFloatParameter.Set(val*1.4f);
				testDoubleParameter.Set(val*1.4);

				// Each element write through the indexer is followed by a NotifyChanged call on
				// the same parameter.
				testIntArrayParameter[index++] = val;
				testIntArrayParameter.NotifyChanged();

				index %= testIntArrayParameter.Length;

				int[] tmp;
                // The second array gets index copies of the current int: with index 3 it holds
                // three copies, its last copy lands in element 3 of the first array, and the third
                // array is resized to 3 and copied from it.
                tmp = new int[index];
				
				for (int j = 0; j < tmp.Length; ++j)
				{
					tmp[j] = testIntParameter;
				}

				testIntArrayParameter2.Set(tmp);

				testIntArrayParameter[index] = testIntArrayParameter2[testIntArrayParameter2.Length-1];
				testIntArrayParameter.NotifyChanged();

				int c = 0;
				// Resizing to the source length before copying keeps the counter c within range.
				testIntArrayParameter3.Resize(testIntArrayParameter2.Length);
				foreach (int a in testIntArrayParameter2)
				{
					testIntArrayParameter3[c++] = a;
				}

				testIntArrayParameter3.NotifyChanged();

				testFloatArrayParameter[index] = val*1.4f;
				testFloatArrayParameter.NotifyChanged();

				float[] tmp2;
				tmp2 = new float[index];

				for (int j = 0; j < tmp2.Length; ++j)
				{
					tmp2[j] = testFloatParameter;
				}

				testFloatArrayParameter2.Set(tmp2);

				testFloatArrayParameter[index] = testFloatArrayParameter2[testFloatArrayParameter2.Length-1];
				testFloatArrayParameter.NotifyChanged();

				c = 0;
				testFloatArrayParameter3.Resize(testFloatArrayParameter2.Length);
				foreach (float a in testFloatArrayParameter2)
				{
					testFloatArrayParameter3[c++] = a;
				}

				testFloatArrayParameter3.NotifyChanged();

				testDoubleArrayParameter[index] = val*1.4;
				testDoubleArrayParameter.NotifyChanged();

				double[] tmp3;
				tmp3 = new double[index];

				for (int j = 0; j < tmp3.Length; ++j)
				{
					tmp3[j] = testDoubleParameter;
				}

				testDoubleArrayParameter2.Set(tmp3);

				testDoubleArrayParameter[index] = testDoubleArrayParameter2[testDoubleArrayParameter2.Length-1];
				testDoubleArrayParameter.NotifyChanged();

				c = 0;
				testDoubleArrayParameter3.Resize(testDoubleArrayParameter2.Length);
				foreach (double a in testDoubleArrayParameter2)
				{
					testDoubleArrayParameter3[c++] = a;
				}

				testDoubleArrayParameter3.NotifyChanged();

				// Every string element gets the same text built from index, for example "string3"
				// on a pass where index is 3.
				string str = string.Format(System.Globalization.CultureInfo.InvariantCulture, "string{0}", index);
				for (int j = 0; j < testStringArrayParameter.Length; ++j)
				{
					testStringArrayParameter[j] = str;
				}
				testStringArrayParameter.NotifyChanged();

				// Joining the current thread with a timeout waits the full 1000 ms, which spaces
				// the updates about a second apart.
				System.Threading.Thread.CurrentThread.Join(1000);
			}
		}
		#endregion

		#region IDebugComponent3
		//======================================================
		public void GetDebugView(out string pbstrProg)
		{
		    // The debug host receives the UserControl program id assigned last.
		    pbstrProg = "Lornevia.AccessCtrl.AccessControlManagerDbgForm";

		    // Use UserControl avalible for IDebugComponent3 interface
		    pbstrProg = "Lornevia.AccessCtrl.UserControl";
		}

        public void SetCallback(object punkObject)
        {
        }

		//======================================================
		#endregion

		#region IParameterProviderDN
		//======================================================

		public object GetParameter(string bstrParameterName)
		{
			// This member and every other member of the region forward unchanged to paramProv, so
			// callers see exactly the parameters registered in the constructor, including
			// OnCommand.
			return paramProv.GetParameter(bstrParameterName);
		}

		public void SetParameter(string bstrParameterName, object vPar)
		{
			paramProv.SetParameter(bstrParameterName, vPar);
		}

		public void SetParameterAttribute_r(string parameterName, string attributeName, object attributeValue, out int result)
		{
			paramProv.SetParameterAttribute_r(parameterName, attributeName, attributeValue, out result);
		}

		public void SerializeParameterInfo_r(string parameterName, object storage, out int result)
		{
			paramProv.SerializeParameterInfo_r(parameterName, storage, out result);
		}

		public void GetParameter_r(string parameterName, out object parameterValue, out int result)
		{
			paramProv.GetParameter_r(parameterName, out parameterValue, out result);
		}

		public void SubscribeEx1_r(string parameterName, object notificationCallback, out int cookie, out object parameterValue, out int result)
		{
			paramProv.SubscribeEx1_r(parameterName, notificationCallback, out cookie, out parameterValue, out result);
		}

		public void GetNextParameter_r(out string parameterName, out int result)
		{
			paramProv.GetNextParameter_r(out parameterName, out result);
		}

		public void SetParameterByTime_r(string parameterName, object parameterValue, ulong time, out int result)
		{
			paramProv.SetParameterByTime_r(parameterName, parameterValue, time, out result);
		}

		public void CloseSubscriptionEx_r(string parameterName, int cookie, out int result)
		{
			paramProv.CloseSubscriptionEx_r(parameterName, cookie, out result);
		}

		public void GetParameterAttribute_r(string parameterName, string attributeName, out object attribute, out int result)
		{
			paramProv.GetParameterAttribute_r(parameterName, attributeName, out attribute, out result);
		}

		public void GetParameterCount_r(out int count, out int result)
		{
			paramProv.GetParameterCount_r(out count, out result);
		}

		public void EnumParameters_r(out object enumerator, out int result)
		{
			paramProv.EnumParameters_r(out enumerator, out result);
		}

		public void GetParameterByTime_r(string parameterName, ulong time, out object parameterValue, out int result)
		{
			paramProv.GetParameterByTime_r(parameterName, time, out parameterValue, out result);
		}

		public void FindParameter_r(string parameterName, out object Parameter, out int result)
		{
			paramProv.FindParameter_r(parameterName, out Parameter, out result);
		}

		public void SetParameter_r(string parameterName, object parameterValue, out int result)
		{
			paramProv.SetParameter_r(parameterName, parameterValue, out result);
		}

		public void SubscribeEx_r(string parameterName, object notificationCallback, int cookie, out int result)
		{
			paramProv.SubscribeEx_r(parameterName, notificationCallback, cookie, out result);
		}

		public void GetFirstParameter_r(out string parameterName, out int result)
		{
			paramProv.GetFirstParameter_r(out parameterName, out result);
		}

		public void GetErrorInformation(out string info)
		{
			paramProv.GetErrorInformation(out info);
		}

		//======================================================
		#endregion

        private void paramProv_ParameterChanged(object sender, ParameterChangedEventArgs args)
        {
            // Only writes to OnCommand act here; changes to other parameters are ignored.
            switch (args.Name)
            {
                case "OnCommand":
                    // A non-string or unrecognised value matches no case and does nothing; "LogIn"
                    // opens the login dialog with auto-login off, so the dialog always appears.
                    switch (args.Value as string)
                    {
                        case "LogIn":
                            ShowLoginDialog(0);
                            break;
                        case "UsersAndPassword":
                            ShowAddUserDialog();
                            break;
                    }
                    break;
            }
        }
	}
}
