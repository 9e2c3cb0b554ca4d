using System.Collections.Concurrent;
using GameHost;

// Example host: dotnet run --project examples/GameHost -- --conductor ws://127.0.0.1:7777/client --username Alice [--game DIR] [--steam-id N]
string Option(string name, string fallback) =>
    Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;

var username = Option("--username", "Player");
var game = Option("--game", Path.Combine(Path.GetTempPath(), "diomedes-game-" + username));
Host.Boot(game, Option("--conductor", "ws://127.0.0.1:7777/client"), username, ulong.Parse(Option("--steam-id", "76561190000000001")));

// The player's commands come one a line from standard input and run between frames.
var commands = new BlockingCollection<string>();
new Thread(() =>
{
    while (Console.ReadLine() is { } line) commands.Add(line);
    commands.Add("quit");
}) { IsBackground = true }.Start();

while (true)
{
    Host.RunUntil(() => commands.Count > 0, float.MaxValue);
    if (!Host.Execute(commands.Take())) break;
}
