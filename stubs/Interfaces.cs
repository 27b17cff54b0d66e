// Stand-in for the maker's library Lornevia.CommonAndInterfaces: the interfaces through which the host
// and the component call each other, with only the members that they call.
using System.Collections;

namespace Lornevia.CommonAndInterfaces.Interop.Object
{
	/// <summary>
	/// Run control: the host loads, starts, stops and saves a component through it
	/// </summary>
	public interface IObjectRunControl
	{
		void LoadConfiguration(object pUnkConfigManager);
		void AcquireServices(object pUnkRunContext);
		void Start();
		void Stop();
		void SaveConfiguration(object pUnkConfigManager);
		void ReleaseServices();
	}

	/// <summary>
	/// Later version of the run control; adds nothing that is called here
	/// </summary>
	public interface IObjectRunControl2 : IObjectRunControl
	{
	}

	/// <summary>
	/// An object that describes itself: name, description, id and its sub-objects
	/// </summary>
	public interface IObjectInfo
	{
		string Name { get; set; }
		string Description { get; set; }
		int ID { get; set; }
		int SubObjectsCount { get; }
		void EnumSubObjects(out object ppIUnkEnum);
	}
}

namespace Lornevia.CommonAndInterfaces.Interop.AccessControl
{
	public enum AccessLevelEnum
	{
		ACCESS_OBSERVER = 0,
		ACCESS_OPERATOR = 1,
		ACCESS_INSTALLATION = 2
	}

	public interface IAccessControlObserver
	{
		void NotifyGeneralAccessLevelChanged(int accessLevel);
	}

	public interface IAccessControlManager
	{
		void AddObserver(object pObserver, out int pAccessLevel);
		void RemoveObserver(object pObserver);
		void GetGeneralAccessLevel(out int pAccessLevel);
	}

	public interface IUserAccountManager
	{
		void AddAccount(string userName, string Password, int AccessLevel, string Description);
		void RemoveAccount(string userName);
		void EnumUserAccounts(out object ppAccounts);
	}

	public interface IAccessControl
	{
		void Login(string bstrName, string bstrPassword);
		void Logout();
		void GetAccessLevel(string bstrName, string bstrPassword, out int pAccessLevel);
		string CurrentUserName { get; }
		int IsLoggedIn { get; }
		void ShowLoginDialog(int useAutoLogin);
		void ShowAddUserDialog();
	}

	public interface IAccessControlMMI
	{
		void ShowChangePasswordDialog();
	}
}

namespace Lornevia.CommonAndInterfaces.Interop.ComponentManagement
{
	/// <summary>
	/// The host's component integrator; it serves its services through System.IServiceProvider
	/// </summary>
	public interface IComponentIntegrator
	{
	}
}

namespace Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage
{
	/// <summary>
	/// Named values at the current key
	/// </summary>
	public interface IStructuredParameterStorage
	{
		void SetStrValue_r(string name, string value);
		void SetLongValue_r(string name, int value);
		/// <summary>Gives null where the value is missing</summary>
		void GetStrValue_r(string name, out string value);
	}

	/// <summary>
	/// Named values in a tree of keys
	/// </summary>
	public interface IStructuredParameterStorageDN : IStructuredParameterStorage
	{
		void GetFirstKey_r(ref string keyName);
		void GetNextKey_r(ref string keyName);
		void EnterKey_r(string keyName);
		void LeaveKey_r();
	}

	public interface IElementRemover
	{
		void DeleteKey(string keyName);
	}
}

namespace Lornevia.CommonAndInterfaces.Interop.Parameter
{
	public interface IParameterProvider
	{
		object GetParameter(string bstrParameterName);
		void SetParameter(string bstrParameterName, object vPar);
	}
}

namespace Lornevia.CommonAndInterfaces.Interop.Parameter2
{
	/// <summary>
	/// Parameter access whose calls give a result: 0 on success, else GetErrorInformation tells why
	/// </summary>
	public interface IParameterProviderDN
	{
		void GetParameter_r(string parameterName, out object parameterValue, out int result);
		void SetParameter_r(string parameterName, object parameterValue, out int result);
		void FindParameter_r(string parameterName, out object Parameter, out int result);
		void GetFirstParameter_r(out string parameterName, out int result);
		void GetNextParameter_r(out string parameterName, out int result);
		void GetParameterCount_r(out int count, out int result);
		void EnumParameters_r(out object enumerator, out int result);
		void GetParameterAttribute_r(string parameterName, string attributeName, out object attribute, out int result);
		void SetParameterAttribute_r(string parameterName, string attributeName, object attributeValue, out int result);
		void SerializeParameterInfo_r(string parameterName, object storage, out int result);
		void SetParameterByTime_r(string parameterName, object parameterValue, ulong time, out int result);
		void GetParameterByTime_r(string parameterName, ulong time, out object parameterValue, out int result);
		void SubscribeEx_r(string parameterName, object notificationCallback, int cookie, out int result);
		void SubscribeEx1_r(string parameterName, object notificationCallback, out int cookie, out object parameterValue, out int result);
		void CloseSubscriptionEx_r(string parameterName, int cookie, out int result);
		void GetErrorInformation(out string info);
	}
}

namespace Lornevia.CommonAndInterfaces.Interop.DisplayContainer
{
	public interface IDisplayContainer2
	{
		string ApplicationName { get; }
	}
}

namespace Lornevia.CommonAndInterfaces.Interop.PersistState
{
	public interface IPersistState
	{
		void LoadState(object pUnkStateContext, bool bPartialLoad, object pIUnkClientsEnum);
		void SaveState(object pUnkStateContext, bool bPartialSave, object pIUnkClientsEnum);
	}
}

namespace Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement
{
	public interface IStatusMessageSink3
	{
	}
}

namespace Lornevia.CommonAndInterfaces.Interop.ScreenManagement
{
	/// <summary>
	/// The host's screen manager; its sub-objects are the display containers
	/// </summary>
	public interface IScreenManager
	{
	}
}

namespace Lornevia.CommonAndInterfaces.Interop.DebugComponent
{
	public interface IDebugComponent3
	{
		void GetDebugView(out string pbstrProg);
	}
}

namespace Lornevia.CommonAndInterfaces.Interop
{
	/// <summary>
	/// Enumerates what a COM enumerator, or any enumerable object, hands out
	/// </summary>
	public class ComEnumUnknown : IEnumerable
	{
		readonly IEnumerable items;

		public ComEnumUnknown(object obj)
		{
			items = obj as IEnumerable;
		}

		public bool IsOK()
		{
			return items != null;
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
