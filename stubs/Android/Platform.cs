// Stands in for MAUI's Android handlers as far as the app needs them: a handler that draws nothing
// but carries the MauiContext (for the Application, the Window and the root page), and the services
// of that context, which add Android's dialogs (DisplayAlert, DisplayPromptAsync) answered by the
// phone's user (Phone.Answer), and the font sizes XAML's named sizes stand for.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace Android
{
    /// <summary>A handler without a platform view: it only holds the element and the MauiContext.</summary>
    internal sealed class PhoneHandler : IViewHandler
    {
        public PhoneHandler(IMauiContext context) { MauiContext = context; }

        public IMauiContext MauiContext { get; private set; }
        public IElement VirtualView { get; private set; }
        IView IViewHandler.VirtualView => VirtualView as IView;
        public object PlatformView => null;
        public object ContainerView => null;
        public bool HasContainer { get; set; }

        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void DisconnectHandler() => VirtualView = null;
        public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
        public void PlatformArrange(Rect frame) { }

        public void Invoke(string command, object args = null)
        {
            // Application.Quit: MAUI's Android handler finishes the activity and kills the process.
            if (command == "Terminate")
                Phone.EndApp("Application.Quit");
        }
    }

    /// <summary>The app's services plus what Android's platform adds: the UI dispatcher and the dialogs.</summary>
    internal sealed class PhoneServices : IServiceProvider, IKeyedServiceProvider
    {
        readonly IServiceProvider _inner;
        readonly IDispatcher _dispatcher;

        public PhoneServices(IServiceProvider inner, IDispatcher dispatcher) { _inner = inner; _dispatcher = dispatcher; }

        public object GetService(Type serviceType) =>
            serviceType == typeof(IDispatcher) ? _dispatcher : _inner.GetService(serviceType);

        public object GetKeyedService(Type serviceType, object serviceKey)
        {
            switch (serviceKey as string)
            {
                case "Microsoft.Maui.Controls.DisplayAlert" when serviceType == typeof(Func<Page, AlertArguments, Task<bool>>):
                    return (Func<Page, AlertArguments, Task<bool>>)Dialogs.Alert;
                case "Microsoft.Maui.Controls.DisplayPrompt" when serviceType == typeof(Func<Page, PromptArguments, Task<string>>):
                    return (Func<Page, PromptArguments, Task<string>>)Dialogs.Prompt;
            }
            if (serviceType == typeof(IDispatcher) && Equals(serviceKey, typeof(IApplication)))
                return _dispatcher;
            return _inner is IKeyedServiceProvider keyed ? keyed.GetKeyedService(serviceType, serviceKey) : null;
        }

        public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
            GetKeyedService(serviceType, serviceKey)
            ?? throw new InvalidOperationException($"Kein Dienst {serviceType} mit Schlüssel {serviceKey}.");
    }

    /// <summary>Android's dialogs: shown on the screen, they wait for the user's answer (Phone.Answer).</summary>
    internal static class Dialogs
    {
        static bool Is(string answer, string button) =>
            button != null && answer != null && string.Equals(answer.Trim(), button.Trim(), StringComparison.OrdinalIgnoreCase);

        public static Task<bool> Alert(Page page, AlertArguments a)
        {
            var buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray();
            return Phone.ShowDialog<bool>(new Phone.Alert("Alert", a.Title, a.Message, buttons), answer =>
                answer == null ? (true, false)
                : Is(answer, a.Accept) ? (true, true)
                : Is(answer, a.Cancel) ? (true, false)
                : (false, false));
        }

        /// <summary>The answer is the text typed and OK pressed; a null answer presses Cancel (result null).</summary>
        public static Task<string> Prompt(Page page, PromptArguments a)
        {
            var buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray();
            return Phone.ShowDialog<string>(new Phone.Alert("Prompt", a.Title, a.Message, buttons), answer => (true, answer));
        }
    }
}

namespace Android
{
    /// <summary>MAUI's Android font sizes for the named sizes the app's XAML uses (FontSize="Medium" ...), in sp.</summary>
    internal sealed class PhoneFontNamedSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Title => 24,
            _ => 14,
        };
    }
}
