/*
 * Wraps the platform text-to-speech voices for Dutch, Russian and English and holds the phrases
 * and screen texts for each. The collection constructor blocks while it loads the device locales,
 * keeps only those whose first two letters key the phrase table, and sorts them by display name. A
 * selected index picks the current voice, whose two-letter code then chooses the phrase and
 * screen-text tables. Speak sets the pitch on that voice's shared options before speaking.
 */
using Microsoft.Maui.Media;
using System.Collections.Generic;

namespace ClickChampion;

public class Speaker
{
    /// <summary>
    /// Derives display names from a platform locale: the voice name with a vendor prefix removed
    /// and some names rewritten in Cyrillic, and the language's native name.
    /// </summary>
    public Speaker(Locale locale)
    {
        var cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(locale.Language);
        if (cultureInfo == null)
            throw new Exception("No CuluteInfo for '" + locale.Language + "'");

        string speaker = locale.Name;
        speaker = speaker.Replace("Microsoft", "").Trim();
        speaker = speaker.Replace("Irina", "Ирина");
        speaker = speaker.Replace("Pavel", "Павел");
        SpeakerName = speaker;
        string language = cultureInfo.NativeName;
        // Cuts a region suffix, so a native name such as "English (United States)" becomes
        // "English".
        int extra = language.IndexOf('(');
        if (extra >=0)
            language = language.Substring(0, extra).Trim();
        Language = language;
        // The first two letters of the locale's language, the key into both text tables.
        LanguageCode = locale.Language.Substring(0, 2);

        options = new SpeechOptions
        {
            Pitch = 1.95f,
            Volume = 1.0f,
            Locale = locale
        };
    }
    public string SpeakerName { get; }
    public string Language { get; }
    public string LanguageCode { get; }

    public SpeechOptions options { get; }

    public async Task Speak(string txt, int pitch = 100, CancellationToken cancelToken = default)
    {
        // The slider's whole number becomes a rate around 1.0, e.g. 100 gives 1.0 and 150 gives
        // 1.5; the shared options keep it until the next call.
        options.Pitch = pitch / 100.0f;
        await TextToSpeech.Default.SpeakAsync(txt, options , cancelToken);
    }

    public override string ToString()
    {
        // Used as the sort key in the collection constructor and as the text a picker shows for
        // the item.
        return Language + " (" + SpeakerName + ")";
    }
}

public class SpeakerCollection : List<Speaker>
{
    /// <summary>
    /// Index into the list, stored unchecked; zero until SelectSpeaker changes it.
    /// </summary>
    private int currentSpeaker = 0;
    private readonly Random rnd = new();

    /// <summary>
    /// Phrases per two-letter language code; entry 0 is reserved for the first click and {0}
    /// receives the count.
    /// </summary>
    private readonly Dictionary<string, string[]> speechTexts = new()
    {
        { "nl", new []{
            "Goed zo, dat was je eerste klik, ga zo door",
            "Je bent goed bezig",
            "Alweer een klik verder",
            "Goed zo, je hebt al {0} keer geklikt",
            "Ga zo door",
            "Knap hoor",
            "{0} kliks, dat gaat lekker zo",
            "Je bent een kei",
            "Nu niet opgeven, al {0} kliks",
            "Je mag trots zijn op jezelf",
            "Jeutje alweer een klik",
            "Wat kan jij goed klikken zeg",
            "Klikkerdeklik",
            "Ik ben erg onder de indruk",
            "Wat klikken we lekker he",
            "Je gaat de highscore halen",
            "Ben je al moe"}
        },
        { "ru", new []{
            "Отлично, это был твой первый щелчок, так держать",
            "Ты хорошо справляешься",
            "Еще один клик дальше",
            "Хорошо, вы уже нажали {0}\u00A0раз",
            "Так держать",
            "Отличная работа",
            "{0} кликов, вот как это работает",
            "Ты скала",
            "Не сдавайтесь, уже {0}\u00A0кликов",
            "Вы можете гордиться собой",
            "Ура, еще один щелчок",
            "Насколько хорошо вы можете нажать",
            "нажмикунажмите",
            "я очень впечатлен",
            "Как хорошо мы кликаем",
            "Вы собираетесь получить рекорд!",
            "Вы уже устали?"}
        },
        { "en", new []{
            "Great, that was your first click, keep it up",
            "You're doing well",
            "Another click further",
            "Good, you've already clicked {0} times",
            "Keep it up",
            "Well done",
            "{0} clicks, that's how it works",
            "You are a rock",
            "Don't give up now, already {0} clicks",
            "You can be proud of yourself",
            "Yay another click",
            "How well can you click",
            "Clickerdyclick",
            "I'm very impressed",
            "How nice we click",
            "You are going to get the high score!",
            "Are you already tired?"}
        },
    };

    /// <summary>
    /// Screen texts per language; in HighScore, {0} is the score, {1} the name and {2} the time in
    /// a day-month-year format.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, string>> displayTexts = new()
    {
        { "nl", new() {
                { "HelloWorld", "Klik mij!" },
                { "CounterBtn0", "Nog nooit geklikt" },
                { "CounterBtn1", "Al {0} keer geklikt" },
                { "CounterBtnN", "Al {0} keer geklikt" },
                { "Title", "Klik kampioen" },
                { "HighScore", "De highscore is {0} kliks door {1} op {2:d MMMM yyyy h:mm}" },
            }
        },
        { "ru", new() {
                { "HelloWorld", "Нажми на меня!" },
                { "CounterBtn0", "Никогда не нажимал" },
                { "CounterBtn1", "Нажато все {0} раз" },
                { "CounterBtnN", "Нажато все {0} раз" },
                { "Title", "Нажмите чемпиона" },
                { "HighScore", "Рекорд: {0} кликов от {1} в {2:d MMMM yyyy h:mm}" },
            }
        },
        { "en", new() {
                { "HelloWorld", "Click me!" },
                { "CounterBtn0", "You never clicked" },
                { "CounterBtn1", "Clicked {0} time" },
                { "CounterBtnN", "Clicked {0} times" },
                { "Title", "Click champion" },
                { "HighScore", "Highscore is {0} clicks by {1} at {2:d MMMM yyyy h:mm}" },
            }
        },
    };

    public SpeakerCollection()
    {
        // Wait blocks the constructor until the locales are loaded, so the list is filled and
        // sorted before any caller reads it.
        Task.Run(async () =>
        {
            var locales = await TextToSpeech.Default.GetLocalesAsync();
            foreach (var locale in locales)
            {
                // Only locales whose language starts with nl, ru or en, the phrase-table keys, get
                // a speaker.
                if (speechTexts.ContainsKey(locale.Language[..2]))
                {
                    Add(new Speaker(locale));
                }
            }
            Sort((a, b) => a.ToString().CompareTo(b.ToString()));
        }).Wait();
    }
    public Speaker Current
    {
        get
        {
            // On an empty list this indexer throws.
            return this[currentSpeaker];
        }
    }
    public void SelectSpeaker(int idx)
    {
        currentSpeaker = idx;
    }
    public string GetSpeechText(int count, int highscore)
    {
        string lang = this[currentSpeaker].LanguageCode;
        string[] txts = speechTexts[lang];
        // Random.Next excludes its upper bound, so with 17 phrases the index falls between 1 and
        // 15.
        int index = (count == 1) ? 0 : rnd.Next(1, txts.Length-1);
        return string.Format(txts[index], count, highscore);
    }

    public string GetScreenText(string key, params object[] args)
    {
        string lang = this[currentSpeaker].LanguageCode;
        // A key missing for the language throws; for English, "CounterBtnN" with 5 gives "Clicked
        // 5 times".
        return string.Format(displayTexts[lang][key], args);
    }
}
