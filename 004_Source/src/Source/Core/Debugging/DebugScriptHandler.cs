/*
 * Delegate for a debug script callback with no parameters and no return value.
 */
namespace Source.Core.Debugging
{
    public delegate void DebugScriptHandler();
}
