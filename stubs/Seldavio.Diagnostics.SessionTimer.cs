// Stand-in for the maker's Seldavio.Diagnostics.SessionTimer library, which can't be had:
// only the two types WebServerInvoker uses, with no implementation.
namespace Seldavio.Diagnostics.SessionTimer
{
    public delegate void ActionDelegate();

    /// <summary>
    /// Times an action under a message.
    /// </summary>
    public interface IProfiler
    {
        void Record(string message, ActionDelegate action);
    }
}
