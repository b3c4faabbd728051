/*
 * Declares one member through which implementers report a version as a string.
 */
namespace CaltaRo.Services
{
    public interface ISdk
    {
        string Version();
    }
}
