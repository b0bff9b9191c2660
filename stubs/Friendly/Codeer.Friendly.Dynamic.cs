// Stand-in for Codeer.Friendly.Dynamic (not served by NuGet): late-bound access to the objects
// behind a window or control of the attached process.
namespace Codeer.Friendly.Dynamic
{
    public static class FriendlyDynamicExtensions
    {
        public static dynamic Dynamic(this IAppVarOwner owner)
        {
            throw Unavailable.Remote("Dynamic");
        }
    }
}
