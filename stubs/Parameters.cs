// Stand-in for the maker's library Lornevia.CommonAndInterfaces: the typed parameters that a
// ParameterProvider serves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter
{
	/// <summary>
	/// A named parameter with a description, attributes and a lock against writes from outside
	/// </summary>
	public abstract class ParameterBase
	{
		readonly Dictionary<string, object> attributes = new Dictionary<string, object>();

		/// <summary>Raised by every set and by NotifyChanged</summary>
		public event EventHandler Changed;

		public string Name { get; protected set; }
		public string Description { get; protected set; }
		public bool Locked { get; private set; }
		public abstract object Value { get; }

		public IDictionary<string, object> Attributes
		{
			get { return attributes; }
		}

		public void Lock()
		{
			Locked = true;
		}

		public void Unlock()
		{
			Locked = false;
		}

		public void UpdateAttribute(string attributeName, object attributeValue)
		{
			attributes[attributeName] = attributeValue;
		}

		public void NotifyChanged()
		{
			if (Changed != null)
			{
				Changed(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Converts a value from outside to the parameter's type and sets it; throws where it does not convert
		/// </summary>
		public abstract void Assign(object newValue);
	}

	public class TypedParameter<T> : ParameterBase
	{
		protected T value;

		public ParameterBase Initialize(string name, string description, T initialValue)
		{
			Name = name;
			Description = description;
			value = initialValue;
			return this;
		}

		public override object Value
		{
			get { return value; }
		}

		public void Set(T newValue)
		{
			value = newValue;
			NotifyChanged();
		}

		public override void Assign(object newValue)
		{
			Set(Convert(newValue));
		}

		protected virtual T Convert(object newValue)
		{
			return (T)System.Convert.ChangeType(newValue, typeof(T), CultureInfo.InvariantCulture);
		}
	}

	public class IntParameter : TypedParameter<int>
	{
		public static implicit operator int(IntParameter parameter)
		{
			return parameter.value;
		}
	}

	/// <summary>
	/// A float parameter that refuses values outside MinValue..MaxValue
	/// </summary>
	public class FloatParameter : TypedParameter<float>
	{
		public float MinValue = float.MinValue;
		public float MaxValue = float.MaxValue;

		public static implicit operator float(FloatParameter parameter)
		{
			return parameter.value;
		}

		protected override float Convert(object newValue)
		{
			float converted = base.Convert(newValue);
			if ((converted < MinValue) || (converted > MaxValue))
			{
				throw new ArgumentOutOfRangeException(Name, converted, "Value outside " + MinValue + ".." + MaxValue);
			}
			return converted;
		}
	}

	public class DoubleParameter : TypedParameter<double>
	{
		public static implicit operator double(DoubleParameter parameter)
		{
			return parameter.value;
		}
	}

	public class StringParameter : TypedParameter<string>
	{
	}

	public class BoolParameter : TypedParameter<bool>
	{
	}

	/// <summary>
	/// An array parameter; writes to its elements are announced by NotifyChanged
	/// </summary>
	public class ArrayParameter<T> : TypedParameter<T[]>, IEnumerable<T>
	{
		public T this[int index]
		{
			get { return value[index]; }
			set { this.value[index] = value; }
		}

		public int Length
		{
			get { return value.Length; }
		}

		public void Resize(int length)
		{
			Array.Resize(ref value, length);
		}

		protected override T[] Convert(object newValue)
		{
			Array source = (Array)newValue;
			T[] converted = new T[source.Length];
			for (int i = 0; i < source.Length; ++i)
			{
				converted[i] = (T)System.Convert.ChangeType(source.GetValue(i), typeof(T), CultureInfo.InvariantCulture);
			}
			return converted;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return ((IEnumerable<T>)value).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class IntArrayParameter : ArrayParameter<int>
	{
	}

	public class FloatArrayParameter : ArrayParameter<float>
	{
	}

	public class DoubleArrayParameter : ArrayParameter<double>
	{
	}

	public class StringArrayParameter : ArrayParameter<string>
	{
	}
}
