// Stand-in for the host's configuration and state storage, which the host hands to the component:
// a tree of keys holding named values, loaded from and saved to an XML file.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage
{
	/// <summary>
	/// Structured parameter storage in an XML file: a Key element for each key, a Value element for each value
	/// </summary>
	public class XmlParameterStorage : IStructuredParameterStorageDN, IElementRemover
	{
		readonly string path;
		readonly XElement root;
		XElement current;

		/// <summary>
		/// Loads the file where it exists, else starts empty
		/// </summary>
		public XmlParameterStorage(string path)
		{
			this.path = path;
			root = File.Exists(path) ? XElement.Load(path) : new XElement("Storage");
			current = root;
		}

		public void Save()
		{
			root.Save(path);
		}

		public void GetFirstKey_r(ref string keyName)
		{
			keyName = NameOf(current.Elements("Key").FirstOrDefault());
		}

		/// <summary>
		/// Gives the key after the one named, null past the last
		/// </summary>
		public void GetNextKey_r(ref string keyName)
		{
			XElement key = Find("Key", keyName);
			keyName = (key != null) ? NameOf(key.ElementsAfterSelf("Key").FirstOrDefault()) : null;
		}

		/// <summary>
		/// Enters a key of the current level and creates it where it is missing
		/// </summary>
		public void EnterKey_r(string keyName)
		{
			current = FindOrAdd("Key", keyName);
		}

		public void LeaveKey_r()
		{
			if (current != root)
			{
				current = current.Parent;
			}
		}

		public void DeleteKey(string keyName)
		{
			XElement key = Find("Key", keyName);
			if (key != null)
			{
				key.Remove();
			}
		}

		public void SetStrValue_r(string name, string value)
		{
			FindOrAdd("Value", name).Value = value ?? "";
		}

		public void SetLongValue_r(string name, int value)
		{
			SetStrValue_r(name, value.ToString(CultureInfo.InvariantCulture));
		}

		public void GetStrValue_r(string name, out string value)
		{
			XElement element = Find("Value", name);
			value = (element != null) ? element.Value : null;
		}

		XElement Find(string kind, string name)
		{
			return current.Elements(kind).FirstOrDefault(e => (string)e.Attribute("Name") == name);
		}

		XElement FindOrAdd(string kind, string name)
		{
			XElement element = Find(kind, name);
			if (element == null)
			{
				element = new XElement(kind, new XAttribute("Name", name));
				current.Add(element);
			}
			return element;
		}

		static string NameOf(XElement key)
		{
			return (key != null) ? (string)key.Attribute("Name") : null;
		}
	}
}
