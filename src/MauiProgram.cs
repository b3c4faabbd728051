/*
 * Builds the MAUI app. It sets App as the root, enables the camera view, registers two OpenSans
 * fonts under alias names, and adds FreakyControls and the audio plugin. It then maps four service
 * interfaces to Android implementations before building.
 */
using Camera.MAUI;
using Maui.FreakyControls.Extensions;
using Plugin.Maui.Audio;
using static CaltaRo.Platforms.Android.IHTTPClientHandlerCreationService;
using CaltaRo.Services;

namespace CaltaRo;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>()
            .UseMauiCameraView()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });

        builder.InitializeFreakyControls();

        builder.AddAudio();
        // Transient registrations return a new instance for every resolve, so none of these
        // services keeps state between requests.
        builder.Services.AddTransient<ICloseApplication, CloseApplicationAndroid>();
        builder.Services.AddTransient<ISdk, VersionService>();
        builder.Services.AddTransient<IMessage, MessageAndroid>();
        builder.Services.AddTransient<IPhotoPickerService, Platforms.Android.PhotoPickerService>();

        return builder.Build();
    }
}
