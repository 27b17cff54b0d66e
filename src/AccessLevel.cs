using System;
using Lornevia.CommonAndInterfaces.Interop.AccessControl;

namespace Lornevia.Security.AccessCtrl
{
	/// <summary>
	/// An access level with its name and description; where it is listed, its name shows
	/// </summary>
	public class AccessLevel
	{
		public AccessLevel(AccessLevelEnum level, string name, string description)
		{
			Level = level;
			Name = name;
			Description = description;
		}

		public AccessLevelEnum Level { get; private set; }
		public string Name { get; private set; }
		public string Description { get; private set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
