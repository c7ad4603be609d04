/*
 * Contract for producing a finished string from a format and its arguments.
 */
namespace Genesis.Localization
{
    public interface IStringFormatter
    {
        string Format(string format, params object[] args);
    }
}
