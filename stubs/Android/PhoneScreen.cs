// The phone's screen as its user reads and touches it: ShowScreen prints what the current page shows
// (title, texts, buttons, input fields, list rows, the Shell's menu); Tap, Type and OpenMenu touch it
// as a finger would. Part of the Phone test and try surface.
using System.Text;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace Android
{
    public static partial class Phone
    {
        /// <summary>Prints the current page as the user sees it and returns the same text.</summary>
        public static string ShowScreen()
        {
            var text = OnUi(() =>
            {
                var sb = new StringBuilder();
                var page = CurrentPage();
                sb.AppendLine($"===== {page?.Title ?? page?.GetType().Name ?? "(leer)"} =====");
                if (CurrentWindow()?.Page is Shell shell && MenuItems(shell).ToList() is { Count: > 0 } menu)
                    sb.AppendLine("Menü: " + string.Join(" | ", menu.Select(m => m.Title)));
                if (page != null)
                {
                    foreach (var t in page.ToolbarItems) sb.AppendLine($"[{t.Text}] (Leiste)" + (t.IsEnabled ? "" : " (gesperrt)"));
                    foreach (var line in Lines(page)) sb.AppendLine(line);
                }
                return sb.ToString().TrimEnd();
            }).GetAwaiter().GetResult();
            Print(text);
            return text;
        }

        /// <summary>Taps the button, image button (name or picture), toolbar item (a disabled one does nothing), list row or linked text (a span with a tap gesture) showing this text.</summary>
        public static Task Tap(string text) => Act(() =>
        {
            var page = CurrentPage() ?? throw new PhoneException("Kein Bildschirm.");
            if (page.ToolbarItems.FirstOrDefault(t => Same(t.Text, text)) is { } item) { if (item.IsEnabled) ((IMenuItemController)item).Activate(); return; }
            foreach (var e in Visible(page))
            {
                switch (e)
                {
                    case Button b when Same(b.Text, text) && b.IsEnabled: b.SendClicked(); return;
                    case ImageButton ib when (Same(ib.StyleId, text) || Same(SourceName(ib.Source), text)) && ib.IsEnabled: ib.SendClicked(); return;
                    case ListView lv:
                        var cells = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
                        for (var i = 0; i < cells.Count; i++)
                            if (Texts(cells[i]).Any(t => t.Contains(text, StringComparison.OrdinalIgnoreCase))) { lv.NotifyRowTapped(i, cells[i]); return; }
                        break;
                    case Label l when l.FormattedText?.Spans.FirstOrDefault(s => Same(s.Text, text))?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } spanTap:
                        // a touch on a span of the label's text: MAUI's label hands it to the span's tap gesture with the label as sender
                        Tapped(spanTap, l);
                        return;
                    case View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } tap
                                     && Texts(v).Any(t => Same(t, text)):
                        Tapped(tap, v);
                        return;
                }
            }
            throw new PhoneException($"Auf dem Bildschirm ist nichts mit \"{text}\" zum Antippen.");
        });

        /// <summary>What a touch on the view does (TapGestureRecognizer.SendTapped is internal).</summary>
        static void Tapped(TapGestureRecognizer tap, View sender) =>
            typeof(TapGestureRecognizer).GetMethod("SendTapped", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(tap, new object[] { sender, null });

        /// <summary>Types text into the input field with this placeholder or name (replacing what was there).</summary>
        public static Task Type(string field, string text) => Act(() =>
        {
            var input = Visible(CurrentPage()).OfType<InputView>()
                .FirstOrDefault(i => Same(i.Placeholder, field) || Same(i.StyleId, field))
                ?? throw new PhoneException($"Kein Eingabefeld \"{field}\".");
            input.Text = text;
        });

        /// <summary>Opens the Shell's menu item with this title, as a tap in the flyout does.</summary>
        public static async Task OpenMenu(string title)
        {
            try
            {
                await OnUi(() =>
                {
                    var shell = CurrentWindow()?.Page as Shell ?? throw new PhoneException("Die App hat kein Menü.");
                    var item = MenuItems(shell).FirstOrDefault(m => Same(m.Title, title))
                        ?? throw new PhoneException($"Kein Menüpunkt \"{title}\".");
                    return ((IShellController)shell).OnFlyoutItemSelectedAsync(item);
                });
            }
            catch (Exception e) when (e is not PhoneException) { CrashApp(e); throw; }
        }

        static Window CurrentWindow() => (Activity as MauiAppCompatActivity)?.Window;

        /// <summary>The page in front: the top modal page, else what the Shell / navigation shows.</summary>
        static Page CurrentPage()
        {
            var window = CurrentWindow();
            if (window == null) return null;
            var page = window.Navigation.ModalStack.LastOrDefault() ?? window.Page;
            while (true)
            {
                var inner = page switch
                {
                    Shell s => s.CurrentPage,
                    NavigationPage n => n.CurrentPage,
                    _ => null,
                };
                if (inner == null || inner == page) return page;
                page = inner;
            }
        }

        static IEnumerable<BaseShellItem> MenuItems(Shell shell) =>
            ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(g => g).OfType<BaseShellItem>().Where(i => i.IsVisible);

        static bool Same(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        static string SourceName(ImageSource source) => (source as FileImageSource)?.File;

        /// <summary>The visible elements under e (e included), depth first.</summary>
        static IEnumerable<Element> Visible(Element e)
        {
            if (e is VisualElement { IsVisible: false }) yield break;
            yield return e;
            if (e is ListView) yield break;
            foreach (var child in ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>())
                foreach (var d in Visible(child)) yield return d;
        }

        /// <summary>The texts an element (a list row: its view) shows, its own and its children's.</summary>
        static IEnumerable<string> Texts(Element e) => Lines(e is ViewCell vc ? vc.View : e);

        static IEnumerable<string> Lines(Element root)
        {
            foreach (var e in Visible(root))
            {
                switch (e)
                {
                    case Label l:
                        var t = l.FormattedText?.ToString() ?? l.Text;
                        if (!string.IsNullOrWhiteSpace(t)) yield return t;
                        break;
                    case Button b:
                        yield return $"[{b.Text}]" + (b.IsEnabled ? "" : " (gesperrt)");
                        break;
                    case ImageButton ib:
                        yield return $"[Bild {ib.StyleId ?? SourceName(ib.Source)}]" + (ib.IsEnabled ? "" : " (gesperrt)");
                        break;
                    case InputView i:
                        var shown = i is Entry { IsPassword: true } && !string.IsNullOrEmpty(i.Text) ? new string('*', i.Text.Length) : i.Text;
                        yield return $"Eingabe \"{i.Placeholder ?? i.StyleId}\": {shown}";
                        break;
                    case Picker p:
                        yield return $"Auswahl \"{p.Title ?? p.StyleId}\": {p.SelectedItem}";
                        break;
                    case DatePicker d:
                        yield return $"Datum: {d.Date:dd.MM.yyyy}";
                        break;
                    case ListView lv:
                        foreach (Cell cell in ((ITemplatedItemsView<Cell>)lv).TemplatedItems)
                            yield return "  - " + string.Join(" | ", Texts(cell));
                        break;
                }
            }
        }
    }
}
