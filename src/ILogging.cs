/*
 * Output sink that takes one message per WriteLine call.
 */
namespace JalbeTor.Warraider
{
    public interface ILogging
    {
        void WriteLine(string message);
    }
}
