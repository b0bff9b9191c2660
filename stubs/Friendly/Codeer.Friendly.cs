// Stand-in for Codeer.Friendly (not served by NuGet): the operation modifier the drivers pass to a
// click. Nothing else of the library is used.
namespace Codeer.Friendly
{
    /// <summary>
    /// Asks for an operation to return before the other process has handled it.
    /// </summary>
    public class Async
    {
    }

    /// <summary>
    /// A value held inside the attached process; only the attached process can produce one.
    /// </summary>
    public class AppVar
    {
        AppVar() { }
    }
}
