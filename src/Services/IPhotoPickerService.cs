/*
 * Declares one asynchronous member whose task yields a Stream of image data.
 */
using System.IO;
using System.Threading.Tasks;

namespace CaltaRo.Services
{
    public interface IPhotoPickerService
    {
        Task<Stream> GetImageStreamAsync();
    }
}
