// Stand-in for the maker's library Lornevia.CommonAndInterfaces: the provider that serves a component's
// parameters to the host. It keeps no history: the "by time" calls set and read the current value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
	public class ParameterChangedEventArgs : EventArgs
	{
		public ParameterChangedEventArgs(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }
		public object Value { get; private set; }
	}

	/// <summary>
	/// Serves the parameters added to it. GetParameter and SetParameter throw on a refusal; the _r calls
	/// give 0 on success, else 1, and GetErrorInformation gives the text of the last refusal
	/// </summary>
	public class ParameterProvider
	{
		/// <summary>
		/// A callback that is called on each change of one parameter until its subscription is closed
		/// </summary>
		class Subscription
		{
			public string Name;
			public int Cookie;
			public EventHandler<ParameterChangedEventArgs> Callback;
		}

		readonly List<ParameterBase> parameters = new List<ParameterBase>();
		readonly List<Subscription> subscriptions = new List<Subscription>();
		int lastCookie;
		int walkIndex;
		string errorInformation;

		public event EventHandler<ParameterChangedEventArgs> ParameterChanged;

		public void Add(ParameterBase parameter)
		{
			parameters.Add(parameter);
			parameter.Changed += Parameter_Changed;
		}

		void Parameter_Changed(object sender, EventArgs e)
		{
			ParameterBase parameter = (ParameterBase)sender;
			ParameterChangedEventArgs args = new ParameterChangedEventArgs(parameter.Name, parameter.Value);
			if (ParameterChanged != null)
			{
				ParameterChanged(this, args);
			}
			foreach (Subscription subscription in subscriptions.Where(s => s.Name == parameter.Name).ToArray())
			{
				subscription.Callback(this, args);
			}
		}

		ParameterBase Find(string parameterName)
		{
			ParameterBase parameter = parameters.Find(p => p.Name == parameterName);
			if (parameter == null)
			{
				throw new ArgumentException("Unknown parameter: " + parameterName);
			}
			return parameter;
		}

		int Try(Action action)
		{
			try
			{
				action();
				return 0;
			}
			catch (Exception e)
			{
				return Refuse(e.Message);
			}
		}

		int Refuse(string message)
		{
			errorInformation = message;
			return 1;
		}

		public object GetParameter(string parameterName)
		{
			return Find(parameterName).Value;
		}

		public void SetParameter(string parameterName, object parameterValue)
		{
			ParameterBase parameter = Find(parameterName);
			if (parameter.Locked)
			{
				throw new InvalidOperationException("Parameter is locked: " + parameterName);
			}
			parameter.Assign(parameterValue);
		}

		public void GetParameter_r(string parameterName, out object parameterValue, out int result)
		{
			object value = null;
			result = Try(() => value = GetParameter(parameterName));
			parameterValue = value;
		}

		public void SetParameter_r(string parameterName, object parameterValue, out int result)
		{
			result = Try(() => SetParameter(parameterName, parameterValue));
		}

		public void FindParameter_r(string parameterName, out object Parameter, out int result)
		{
			object found = null;
			result = Try(() => found = Find(parameterName));
			Parameter = found;
		}

		public void GetFirstParameter_r(out string parameterName, out int result)
		{
			walkIndex = -1;
			GetNextParameter_r(out parameterName, out result);
		}

		public void GetNextParameter_r(out string parameterName, out int result)
		{
			++walkIndex;
			parameterName = (walkIndex < parameters.Count) ? parameters[walkIndex].Name : null;
			result = (parameterName != null) ? 0 : Refuse("No more parameters");
		}

		public void GetParameterCount_r(out int count, out int result)
		{
			count = parameters.Count;
			result = 0;
		}

		/// <summary>
		/// Gives an enumerator over the parameters in the order added
		/// </summary>
		public void EnumParameters_r(out object enumerator, out int result)
		{
			enumerator = parameters.ToArray().GetEnumerator();
			result = 0;
		}

		public void GetParameterAttribute_r(string parameterName, string attributeName, out object attribute, out int result)
		{
			object value = null;
			result = Try(() =>
			{
				if (!Find(parameterName).Attributes.TryGetValue(attributeName, out value))
				{
					throw new ArgumentException("Unknown attribute: " + attributeName);
				}
			});
			attribute = value;
		}

		public void SetParameterAttribute_r(string parameterName, string attributeName, object attributeValue, out int result)
		{
			result = Try(() => Find(parameterName).UpdateAttribute(attributeName, attributeValue));
		}

		/// <summary>
		/// Writes the parameter's name, description, value and attributes into the storage handed in
		/// </summary>
		public void SerializeParameterInfo_r(string parameterName, object storage, out int result)
		{
			result = Try(() =>
			{
				ParameterBase parameter = Find(parameterName);
				IStructuredParameterStorage target = (IStructuredParameterStorage)storage;
				target.SetStrValue_r("Name", parameter.Name);
				target.SetStrValue_r("Description", parameter.Description);
				target.SetStrValue_r("Value", Format(parameter.Value));
				foreach (KeyValuePair<string, object> attribute in parameter.Attributes)
				{
					target.SetStrValue_r(attribute.Key, Format(attribute.Value));
				}
			});
		}

		static string Format(object value)
		{
			IEnumerable items = value as IEnumerable;
			if ((items == null) || (value is string))
			{
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
			return string.Join(";", items.Cast<object>().Select(Format));
		}

		public void SetParameterByTime_r(string parameterName, object parameterValue, ulong time, out int result)
		{
			SetParameter_r(parameterName, parameterValue, out result);
		}

		public void GetParameterByTime_r(string parameterName, ulong time, out object parameterValue, out int result)
		{
			GetParameter_r(parameterName, out parameterValue, out result);
		}

		/// <summary>
		/// Subscribes an EventHandler&lt;ParameterChangedEventArgs&gt; under the cookie given
		/// </summary>
		public void SubscribeEx_r(string parameterName, object notificationCallback, int cookie, out int result)
		{
			result = Try(() =>
			{
				Find(parameterName);
				Subscription subscription = new Subscription();
				subscription.Name = parameterName;
				subscription.Cookie = cookie;
				subscription.Callback = (EventHandler<ParameterChangedEventArgs>)notificationCallback;
				subscriptions.Add(subscription);
			});
		}

		/// <summary>
		/// Subscribes under a new cookie and gives the current value
		/// </summary>
		public void SubscribeEx1_r(string parameterName, object notificationCallback, out int cookie, out object parameterValue, out int result)
		{
			cookie = ++lastCookie;
			parameterValue = null;
			SubscribeEx_r(parameterName, notificationCallback, cookie, out result);
			if (result == 0)
			{
				parameterValue = GetParameter(parameterName);
			}
		}

		public void CloseSubscriptionEx_r(string parameterName, int cookie, out int result)
		{
			int closed = subscriptions.RemoveAll(s => (s.Name == parameterName) && (s.Cookie == cookie));
			result = (closed > 0) ? 0 : Refuse("No such subscription");
		}

		public void GetErrorInformation(out string info)
		{
			info = errorInformation;
		}
	}
}
