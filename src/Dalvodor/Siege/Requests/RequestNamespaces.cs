// SocialManager.cs imports these namespaces of the game's request models; nothing in them is used,
// so each holds only a placeholder for its using directive.
namespace Dalvodor.Siege.Requests { internal static class NamespacePlaceholder { } }
namespace Dalvodor.Siege.Requests.Model.Api { internal static class NamespacePlaceholder { } }
