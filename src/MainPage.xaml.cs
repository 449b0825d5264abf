/*
 * Counts button clicks, speaks a random encouraging phrase in the chosen voice, and exchanges
 * scores with a SignalR hub. OnAppearing restores the saved count, voice and pitch and starts the
 * hub. Each click updates the label, saves the count, speaks, then reports to the hub. Count,
 * voice and pitch persist across restarts as strings in Preferences.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using System;

namespace ClickChampion;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Click total; on appearing it is raised to the saved value but never lowered.
    /// </summary>
    private int count;
    /// <summary>
    /// Token of the speech in progress; null until the first click, after which each click swaps in
    /// a fresh source.
    /// </summary>
    private CancellationToken? stop;

    public MainPage()
    {
		InitializeComponent();

        // The hub address comes from the SCORE_HUB_URL environment variable when set, with a
        // built-in fallback.
        _connection = new HubConnectionBuilder()
            .WithAutomaticReconnect()
            .WithUrl(Environment.GetEnvironmentVariable("SCORE_HUB_URL") ?? "https://scores.example/score")
            .Build();

        _connection.On<string>("ReceiveScore", json =>
        {
            // Hub callbacks arrive off the UI thread, so parsing and the label update are
            // dispatched to it; Speakers is read when a score arrives, by which time the
            // constructor has set it.
            Dispatcher.Dispatch(() =>
            {
                var cs = ClickScore.FromJson(json);
                Time.Text = Speakers.GetScreenText("HighScore", cs.HighScore, cs.Who, cs.When);
            });
        });
        Speakers = new SpeakerCollection();
    }

    public SpeakerCollection Speakers { get; set; }

    private readonly HubConnection _connection;

    protected async override void OnAppearing()
    {
        // The picker needs its items before SelectedIndex is restored below.
        LanguagePicker.ItemsSource = Speakers;

        int savedCount = 0;
        int savedSpeaker = 0; int savedpitch = 100;
        // A failed parse leaves that value and every later one at its default, e.g. a bad Speaker
        // keeps pitch at 100.
        try
        {
            savedCount = int.Parse(Preferences.Get("Count", "0"));
            savedSpeaker = int.Parse(Preferences.Get("Speaker", "0"));
            savedpitch = int.Parse(Preferences.Get("Pitch", "100"));
        }
        catch { }
        if (count < savedCount)
            count = savedCount;
        LanguagePicker.SelectedIndex = savedSpeaker;
        Pitch.Value = savedpitch;

        // An unreachable or reconnecting hub leaves the page without scores; the next appearing tries again.
        if (_connection != null && _connection.State != HubConnectionState.Connected)
            try
            {
                await _connection.StartAsync();
            }
            catch { }

        base.OnAppearing();
    }

    private void OnPitchSliderValueChanged(object sender, EventArgs e)
    {
        string p = ((int)((Slider)sender).Value).ToString();
        try
        {
            Preferences.Set("Pitch", p);
        }
        catch { }
    }

    CancellationTokenSource source = new();

    private async void OnCounterClicked(object sender, EventArgs e)
    {
        count++;

        // After the increment the count is at least 1, so the first click shows CounterBtn1 and
        // later clicks show CounterBtnN.
        HelloWorld.Text = Speakers.GetScreenText((count == 0) ? "CounterBtn0" : (count == 1) ? "CounterBtn1" : "CounterBtnN", count);

        Preferences.Set("Count", $"{count}");
        string text = Speakers.GetSpeechText(count, 0);
        // Each click after the first cancels the previous source, so a running phrase stops and
        // the new one gets its own token.
        if (!stop.HasValue)
            stop = source.Token;
        else
        {
            if (stop.Value.CanBeCanceled)
            {
                source.Cancel();
                source = new();
            }
            stop = source.Token;
        }

        // The slider value is passed as a whole number, e.g. 100, which Speak turns into a rate of
        // 1.0.
        await Speakers.Current.Speak(text, (int)Pitch.Value, stop.Value);

        // Reported only after the speech finishes or is cancelled; a cancellation exception from
        // Speak skips this report, and so does a hub connection that is down.
        try
        {
            await _connection.InvokeAsync("AddClick", count, Environment.UserName);
        }
        catch { }
    }

    private void OnPickerSelectedIndexChanged(object sender, EventArgs e)
    {
        var idx = ((Picker)sender).SelectedIndex;
        // An index of -1 means nothing is selected, so the language is left unchanged.
        if (idx != -1)
        {
            Speakers.SelectSpeaker(idx);

            // Everything here shares one catch, so a failure skips the remaining titles and the
            // saved speaker index.
            try
            {
                CounterBtn.Text = Speakers.GetScreenText("HelloWorld");
                HelloWorld.Text = Speakers.GetScreenText((count == 0) ? "CounterBtn0" : (count == 1) ? "CounterBtn1" : "CounterBtnN", count);
                Application.Current.MainPage.Title = Speakers.GetScreenText("Title");
                AppShell.Instance.Content.Title = Speakers.GetScreenText("Title");
                Preferences.Set("Speaker", $"{idx}");
            }
            catch { }
        }
    }
}
