/*
 * Declares a single parameterless void member that implementers supply to close the application.
 */
namespace CaltaRo.Services
{
    public interface ICloseApplication
    {
        void closeApplication();

    }
}
