// Stand-in for the studio's shared libraries that src only imports (Framework, DalvodorNetworking,
// DalvodorLogging, Dalvodor.Json, Dalvodor.Utility, Dalvodor.Protocol), plus the device event that SendDeviceEvent
// posts to the game server as JSON.
using System.Collections.Generic;

// Imported only: one placeholder each so the using directives resolve.
namespace Framework { internal static class Placeholder { } }
namespace DalvodorNetworking { internal static class Placeholder { } }
namespace Dalvodor.Json { internal static class Placeholder { } }
namespace Dalvodor.Utility { internal static class Placeholder { } }
namespace Dalvodor.Protocol { internal static class Placeholder { } }

namespace DalvodorLogging
{
	public class DeviceEvent
	{
		public string DeviceIDHash;
		public string EventName;
		public int RunNumber;
		public float? Seconds;
		public string Build;
		public UserData UserData;
	}

	public class UserData
	{
		// Device details (model, OS, memory...) by name; null when the event carries none.
		public Dictionary<string, string> Device;
	}
}
