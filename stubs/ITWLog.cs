// Stand-in for the maker's logging assembly (twLogging), which cannot be had here:
// only the interface, with the members the project calls.
namespace twLogging;

public interface ITWLog
{
    void Info(string message);
    void Debug(string message);
    void Error(string message, Exception exception = null);
}
