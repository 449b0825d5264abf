// Stand-in for the MAUI platform (Android, iOS, Windows), which can't run here: it starts ClickChampion in a
// console, takes typed commands in place of taps and prints what the page shows.
using ClickChampion;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using System.Reflection;

namespace Host;

public static class Platform
{
    /// <summary>
    /// Sets up the stand-ins, then lets MAUI create the window and show MainPage, and returns that page once
    /// its hub connection is up or has failed. The preferences file is by default in the user's local application data.
    /// </summary>
    public static MainPage Start(string? preferencesFile = null)
    {
        preferencesFile = Path.GetFullPath(preferencesFile ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ClickChampion", "preferences.json"));
        var folder = Path.GetDirectoryName(preferencesFile)!;
        Directory.CreateDirectory(folder);
        DispatcherProvider.SetCurrent(new Dispatcher());
        SetDefault(typeof(Preferences), new JsonPreferences(preferencesFile));
        SetDefault(typeof(TextToSpeech), new EspeakTextToSpeech(Path.Combine(folder, "speech.wav")));

        var services = MauiProgram.CreateMauiApp().Services;
        var window = (Window)services.GetRequiredService<IApplication>().CreateWindow(null);
        window.Handler = new WindowHandler(new MauiContext(services));
        ((IWindow)window).Created();
        ((IWindow)window).Activated();

        // What a platform's shell renderer does: it creates the current content's page, which then appears.
        var page = (MainPage)((IShellContentController)AppShell.Instance.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
        var hub = (HubConnection)typeof(MainPage).GetField("_connection", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(page)!;
        SpinWait.SpinUntil(() => hub.State != HubConnectionState.Connecting, TimeSpan.FromSeconds(30));
        return page;
    }

    static void SetDefault(Type type, object implementation) =>
        type.GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [implementation]);

    public static void Main()
    {
        var page = Start();
        Console.WriteLine("commands: click, voice N, pitch N (0 to 200); any other line shows the page again");
        Show(page);
        string? line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var number = words.Length > 1 && int.TryParse(words[1], out var n) ? n : (int?)null;
            switch (words.FirstOrDefault())
            {
                case "click":
                    ((IButton)page.FindByName<Button>("CounterBtn")).Clicked();
                    break;
                case "voice" when number != null:
                    page.FindByName<Picker>("LanguagePicker").SelectedIndex = number.Value;
                    break;
                case "pitch" when number != null:
                    page.FindByName<Slider>("Pitch").Value = number.Value;
                    break;
            }
            Show(page);
        }
    }

    static void Show(MainPage page)
    {
        var picker = page.FindByName<Picker>("LanguagePicker");
        Console.WriteLine($"== {AppShell.Instance.Title} ==");
        Console.WriteLine($"Time:       {page.FindByName<Label>("Time").Text}");
        Console.WriteLine($"HelloWorld: {page.FindByName<Label>("HelloWorld").Text}");
        Console.WriteLine($"CounterBtn: {page.FindByName<Button>("CounterBtn").Text}");
        for (int i = 0; i < picker.Items.Count; i++)
            Console.WriteLine($"{(i == picker.SelectedIndex ? '*' : ' ')} voice {i}: {picker.Items[i]}");
        Console.WriteLine($"pitch:      {page.FindByName<Slider>("Pitch").Value}");
    }
}
