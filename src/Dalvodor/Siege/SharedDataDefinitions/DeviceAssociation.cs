/*
 * Holds a device's model, platform name and OS version as settable strings.
 */
using Newtonsoft.Json.Linq;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	public class DeviceAssociation
	{
		public DeviceAssociation() { }

		public string DeviceModel { get; set; }
		public string PlatformName { get; set; }
		public string OSVersion { get; set; }
    }

}
