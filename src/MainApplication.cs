/*
 * Android application class that hands app construction to MauiProgram.CreateMauiApp. Its IntPtr
 * constructor lets the runtime wrap the existing Java application object.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using System;

namespace CaltaRo
{
    [Application]
    public class MainApplication : MauiApplication
    {
        public MainApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp()
        {
            return MauiProgram.CreateMauiApp();
        }
    }
}
