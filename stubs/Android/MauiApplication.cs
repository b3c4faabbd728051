// Stands in for MAUI's Android application class (Microsoft.Maui.MauiApplication in
// Microsoft.Maui.dll for net-android): when Android creates the process it starts the UI thread,
// puts the dispatcher and the phone's Essentials in place, runs the app's CreateMauiApp() and
// creates the app's Application with a handler carrying the MauiContext.
using Android;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
            Current = this;
        }

        public static MauiApplication Current { get; private set; }

        public IServiceProvider Services { get; private set; }
        public IApplication Application { get; private set; }

        protected abstract MauiApp CreateMauiApp();

        /// <summary>Android calls this once when the app's process starts (on the caller's thread; the work runs on the UI thread).</summary>
        public override void OnCreate()
        {
            var loop = Phone.StartProcess();
            DispatcherProvider.SetCurrent(new UiDispatcherProvider(loop));
            PhoneEssentials.Install(GetType().Assembly, loop.Dispatcher);
            PhonePermissions.Install();
            DependencyService.Register<Microsoft.Maui.Controls.Internals.IFontNamedSizeService, PhoneFontNamedSizes>();

            Phone.OnUi(() =>
            {
                var mauiApp = CreateMauiApp();
                var context = new MauiContext(new PhoneServices(mauiApp.Services, loop.Dispatcher));
                Services = context.Services;
                IPlatformApplication.Current = this;
                Application = Services.GetRequiredService<IApplication>();
                if (Application is Element app)
                    app.Handler = new PhoneHandler(context);
                base.OnCreate();
            }).GetAwaiter().GetResult();
        }
    }
}
