// Replacement for LumiSoft.Net (not served by NuGet), written from this project's callers.
namespace LumiSoft.Net
{
    public class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T value) { Value = value; }

        public T Value { get; }
    }
}
