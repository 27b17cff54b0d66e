// Stands in for the host program's run context, which is not here: its component integrator, its
// screen manager and its one display container, played by one class.
using System;
using Lornevia.CommonAndInterfaces.Interop.ComponentManagement;
using Lornevia.CommonAndInterfaces.Interop.DisplayContainer;
using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.Interop.ScreenManagement;

namespace Lornevia.Security.Host
{
	/// <summary>
	/// The integrator serves the screen manager; the screen manager's one sub-object is the display
	/// container, which gives the application name
	/// </summary>
	public class HostContext : IComponentIntegrator, IServiceProvider, IScreenManager, IObjectInfo, IDisplayContainer2
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public int ID { get; set; }

		public string ApplicationName
		{
			get { return "Security"; }
		}

		public int SubObjectsCount
		{
			get { return 1; }
		}

		public object GetService(Type serviceType)
		{
			return (serviceType == typeof(IScreenManager)) ? this : null;
		}

		public void EnumSubObjects(out object ppIUnkEnum)
		{
			ppIUnkEnum = new object[] { this };
		}
	}
}
