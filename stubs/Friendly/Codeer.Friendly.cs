// Stand-in for Codeer.Friendly (not served by NuGet): the operation modifier the drivers pass to a
// click, the values held inside the attached process and the objects that own one.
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

    /// <summary>
    /// An object that stands for a value held inside the attached process.
    /// </summary>
    public interface IAppVarOwner
    {
        AppVar AppVar { get; }
    }
}
