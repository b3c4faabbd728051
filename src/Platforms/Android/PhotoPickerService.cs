using CaltaRo.Services;

namespace CaltaRo.Platforms.Android
{
    /// <summary>
    /// Bild aus der Galerie des Geräts (Essentials MediaPicker); null, wenn der Benutzer keins wählt.
    /// </summary>
    public class PhotoPickerService : IPhotoPickerService
    {
        public async Task<Stream> GetImageStreamAsync()
        {
            FileResult foto = await MediaPicker.Default.PickPhotoAsync();
            return foto == null ? null : await foto.OpenReadAsync();
        }
    }
}
