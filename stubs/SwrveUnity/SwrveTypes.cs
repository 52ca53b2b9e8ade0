// Stand-in for the Swrve SDK's types that the interfaces in src/SwrveUnity name; the SDK itself is
// not used, so they carry no members.
namespace SwrveUnity
{
	public class SwrveAssetsQueueItem { }
}

namespace SwrveUnity.Messaging
{
	public class SwrveMessageFormat { }
	public class SwrveMessage { }
}

namespace SwrveUnity.REST
{
	public class RESTResponse { }
}
