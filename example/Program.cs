// Does what Android does to start the app (MainApplication, then MainActivity with the launcher
// intent), prints the first screen and then takes the user's input line by line:
//   screen | tap <text> | type <field>=<text> | menu <title> | answer [<text>] (no text: cancel)
//   back | home | return | tag <hex id> | picture [<file>] (held up before the camera; none: taken away)
//   sign (a stroke drawn on the signature pad on the screen) | quit
// Start: dotnet run --project example [-- --extra name=value ...]
using Android;
using Android.Content;
using Android.Runtime;

var intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
for (var i = 0; i + 1 < args.Length; i += 2)
    if (args[i] == "--extra" && args[i + 1].Split('=', 2) is [var name, var value])
        intent.PutExtra(name, value);

new CaltaRo.MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
await Phone.Start(new CaltaRo.MainActivity(), intent);
await Task.Delay(500);
if (!Phone.Ended.IsCompleted) Phone.ShowScreen();

while (!Phone.Ended.IsCompleted)
{
    var read = Task.Run(Console.In.ReadLine);
    if (await Task.WhenAny(read, Phone.Ended) != read || read.Result == null) break;
    var line = read.Result.Trim();
    var (cmd, arg) = line.IndexOf(' ') is var sp and > 0 ? (line[..sp], line[(sp + 1)..].Trim()) : (line, null);
    try
    {
        switch (cmd)
        {
            case "": break;
            case "screen": Phone.ShowScreen(); break;
            case "tap": await Phone.Tap(arg); break;
            case "type" when arg?.Split('=', 2) is [var field, var text]: await Phone.Type(field, text); break;
            case "menu": await Phone.OpenMenu(arg); break;
            case "answer": Phone.Answer(arg); break;
            case "back": await Phone.Back(); break;
            case "home": await Phone.Home(); break;
            case "return": await Phone.Return(); break;
            case "tag": await Phone.HoldTag(Convert.FromHexString(arg.Replace(":", ""))); break;
            case "picture": Camera.MAUI.CameraView.PictureBeforeLens = arg; break;
            case "sign":
                await Phone.OnUi(() => ((IElementController)Shell.Current.CurrentPage).Descendants().OfType<Maui.FreakyControls.FreakySignaturePadView>().First()
                    .Draw([new Point(20, 20), new Point(120, 60), new Point(220, 30)]));
                break;
            case "quit": await Phone.OnUi(() => Microsoft.Maui.Controls.Application.Current.Quit()); break;
            default: Console.WriteLine("? screen | tap <text> | type <feld>=<text> | menu <titel> | answer [<text>] | back | home | return | tag <hex> | picture [<datei>] | sign | quit"); break;
        }
    }
    catch (Exception e) { Console.WriteLine("? " + e.Message); }
}
return Phone.Crash == null ? 0 : 1;
