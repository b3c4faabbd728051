/*
 * Declares a single member through which implementers hand callers an HttpClientHandler instance.
 */
using System.Net.Http;

namespace CaltaRo.Services
{
    public interface IHTTPClientHandlerCreationService
    {
        HttpClientHandler GetInsecureHandler();
    }
}
