// Stand-in for the Diomedes conductor (a game's server, not rebuilt): parses the options, starts the server on 127.0.0.1
// and reads the operator's commands from standard input: send <client|all> <PacketType> <json fields>
using Conductor;
using Diomedes.Shared.Data.User;

var options = new ConductorOptions();
var port = 7777;
for (var i = 0; i < args.Length; i++)
{
    string Value() => i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : throw new ArgumentException($"{args[i]} needs a value");
    switch (args[i])
    {
        case "--port": port = int.Parse(Value()); break;
        case "--version": options.Version = Value(); break;
        case "--discord-client-id": options.DiscordClientID = Value(); break;
        case "--refuse-guests":
            options.RefuseGuests = i + 1 < args.Length && !args[i + 1].StartsWith("--")
                ? Enum.Parse<LoginFailReason>(args[++i], true)
                : LoginFailReason.IsGuest;
            break;
        default:
            Console.Error.WriteLine("usage: Conductor [--port N] [--version V] [--discord-client-id ID] [--refuse-guests [REASON]]");
            return 1;
    }
}

await using var server = new ConductorServer(options);
await server.StartAsync(port);
Console.WriteLine($"Conductor stand-in listening on {server.Url}");
while (Console.ReadLine() is { } line)
{
    var parts = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    if (parts.Length == 0)
        continue;
    try
    {
        if (parts[0] != "send" || parts.Length < 3)
            throw new ArgumentException("usage: send <client|all> <PacketType> <json fields>");
        server.Send(parts[1], ConductorServer.CreatePacket(parts[2], parts.Length > 3 ? parts[3] : "{}"));
    }
    catch (Exception e)
    {
        Console.WriteLine($"error: {e.Message}");
    }
}
await Task.Delay(Timeout.Infinite); // standard input closed: keep serving until killed
return 0;
