/*
 * Each test starts the app through the console host's Platform.Start against the hub started in
 * the static constructor, then checks labels, shell titles, stored preferences and speech output.
 * Start can seed the preferences file before the app reads it, and Stored reads back what
 * JsonPreferences wrote.
 */
using System.Text.Json;
using Xunit;

namespace ClickChampion.Tests;

/// <summary>
/// Starts the app as the console host does, each test with a preferences file of its own, against one ScoreHub
/// stand-in for the whole run. The app's statics are shared, so the tests stay in this one class, which xunit
/// runs one test at a time.
/// </summary>
public class AppTests
{
    /// <summary>
    /// xunit makes a new instance for each test, so each test gets a fresh folder. Platform puts
    /// speech.wav beside the preferences file, so that file is per test too.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory("ClickChampion").FullName;

    static AppTests()
    {
        // Port 0 lets the system pick a free port, and the URL is read only after StartAsync has
        // finished.
        var hub = ScoreHub.ScoreServer.Build(["--urls", "http://127.0.0.1:0"]);
        hub.StartAsync().Wait();
        // The app finds the hub through this variable. The test for a stopped server swaps it out
        // and then puts it back.
        Environment.SetEnvironmentVariable("SCORE_HUB_URL", hub.Urls.First() + "/score");
    }

    string PreferencesFile => Path.Combine(folder, "preferences.json");

    MainPage Start(string? preferences = null)
    {
        // With null, nothing is written, so a test's first Start finds no file and gets the
        // defaults. A later Start in the same test overwrites the file.
        if (preferences != null)
            File.WriteAllText(PreferencesFile, preferences);
        return Host.Platform.Start(PreferencesFile);
    }

    Dictionary<string, string> Stored() =>
        JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(PreferencesFile))!;

    static string Text(MainPage page, string name) => page.FindByName<Label>(name).Text;
    static Picker Voices(MainPage page) => page.FindByName<Picker>("LanguagePicker");
    static void Click(MainPage page) => ((IButton)page.FindByName<Button>("CounterBtn")).Clicked();
    /// <summary>
    /// FindIndex gives -1 if espeak-ng lists no voice with code "nl".
    /// </summary>
    static int DutchVoice(MainPage page) => page.Speakers.FindIndex(speaker => speaker.LanguageCode == "nl");

    [Fact]
    public void StartShowsTheFirstVoiceInEnglish()
    {
        var page = Start();

        Assert.Equal(0, Voices(page).SelectedIndex);
        Assert.Equal("Click me!", page.FindByName<Button>("CounterBtn").Text);
        Assert.Equal("You never clicked", Text(page, "HelloWorld"));
        Assert.Equal("Click champion", AppShell.Instance.Title);
        Assert.Equal("Click champion", AppShell.Instance.Content.Title);
        var voices = Voices(page).Items;
        Assert.All(voices, voice => Assert.Matches("^(English|Nederlands|русский) ", voice));
        Assert.Equal(voices.Order(StringComparer.CurrentCulture), voices);
        // Values come back as strings because JsonPreferences stores every value through
        // Convert.ToString with the invariant culture.
        Assert.Equal("0", Stored()["Speaker"]);
        Assert.Equal("100", Stored()["Pitch"]);
    }

    [Fact]
    public void ClicksCountSpeakAndReportTheHighScore()
    {
        var page = Start();

        Click(page);
        Click(page);

        Assert.Equal("Clicked 2 times", Text(page, "HelloWorld"));
        Assert.Equal("2", Stored()["Count"]);
        var highScore = $"Highscore is 2 clicks by {Environment.UserName} at ";
        var speech = Path.Combine(folder, "speech.wav");
        // The high score comes back from the hub, and espeak-ng writes the wav file, both at their
        // own pace. SpinUntil returns false after 10 seconds rather than throwing, so the asserts
        // below report a timeout.
        SpinWait.SpinUntil(() => Text(page, "Time").StartsWith(highScore) && File.Exists(speech), TimeSpan.FromSeconds(10));
        Assert.StartsWith(highScore, Text(page, "Time"));
        Assert.True(File.Exists(speech));
    }

    [Fact]
    public void StartAndClicksGoOnWhileTheScoreServerIsDown()
    {
        var hub = Environment.GetEnvironmentVariable("SCORE_HUB_URL");
        // Nothing listens on loopback port 1, so the connection fails, and Start returns once the
        // state has left Connecting.
        Environment.SetEnvironmentVariable("SCORE_HUB_URL", "http://127.0.0.1:1/score");
        try
        {
            var page = Start();

            Click(page);

            Assert.Equal("Clicked 1 time", Text(page, "HelloWorld"));
            Assert.Equal("1", Stored()["Count"]);
        }
        finally
        {
            // The variable is process-wide, so it is restored for the tests that follow.
            Environment.SetEnvironmentVariable("SCORE_HUB_URL", hub);
        }
    }

    [Fact]
    public void PickingTheDutchVoiceShowsDutch()
    {
        var page = Start();
        var dutch = DutchVoice(page);

        Voices(page).SelectedIndex = dutch;

        Assert.Equal("Klik mij!", page.FindByName<Button>("CounterBtn").Text);
        Assert.Equal("Klik kampioen", AppShell.Instance.Title);
        Assert.Equal("Klik kampioen", AppShell.Instance.Content.Title);
        Assert.Equal($"{dutch}", Stored()["Speaker"]);
        Click(page);
        Assert.Equal("Al 1 keer geklikt", Text(page, "HelloWorld"));
    }

    [Fact]
    public void PitchIsStoredAndSpokenWith()
    {
        var page = Start();

        page.FindByName<Slider>("Pitch").Value = 150;

        Assert.Equal("150", Stored()["Pitch"]);
        Click(page);
        // A slider value of 150 becomes SpeechOptions.Pitch 1.5, which EspeakTextToSpeech turns
        // into -p 75.
        Assert.Equal(1.5f, page.Speakers.Current.options.Pitch);
    }

    [Fact]
    public void StartRestoresCountVoiceAndPitch()
    {
        // This first Start only looks up the Dutch voice's index, and the next Start overwrites
        // the file it wrote.
        var dutch = DutchVoice(Start());

        var page = Start($$"""{"Count":"4","Speaker":"{{dutch}}","Pitch":"150"}""");

        Assert.Equal("Al 4 keer geklikt", Text(page, "HelloWorld"));
        Assert.Equal(dutch, Voices(page).SelectedIndex);
        Assert.Equal(150, page.FindByName<Slider>("Pitch").Value);
    }

    [Fact]
    public void StartFallsBackToTheDefaultsWhenCountIsNotANumber()
    {
        var dutch = DutchVoice(Start());

        // A count that doesn't parse makes the app drop the stored speaker and pitch too, not just
        // the count.
        var page = Start($$"""{"Count":"many","Speaker":"{{dutch}}","Pitch":"150"}""");

        Assert.Equal("You never clicked", Text(page, "HelloWorld"));
        Assert.Equal(0, Voices(page).SelectedIndex);
        Assert.Equal(100, page.FindByName<Slider>("Pitch").Value);
    }

    [Fact]
    public void SpeechTextKeepsTheFirstLineForTheFirstClick()
    {
        var speakers = Start().Speakers;

        Assert.Equal("Great, that was your first click, keep it up", speakers.GetSpeechText(1, 0));
        // Three hundred calls at count 7 should produce all 15 possible lines. Neither the
        // first-click line nor the tired line is among them.
        var lines = Enumerable.Range(0, 300).Select(_ => speakers.GetSpeechText(7, 0)).ToHashSet();
        Assert.Equal(15, lines.Count);
        Assert.DoesNotContain("Great, that was your first click, keep it up", lines);
        Assert.DoesNotContain("Are you already tired?", lines);
        Assert.Contains("Good, you've already clicked 7 times", lines);
    }

    [Fact]
    public void ClickScoreReadsTheHubsJson()
    {
        var before = DateTime.UtcNow;
        // The JSON has no When, so the value must fall between the two UTC readings around the
        // call.
        var score = ClickScore.FromJson("""{"HighScore":3,"Who":"ann"}""")!;

        Assert.Equal((3, "ann"), (score.HighScore, score.Who));
        Assert.InRange(score.When, before, DateTime.UtcNow);
        Assert.Null(ClickScore.FromJson("null"));
        Assert.ThrowsAny<JsonException>(() => ClickScore.FromJson("{\"HighScore\":"));
    }
}
