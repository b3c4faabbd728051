// The phone as its user sees it (test and try surface): what the screen shows (toasts, dialogs,
// notifications, started activities, mails, opened links), the user's answers and keys (back, home,
// an NFC tag held to the phone), and what the phone knows (position, NFC and internet switched on, a picture in the
// gallery). Android's system side of starting, pausing and ending the app lives here too.
using Android.App;
using Android.Content;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices.Sensors;

namespace Android
{
    public static partial class Phone
    {
        static readonly object Gate = new();
        static TaskCompletionSource _ended = NewEnded();
        static bool _internet = true;

        public static List<string> Toasts { get; } = new();
        public static List<Alert> Alerts { get; } = new();
        public static List<Notification> Notifications { get; } = new();
        public static List<Intent> StartedActivities { get; } = new();
        public static List<EmailMessage> Mails { get; } = new();
        public static List<Uri> OpenedUris { get; } = new();

        /// <summary>The phone's position (null: no position known).</summary>
        public static Location Location { get; set; }

        /// <summary>A picture file in the gallery that the user picks (null: the user picks nothing).</summary>
        public static string GalleryPicture { get; set; }

        /// <summary>NFC switched on in the phone's settings (default true); off, the reader reads no tags.</summary>
        public static bool Nfc { get; set; } = true;

        /// <summary>Internet reachable (default true); a change is reported to the app as Android does.</summary>
        public static bool Internet
        {
            get => _internet;
            set
            {
                if (_internet == value) return;
                _internet = value;
                PhoneConnectivity.Instance.Changed();
            }
        }

        /// <summary>Completes when the app has ended (Application.Quit, Process.KillProcess, crash).</summary>
        public static Task Ended => _ended.Task;

        /// <summary>The exception that crashed the app (unhandled on the UI thread), else null.</summary>
        public static Exception Crash { get; private set; }

        /// <summary>The running activity (null before start and after the app ended).</summary>
        public static Activity Activity { get; private set; }

        internal static UiLoop Loop { get; private set; }

        /// <summary>Forgets the queued answers and sets the phone back to its defaults (a new app process forgets what was recorded).</summary>
        public static void Reset()
        {
            lock (Gate)
            {
                _answers.Clear();
                Location = null;
                GalleryPicture = null;
                Nfc = true;
                _internet = true;
            }
        }

        // ---- the UI thread ----

        public static Task OnUi(Action action) => Run<object>(() => { action(); return null; });

        public static Task<T> OnUi<T>(Func<T> func) => Run(func);

        public static Task OnUi(Func<Task> func) => Run(func).Unwrap();

        public static Task<T> OnUi<T>(Func<Task<T>> func) => Run(func).Unwrap();

        static Task<T> Run<T>(Func<T> func)
        {
            var loop = RunningLoop();
            if (loop.IsCurrent) return Task.FromResult(func());
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (!loop.Post(() => { try { tcs.SetResult(func()); } catch (Exception e) { tcs.SetException(e); } }))
                tcs.TrySetException(new PhoneException("Die App läuft nicht mehr."));
            return tcs.Task;
        }

        static UiLoop RunningLoop() =>
            Loop is { IsRunning: true } loop ? loop : throw new PhoneException("Die App läuft nicht.");

        internal static void Post(Action action) => Loop?.Post(action);

        // ---- the screen ----

        internal static void Print(string line) => Console.WriteLine(line);

        static void Record<T>(List<T> list, T item, string line)
        {
            lock (Gate) list.Add(item);
            Print(line);
        }

        internal static void RecordToast(string text) => Record(Toasts, text, "[Toast] " + text);

        internal static void RecordNotification(int id, Notification n)
        {
            n.Id = id;
            lock (Gate) Notifications.RemoveAll(x => x.Id == id);
            Record(Notifications, n, "[Notification] " + n);
        }

        internal static void CancelNotifications(int? id)
        {
            lock (Gate) Notifications.RemoveAll(x => id == null || x.Id == id);
        }

        internal static void RecordMail(EmailMessage m)
        {
            var text = m.Body.Length > 200 ? m.Body[..200] + "..." : m.Body;
            Record(Mails, m, $"[Mail] Betreff: {m.Subject} | {text.ReplaceLineEndings(" ")}");
        }

        internal static void RecordUri(Uri uri) => Record(OpenedUris, uri, "[Browser] " + uri);

        // ---- dialogs and answers ----

        /// <summary>A dialog shown to the user: Kind is Alert or Prompt.</summary>
        public sealed class Alert
        {
            internal Alert(string kind, string title, string message, string[] buttons)
            { Kind = kind; Title = title; Message = message; Buttons = buttons; }
            public string Kind { get; }
            public string Title { get; }
            public string Message { get; }
            public IReadOnlyList<string> Buttons { get; }
            public bool Answered { get; internal set; }
            /// <summary>Takes the answer if the dialog has it (a button it shows, a text typed).</summary>
            internal Func<string, bool> TryAnswer;
            public override string ToString() => $"[{Kind}] {Title}: {Message} [{string.Join(" | ", Buttons)}]";
        }

        static readonly Queue<string> _answers = new();
        static readonly List<Alert> _open = new();
        static TaskCompletionSource<Alert> _nextAlert = new(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// The user's answer to the dialog on top (button text; for a prompt the text typed; null =
        /// Cancel / back). With no dialog open it waits for the next one.
        /// </summary>
        public static void Answer(string answer)
        {
            lock (Gate)
            {
                if (_open.Count == 0) { _answers.Enqueue(answer); return; }
                Give(_open[^1], answer);
            }
        }

        /// <summary>The dialog waiting for an answer (the top one), else null.</summary>
        public static Alert PendingAlert { get { lock (Gate) return _open.Count > 0 ? _open[^1] : null; } }

        /// <summary>Waits until a dialog waits for an answer and returns it (the one open now, or the next).</summary>
        public static async Task<Alert> WaitForAlert(int timeoutMs = 10000)
        {
            Task<Alert> next;
            lock (Gate)
            {
                if (_open.Count > 0) return _open[^1];
                next = _nextAlert.Task;
            }
            if (await Task.WhenAny(next, Task.Delay(timeoutMs)) != next)
                throw new TimeoutException($"Nach {timeoutMs} ms zeigt die App keinen Dialog.");
            return await next;
        }

        static bool Give(Alert alert, string answer)
        {
            if (!alert.TryAnswer(answer))
            {
                Print($"  (keine solche Taste: {answer})");
                return false;
            }
            alert.Answered = true;
            _open.Remove(alert);
            Print($"  -> {answer ?? "(abgebrochen)"}");
            return true;
        }

        internal static Task<T> ShowDialog<T>(Alert alert, Func<string, (bool Ok, T Result)> interpret)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            alert.TryAnswer = answer =>
            {
                var (ok, result) = interpret(answer);
                if (ok) tcs.TrySetResult(result);
                return ok;
            };
            TaskCompletionSource<Alert> shown = null;
            lock (Gate)
            {
                Alerts.Add(alert);
                Print(alert.ToString());
                _open.Add(alert);
                while (_answers.Count > 0)
                    if (Give(alert, _answers.Dequeue())) break;
                if (!alert.Answered)
                {
                    shown = _nextAlert;
                    _nextAlert = new(TaskCreationOptions.RunContinuationsAsynchronously);
                }
            }
            shown?.TrySetResult(alert);
            return tcs.Task;
        }

        // ---- starting and ending the app ----

        static TaskCompletionSource NewEnded() => new(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>Called by MauiApplication.OnCreate: a new process with its UI thread.</summary>
        internal static UiLoop StartProcess()
        {
            lock (Gate)
            {
                if (_ended.Task.IsCompleted) _ended = NewEnded();
                Loop?.Stop();
                Loop = new UiLoop();
                Crash = null;
                Activity = null;
                _open.Clear();
                Toasts.Clear(); Alerts.Clear(); Notifications.Clear(); StartedActivities.Clear(); Mails.Clear(); OpenedUris.Clear();
                return Loop;
            }
        }

        internal static void EndApp(string reason)
        {
            lock (Gate)
            {
                if (_ended.Task.IsCompleted) return;
                Print($"[Ende] {reason}");
                Loop?.Stop();
                Activity = null;
            }
            _ended.TrySetResult();
        }

        internal static void CrashApp(Exception e)
        {
            Crash = e;
            Print($"[Absturz] {e}");
            EndApp("Absturz");
        }

        /// <summary>
        /// Starts the activity as Android does when the user opens the app: the intent, then OnCreate,
        /// OnPostCreate, OnResume on the UI thread.
        /// </summary>
        public static Task Start(Activity activity, Intent intent) => Act(() =>
        {
            activity.Intent = intent;
            Activity = activity;
            _inBackground = false;
            activity.OnCreate(null);
            activity.OnPostCreate(null);
            activity.OnResume();
        });

        /// <summary>The back key.</summary>
        public static Task Back() => Act(() => Running().OnBackPressed());

        /// <summary>The home key: the app goes to the background (OnPause, OnStop).</summary>
        public static Task Home() => Act(() => ToBackground(Running()));

        /// <summary>The user comes back to the app from the background (OnRestart, OnResume).</summary>
        public static Task Return() => Act(() =>
        {
            var a = Running();
            if (!_inBackground) return;
            _inBackground = false;
            Print("[Vordergrund] App wieder offen");
            a.OnRestart(); a.OnResume();
        });

        static bool _inBackground;

        internal static void ToBackground(Activity a)
        {
            if (_inBackground || a != Activity) return;
            _inBackground = true;
            Print("[Hintergrund] App im Hintergrund");
            a.OnPause(); a.OnStop();
        }

        /// <summary>An NFC tag held to the phone: Android's TAG_DISCOVERED intent with the tag id reaches the running activity.</summary>
        public static Task HoldTag(byte[] id)
        {
            var intent = new Intent("android.nfc.action.TAG_DISCOVERED").PutExtra("android.nfc.extra.ID", id);
            Print($"[NFC] Tag {Convert.ToHexString(id)}");
            return Act(() => NewIntent(Running(), intent));
        }

        /// <summary>The user taps a notification: its content intent is started.</summary>
        public static Task TapNotification(Notification notification) => Act(() =>
        {
            if (notification.AutoCancel) CancelNotifications(notification.Id);
            StartActivity(notification.ContentIntent.Intent);
        });

        static Activity Running() => Activity ?? throw new PhoneException("Keine Activity läuft.");

        /// <summary>Something the user wants to touch is not there (no activity, no such button ...).</summary>
        public sealed class PhoneException : InvalidOperationException
        {
            public PhoneException(string message) : base(message) { }
        }

        /// <summary>
        /// The user does something: the app's answer runs on the UI thread; an exception it does not catch
        /// crashes it as on Android (Crash, Ended) and also faults the returned task.
        /// </summary>
        static Task Act(Action action) => OnUi(() =>
        {
            try { action(); }
            catch (Exception e) when (e is not PhoneException) { CrashApp(e); throw; }
        });

        /// <summary>
        /// A new intent for the running singleTop activity: Android pauses it, delivers it, resumes it
        /// (from the background: restarts it, delivers it, resumes it).
        /// </summary>
        static void NewIntent(Activity a, Intent intent)
        {
            if (_inBackground)
            {
                _inBackground = false;
                a.OnRestart();
            }
            else
                a.OnPause();
            a.OnNewIntent(intent);
            a.OnResume();
        }

        /// <summary>Context.StartActivity: shown on the screen; an intent for the app's own activity reaches it.</summary>
        internal static void StartActivity(Intent intent)
        {
            Record(StartedActivities, intent, "[Activity] " + intent);
            Post(() =>
            {
                if (Activity != null && intent.Component != null && intent.Component.IsInstanceOfType(Activity))
                    NewIntent(Activity, intent);
            });
        }
    }
}
