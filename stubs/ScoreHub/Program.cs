// Stand-in for the score server at scores.example: a SignalR hub at /score, on the address that --urls gives,
// that keeps the high score of this running server and sends it to every client after each click.
using Microsoft.AspNetCore.SignalR;
using System.Text.Json;

ScoreHub.ScoreServer.Build(args).Run();

namespace ScoreHub
{
    public static class ScoreServer
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddSignalR();
            builder.Services.AddSingleton<BestScore>();
            var app = builder.Build();
            app.MapHub<ScoreHub>("/score");
            return app;
        }
    }

    /// <summary>
    /// The highest count, who made it and when (UTC); its JSON is what ClickScore.FromJson reads.
    /// </summary>
    public class BestScore
    {
        public int HighScore { get; set; }
        public string Who { get; set; } = string.Empty;
        public DateTime When { get; set; }
    }

    public class ScoreHub(BestScore best) : Hub
    {
        public async Task AddClick(int count, string who)
        {
            string json;
            lock (best)
            {
                if (count > best.HighScore)
                {
                    best.HighScore = count;
                    best.Who = who;
                    best.When = DateTime.UtcNow;
                }
                json = JsonSerializer.Serialize(best);
            }
            await Clients.All.SendAsync("ReceiveScore", json);
        }
    }
}
