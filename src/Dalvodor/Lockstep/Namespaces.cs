// Namespaces of the lockstep engine that battle files import without using a type from them: one
// placeholder each so the using directives resolve.
namespace Dalvodor.Lockstep { internal static class Placeholder { } }
namespace Dalvodor.Lockstep.GameObject { internal static class Placeholder { } }
namespace Dalvodor.Lockstep.CommandSystem { internal static class Placeholder { } }
namespace Dalvodor.Lockstep.Serialization { internal static class Placeholder { } }
namespace Dalvodor.Lockstep.DataDefinitions { internal static class Placeholder { } }
namespace Dalvodor.Lockstep.DataStructures { internal static class Placeholder { } }
namespace Dalvodor.Lockstep.Collections { internal static class Placeholder { } }
namespace Dalvodor.Lockstep.Logging { internal static class Placeholder { } }
namespace Dalvodor.Siege.Persistence { internal static class Placeholder { } }
