// Stands in for the game's server. No game logic: it listens on 127.0.0.1, sends every connection
// the frames of a script file, and prints every frame it receives. A frame is what the client's
// CmdModel reads and writes: 1 byte cmd, 4-byte big-endian payload length, payload.
//
// Usage: GameServer <port> <script>   (port 0 picks a free one; the chosen port is printed)
//
// Script: one frame per line, "<cmd> [payload tokens...]", # starts a comment, blank lines are
// skipped. cmd is a number from -128 to 255 (sent as its low byte). A payload token is hex bytes
// ("0A", "01ff 02") or a double-quoted string, written as the client reads strings: a 2-byte
// big-endian length, then the UTF-8 bytes.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

if (args.Length < 2 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: GameServer <port> <script>");
    return 2;
}

List<byte[]> frames;
try
{
    frames = ReadScript(args[1]);
}
catch (Exception ex) when (ex is IOException or FormatException)
{
    Console.Error.WriteLine($"script {args[1]}: {ex.Message}");
    return 2;
}

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"listening on 127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}, {frames.Count} frame(s) to send");

while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client, frames));
}

static async Task Serve(TcpClient client, List<byte[]> frames)
{
    string peer = client.Client.RemoteEndPoint?.ToString() ?? "?";
    Console.WriteLine($"[{peer}] connected");
    try
    {
        using (client)
        {
            NetworkStream stream = client.GetStream();
            foreach (byte[] frame in frames)
            {
                await stream.WriteAsync(frame);
                Console.WriteLine($"[{peer}] sent {Describe(frame[0], frame.AsSpan(5))}");
            }
            byte[] header = new byte[5];
            while (await ReadFull(stream, header))
            {
                int length = BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(1));
                if (length < 0)
                {
                    Console.WriteLine($"[{peer}] bad frame length {length}, closing");
                    break;
                }
                byte[] payload = new byte[length];
                if (!await ReadFull(stream, payload)) break;
                Console.WriteLine($"[{peer}] received {Describe(header[0], payload)}");
            }
        }
    }
    catch (Exception ex) when (ex is IOException or SocketException)
    {
        Console.WriteLine($"[{peer}] {ex.Message}");
    }
    Console.WriteLine($"[{peer}] disconnected");
}

static async Task<bool> ReadFull(NetworkStream stream, byte[] buffer)
{
    try
    {
        await stream.ReadExactlyAsync(buffer);
        return true;
    }
    catch (EndOfStreamException)
    {
        return false;
    }
}

static string Describe(byte cmd, ReadOnlySpan<byte> payload) =>
    $"cmd={(sbyte)cmd} len={payload.Length}" + (payload.IsEmpty ? "" : " " + Convert.ToHexString(payload));

static List<byte[]> ReadScript(string path)
{
    var frames = new List<byte[]>();
    int lineNo = 0;
    foreach (string rawLine in File.ReadLines(path))
    {
        lineNo++;
        string line = rawLine;
        int commentStart = CommentStart(line);
        if (commentStart >= 0) line = line.Substring(0, commentStart);
        var tokens = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").ToList();
        if (tokens.Count == 0) continue;
        if (!int.TryParse(tokens[0].Value, out int cmd) || cmd < -128 || cmd > 255)
            throw new FormatException($"line {lineNo}: cmd must be a number from -128 to 255");
        var payload = new List<byte>();
        foreach (Match token in tokens.Skip(1))
        {
            if (token.Groups[1].Success)
            {
                byte[] text = Encoding.UTF8.GetBytes(token.Groups[1].Value);
                payload.Add((byte)(text.Length >> 8));
                payload.Add((byte)text.Length);
                payload.AddRange(text);
            }
            else
            {
                try { payload.AddRange(Convert.FromHexString(token.Value)); }
                catch (FormatException) { throw new FormatException($"line {lineNo}: '{token.Value}' is not hex bytes"); }
            }
        }
        byte[] frame = new byte[5 + payload.Count];
        frame[0] = (byte)cmd;
        BinaryPrimitives.WriteInt32BigEndian(frame.AsSpan(1), payload.Count);
        payload.CopyTo(frame, 5);
        frames.Add(frame);
    }
    return frames;
}

// A # inside a quoted string is text, not a comment.
static int CommentStart(string line)
{
    bool quoted = false;
    for (int i = 0; i < line.Length; i++)
    {
        if (line[i] == '"') quoted = !quoted;
        else if (line[i] == '#' && !quoted) return i;
    }
    return -1;
}
