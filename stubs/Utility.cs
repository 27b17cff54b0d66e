// Stand-in for the maker's library Lornevia.CommonAndInterfaces: service lookup, the status message log
// and typed access to a structured parameter storage.
using System;
using System.Globalization;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;

namespace Lornevia.CommonAndInterfaces.Utility
{
	/// <summary>
	/// Finds a service in a run context that serves its services as a System.IServiceProvider
	/// </summary>
	public class ServiceLocator
	{
		readonly object context;

		public ServiceLocator(object context)
		{
			this.context = context;
		}

		public object LocateService(Type serviceType)
		{
			return LocateService(context, serviceType);
		}

		public static object LocateService(object context, Type serviceType)
		{
			IServiceProvider provider = context as IServiceProvider;
			return (provider != null) ? provider.GetService(serviceType) : null;
		}
	}
}

namespace Lornevia.CommonAndInterfaces.Utility.Logging
{
	/// <summary>
	/// Keeps the host's status message sink
	/// </summary>
	public static class MsgLog
	{
		public static IStatusMessageSink3 Sink { get; private set; }

		public static void Initialize(IStatusMessageSink3 sink)
		{
			Sink = sink;
		}
	}
}

namespace Lornevia.CommonAndInterfaces.Utility.Parameter
{
	/// <summary>
	/// Typed values of a structured parameter storage; a missing value gives the default
	/// </summary>
	public class ParamStg
	{
		readonly IStructuredParameterStorage storage;

		public ParamStg(IStructuredParameterStorage storage)
		{
			this.storage = storage;
		}

		public string GetStrValue(string name, string defaultValue)
		{
			string value;
			storage.GetStrValue_r(name, out value);
			return value ?? defaultValue;
		}

		public int GetLongValue(string name, int defaultValue)
		{
			int value;
			return int.TryParse(GetStrValue(name, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public bool GetBoolValue(string name, bool defaultValue)
		{
			return GetLongValue(name, defaultValue ? 1 : 0) != 0;
		}

		public void SetStrValue(string name, string value)
		{
			storage.SetStrValue_r(name, value);
		}

		public void SetBoolValue(string name, bool value)
		{
			storage.SetLongValue_r(name, value ? 1 : 0);
		}
	}
}
