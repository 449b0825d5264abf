// Stand-ins for what the MAUI platform gives the app: its dispatcher, the window's handler, preferences and
// text-to-speech, which is handed on to Debian's espeak-ng.
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace Host;

/// <summary>
/// Runs each action at once on the thread that hands it in.
/// </summary>
class Dispatcher : IDispatcher, IDispatcherProvider
{
    public bool IsDispatchRequired => false;
    public bool Dispatch(Action action)
    {
        action();
        return true;
    }
    public bool DispatchDelayed(TimeSpan delay, Action action) => throw new NotSupportedException();
    public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
    public IDispatcher GetForCurrentThread() => this;
}

/// <summary>
/// Gives the window the MauiContext through which MAUI creates its pages; it has no platform view.
/// </summary>
class WindowHandler(IMauiContext mauiContext) : IElementHandler
{
    public IMauiContext? MauiContext => mauiContext;
    public IElement? VirtualView { get; private set; }
    public object? PlatformView => null;
    public void SetMauiContext(IMauiContext context) { }
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object? args = null) { }
    public void DisconnectHandler() => VirtualView = null;
}

/// <summary>
/// Keeps the app's values in a JSON file, written again on each change, so that they survive a restart.
/// </summary>
class JsonPreferences(string file) : IPreferences
{
    readonly Dictionary<string, string> values = File.Exists(file)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))!
        : [];

    public bool ContainsKey(string key, string? sharedName = null) => throw new NotSupportedException();
    public void Remove(string key, string? sharedName = null) => throw new NotSupportedException();
    public void Clear(string? sharedName = null) => throw new NotSupportedException();

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        values[key] = Convert.ToString(value, CultureInfo.InvariantCulture)!;
        File.WriteAllText(file, JsonSerializer.Serialize(values));
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null) => values.TryGetValue(key, out var value)
        ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture)
        : defaultValue;
}

/// <summary>
/// Lists espeak-ng's voices as Locales and speaks with them into a wav file, printing the line it speaks.
/// </summary>
class EspeakTextToSpeech(string wavFile) : ITextToSpeech
{
    public async Task<IEnumerable<Locale>> GetLocalesAsync()
    {
        var start = new ProcessStartInfo("espeak-ng", "--voices") { RedirectStandardOutput = true };
        using var espeak = Process.Start(start)!;
        var voices = await espeak.StandardOutput.ReadToEndAsync();
        // Columns: Pty, Language, Age/Gender, VoiceName, File, Other Languages; the first line is the heading.
        return voices.Split('\n').Skip(1)
            .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Where(columns => columns.Length >= 5)
            .Select(columns => (Locale)Activator.CreateInstance(typeof(Locale), BindingFlags.NonPublic | BindingFlags.Instance,
                null, [columns[1], "", columns[3], columns[1]], null)!)
            .ToList();
    }

    /// <summary>
    /// Pitch 0 to 2 (1 normal) becomes espeak-ng's -p 0 to 99 (50 normal), Volume 0 to 1 its -a 0 to 100.
    /// A cancelled token stops espeak-ng and returns.
    /// </summary>
    public async Task SpeakAsync(string text, SpeechOptions? options = null, CancellationToken cancelToken = default)
    {
        Console.WriteLine($"says: {text}");
        var pitch = (int)Math.Min(99, (options?.Pitch ?? 1) * 50);
        var amplitude = (int)((options?.Volume ?? 1) * 100);
        using var espeak = Process.Start("espeak-ng",
            ["-v", options?.Locale?.Id ?? "en", "-p", $"{pitch}", "-a", $"{amplitude}", "-w", wavFile, text]);
        try
        {
            await espeak.WaitForExitAsync(cancelToken);
        }
        catch (OperationCanceledException)
        {
            espeak.Kill();
        }
    }
}
