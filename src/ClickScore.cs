/*
 * Holds one high score with its holder and UTC time, and reads it from JSON through
 * System.Text.Json.
 */
using System.Text.Json;

namespace ClickChampion;

public class ClickScore
{
    public DateTime When { get; set; } = DateTime.UtcNow;
    public string Who { get; set; } = string.Empty;

    public ClickScore()
    {
    }
    public int HighScore { get; set; }

    public static ClickScore? FromJson(string json)
    {
        return JsonSerializer.Deserialize<ClickScore>(json);
    }
}
