// Stand-in for the three outside servers that HomeController reaches and that can't be had here:
// the cash server (127.0.0.1:9700) answers a register's code with that register's address, an unknown code with nothing;
// each register (its own 127.0.0.x, port 9089) sends "<yesterday>,<today>\r\n" as soon as it is connected
// (CODE=ADDRESS alone names an address where no register answers);
// the master server (127.0.0.1:9701) answers IndexDates's greeting with ANSWER.
// Usage: dotnet run --project stubs -- master=ANSWER CODE=ADDRESS=YESTERDAY,TODAY ...
using System.Net;
using System.Net.Sockets;
using System.Text;

var addresses = new Dictionary<string, string>();
foreach (var arg in args)
{
    var parts = arg.Split('=');
    if (parts[0] == "master")
    {
        Serve(Listen("127.0.0.1", 9701), true, _ => parts[1]);
    }
    else
    {
        addresses[parts[0]] = parts[1];
        if (parts.Length > 2)
            Serve(Listen(parts[1], 9089), false, _ => parts[2] + "\r\n");
    }
}
Serve(Listen("127.0.0.1", 9700), true, code => addresses.GetValueOrDefault(code.Trim(), ""));
Console.WriteLine("Stand-ins listening.");
await Task.Delay(Timeout.Infinite);

static TcpListener Listen(string address, int port)
{
    var listener = new TcpListener(IPAddress.Parse(address), port);
    listener.Start();
    return listener;
}

static async void Serve(TcpListener listener, bool readsRequest, Func<string, string> answer)
{
    while (true)
    {
        using var client = await listener.AcceptTcpClientAsync();
        try
        {
            var stream = client.GetStream();
            var request = "";
            if (readsRequest)
            {
                var buffer = new byte[1024];
                request = Encoding.ASCII.GetString(buffer, 0, await stream.ReadAsync(buffer));
            }
            await stream.WriteAsync(Encoding.ASCII.GetBytes(answer(request)));
        }
        catch (IOException)
        {
        }
    }
}
