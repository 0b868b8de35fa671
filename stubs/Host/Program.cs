// Stand-in for the Android device: starts the app the way Android does (MainApplication, then MainActivity), prints
// `ready`, then runs host events, one a line, from standard input or a script file (see the README).
using System.Globalization;
using System.Reflection;
using Android.Runtime;
using Android.Views;
using View = Microsoft.Maui.Controls.View;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using IImage = Microsoft.Maui.Graphics.IImage;
using Phone;

Loop.Start();
var instrumentation = new Android.App.Instrumentation();
VGamepad.MainActivity activity = null;
Page page = null;
long downTime = 0;
Loop.Main.Invoke(() =>
{
    new VGamepad.MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
    activity = new VGamepad.MainActivity();
    instrumentation.CallActivityOnCreate(activity, null);
    page = Application.Current.Windows[0].Page;
    WatchLed("GreenLED", "led green");
    WatchLed("RedLED", "led red");
});
Console.WriteLine("ready");

var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
while (true)
{
    var line = input.ReadLine();
    if (line == null && args.Length > 0)
    {
        break;
    }
    if (line == null)
    {
        // Standard input closed: the phone stays on until it is ended.
        Thread.Sleep(Timeout.Infinite);
    }
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }
    if (words[0] == "quit")
    {
        break;
    }
    if (words[0] == "wait")
    {
        Thread.Sleep(int.Parse(words[1]));
        continue;
    }
    try
    {
        Loop.Main.Invoke(() => Run(words, line));
    }
    catch (Exception e)
    {
        Console.WriteLine($"error: {line}: {e}");
    }
}
Environment.Exit(0);

void Run(string[] w, string line)
{
    // A phone gives a view that is disabled or hidden no touch.
    if (new[] { "press", "release", "click", "tap", "pan", "touch" }.Contains(w[0]) && Find(w[1]) is { IsEnabled: false } or { IsVisible: false })
    {
        return;
    }
    switch (w[0])
    {
        case "press": ((IButtonController)Find(w[1])).SendPressed(); break;
        case "release": ((IButtonController)Find(w[1])).SendReleased(); break;
        case "click": ((IButtonController)Find(w[1])).SendClicked(); break;
        case "toggle": ((Switch)Find(w[1])).IsToggled = w[2] == "on"; break;
        case "slide": ((Slider)Find(w[1])).Value = Number(w[2]); break;
        case "tap": Tap(Find(w[1])); break;
        case "pan": Pan(Find(w[1]), Number(w[2]), Number(w[3])); break;
        case "touch": Touch(Find(w[1]), w[2], Number(w[3]), Number(w[4])); break;
        case "tilt": Essentials.Accelerometer.Feed((float)Number(w[1]), (float)Number(w[2]), (float)Number(w[3])); break;
        case "gyro": Essentials.Gyroscope.Feed((float)Number(w[1]), (float)Number(w[2]), (float)Number(w[3])); break;
        case "answer": Dialogs.Answer(string.Join(" ", w.Skip(1))); break;
        case "show": Show(w[1], page.FindByName(w[1]) as Page ?? (VisualElement)Find(w[1])); break;
        case "sleep": instrumentation.CallActivityOnPause(activity); instrumentation.CallActivityOnStop(activity); break;
        case "resume": instrumentation.CallActivityOnResume(activity); break;
        default: Console.WriteLine($"unknown: {line}"); break;
    }
}

// An element by x:Name on the page or a modal page over it, else by ClassId among the layouts' children (the overlay
// images the app adds in code have only that, and stay in their layout when the app takes them out of its logical tree).
View Find(string name) => page.Navigation.ModalStack.Prepend(page).Select(p => p.FindByName<View>(name)).LastOrDefault(v => v != null)
    ?? page.GetVisualTreeDescendants().OfType<Layout>().SelectMany(l => l.Children).OfType<View>().FirstOrDefault(v => v.ClassId == name)
    ?? throw new ArgumentException($"no element named {name}");

double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

// TapGestureRecognizer.SendTapped is internal.
void Tap(View view)
{
    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
    {
        typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tap, new object[] { view, null });
    }
}

// A finger drag in steps of at most 10 DIPs.
void Pan(View view, double dx, double dy)
{
    foreach (IPanGestureController pan in view.GestureRecognizers.OfType<PanGestureRecognizer>())
    {
        pan.SendPanStarted(view, 1);
        var steps = (int)Math.Max(1, Math.Ceiling(Math.Max(Math.Abs(dx), Math.Abs(dy)) / 10));
        for (int i = 1; i <= steps; i++)
        {
            pan.SendPan(view, dx * i / steps, dy * i / steps, 1);
        }
        pan.SendPanCompleted(view, 1);
    }
}

// X, Y in the element's DIPs: a GraphicsView takes them as they are, a native Android view as screen pixels.
void Touch(View view, string what, double x, double y)
{
    if (view is IGraphicsView graphics)
    {
        var points = new[] { new PointF((float)x, (float)y) };
        if (what == "down") graphics.StartInteraction(points);
        else if (what == "move") graphics.DragInteraction(points);
        else graphics.EndInteraction(points, view.Bounds.Contains(view.X + x, view.Y + y));
        return;
    }
    var native = (Android.Views.View)view.Handler.PlatformView;
    var density = DeviceDisplay.MainDisplayInfo.Density;
    var now = Environment.TickCount64;
    downTime = what == "down" ? now : downTime;
    var action = what == "down" ? MotionEventActions.Down : what == "move" ? MotionEventActions.Move
        : what == "cancel" ? MotionEventActions.Cancel : MotionEventActions.Up;
    native.DispatchTouchEvent(MotionEvent.Obtain(downTime, now, action, (float)(native.Left + x * density), (float)(native.Top + y * density), 0));
}

void Show(string name, VisualElement view)
{
    var source = view switch { Image i => i.Source, ImageButton b => b.Source, Page p => p.BackgroundImageSource,
        VGamepad.CustomControls.JoystickControl j => ImageSource.FromFile(Skin(j)), _ => null };
    var value = view switch { Switch s => s.IsToggled ? "on" : "off", Slider s => s.Value.ToString(CultureInfo.InvariantCulture), ItemsView l => Rows(l), _ => "" };
    var bounds = view.Bounds;
    Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
        "show {0} {1} visible={2} enabled={3} opacity={4} bg={5} value={6} source={7} classid={8} bounds={9},{10},{11},{12} text={13}",
        name, view.GetType().Name, view.IsVisible, view.IsEnabled, view.Opacity, view.BackgroundColor?.ToArgbHex(true) ?? "none",
        value, (source as FileImageSource)?.File ?? source?.ToString(), view.ClassId, bounds.X, bounds.Y, bounds.Width, bounds.Height, (view as IText)?.Text));
}

// A list's rows as its item template makes them: each row's label texts, rows split by " ; ".
string Rows(ItemsView list) => string.Join(" ; ", (list.ItemsSource ?? Array.Empty<object>()).Cast<object>().Select(item =>
{
    var row = (View)list.ItemTemplate.CreateContent();
    row.BindingContext = item;
    return string.Join(" ", row.GetVisualTreeDescendants().OfType<Label>().Select(l => l.Text));
}));

void WatchLed(string name, string text)
{
    if (page.FindByName<VisualElement>(name) is VisualElement led)
    {
        led.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(VisualElement.IsVisible) && led.IsVisible)
            {
                Console.WriteLine(text);
            }
        };
    }
}

// The skin a stick's knob shows: the app's image that its drawing draws.
string Skin(VGamepad.CustomControls.JoystickControl stick)
{
    var canvas = DispatchProxy.Create<ICanvas, DrawnImage>();
    stick.Drawable.Draw(canvas, new RectF(0, 0, (float)stick.Width, (float)stick.Height));
    var drawn = ((DrawnImage)(object)canvas).Image as PlatformImage;
    var app = stick.GetType().Assembly;
    return app.GetManifestResourceNames().FirstOrDefault(name =>
    {
        using var image = new MemoryStream();
        app.GetManifestResourceStream(name).CopyTo(image);
        return drawn != null && image.ToArray().SequenceEqual(drawn.Bytes);
    });
}

// A canvas that keeps the last image drawn on it and draws nothing.
class DrawnImage : DispatchProxy
{
    public IImage Image;

    protected override object Invoke(MethodInfo method, object[] args)
    {
        if (method.Name == nameof(ICanvas.DrawImage))
        {
            Image = (IImage)args[0];
        }
        return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }
}
