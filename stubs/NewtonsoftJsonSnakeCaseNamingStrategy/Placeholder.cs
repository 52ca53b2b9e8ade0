// Stand-in for the NewtonsoftJsonSnakeCaseNamingStrategy library: src only imports the namespace
// and uses none of its types.
namespace NewtonsoftJsonSnakeCaseNamingStrategy
{
	internal static class Placeholder { }
}
