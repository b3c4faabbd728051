// Stands in for MAUI's Android activity (Microsoft.Maui.MauiAppCompatActivity): creates the app's
// Window with handlers carrying the MauiContext, lets the Shell create its pages, makes every page
// able to show dialogs, and passes the activity's lifecycle to the Window as MAUI does on Android
// (OnPostCreate -> Created/App.OnStart, OnResume -> Activated, OnPause -> Deactivated,
// OnStop -> Stopped/App.OnSleep, OnRestart -> Resumed/App.OnResume) and the back key to the current page.
using Android;
using Android.OS;
using AndroidX.AppCompat.App;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui
{
    public class MauiAppCompatActivity : AppCompatActivity
    {
        internal Window Window { get; private set; }
        IMauiContext _context;

        protected internal override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var app = MauiApplication.Current ?? throw new InvalidOperationException("MauiApplication.OnCreate lief nicht.");
            _context = new MauiContext(app.Services);
            var window = (Window)app.Application.CreateWindow(new ActivationState(_context));
            Window = window;
            window.Handler = new PhoneHandler(_context);
            window.DescendantAdded += (_, e) => Enable(e.Element);
            window.ModalPushing += (_, e) => Enable(e.Modal);
            window.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Window.Page)) ShowRoot(); };
            ShowRoot();
        }

        /// <summary>The root page gets a handler (so Application.MainPage.Handler.MauiContext works), a Shell shows its current page.</summary>
        void ShowRoot()
        {
            var root = Window.Page;
            if (root == null) return;
            foreach (var e in Descendants(Window)) Enable(e);
            if (root.Handler == null) root.Handler = new PhoneHandler(_context);
            if (root is Shell shell)
            {
                shell.PropertyChanged -= OnShellPropertyChanged;
                shell.PropertyChanged += OnShellPropertyChanged;
                ShowShellPage(shell);
            }
        }

        /// <summary>
        /// The Shell navigated (a new current item or state): its renderer shows the page, as on Android
        /// a little later (a fragment transaction), after the navigation's own steps.
        /// </summary>
        static void OnShellPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(Shell.CurrentItem) or nameof(Shell.CurrentState))
                Phone.Post(() => ShowShellPage((Shell)sender));
        }

        /// <summary>What the Shell's renderer does: create the current ShellContent's page.</summary>
        static void ShowShellPage(Shell shell)
        {
            if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                Enable(content.GetOrCreateContent());
        }

        static IEnumerable<Element> Descendants(Element e)
        {
            foreach (var c in ((IElementController)e).LogicalChildren)
            {
                yield return c;
                foreach (var d in Descendants(c)) yield return d;
            }
        }

        /// <summary>A page on the phone's screen can show dialogs (MAUI sets this when a page gets its platform view).</summary>
        static void Enable(Element e)
        {
            if (e is Page page)
                ((IVisualElementController)page).IsPlatformEnabled = true;
        }

        protected internal override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            ((IWindow)Window).Created();
        }

        protected internal override void OnResume()
        {
            base.OnResume();
            if (!Window.IsActivated) ((IWindow)Window).Activated();
        }

        protected internal override void OnPause()
        {
            base.OnPause();
            if (Window.IsActivated) ((IWindow)Window).Deactivated();
        }

        protected internal override void OnStop()
        {
            base.OnStop();
            ((IWindow)Window).Stopped();
        }

        protected internal override void OnRestart()
        {
            base.OnRestart();
            ((IWindow)Window).Resumed();
        }

        /// <summary>The back key goes to the current page (Shell, navigation, modal); if nothing takes it, Android's default follows.</summary>
        public override void OnBackPressed()
        {
            if (!((IWindow)Window).BackButtonClicked())
                base.OnBackPressed();
        }
    }
}
