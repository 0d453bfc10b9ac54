// Stand-in for the enterprise browser, a host program that this project cannot hold. It prints
// its command line, serves the native messaging pipe, prints each length-prefixed JSON frame it
// reads, answers a ClientHelloRequest with a BrowserHelloResponse, and on ExitBrowser closes the
// pipe and exits.
using System.IO.Pipes;
using System.Text;
using System.Text.Json.Nodes;

const int ClientHelloRequest = 0, ExitBrowser = 5, BrowserHelloResponse = 4;

Console.WriteLine("ObrotroEnterpriseBrowser started: " + string.Join(" ", args));

// The client adds the session id that Mono gives it, which is 0 on Linux.
using var pipe = new NamedPipeServerStream("Galretia-NMH-77D05AFD-4E48-4B77-A681-861374026AC9-0", PipeDirection.InOut);
pipe.WaitForConnection();
while (ReadFrame(pipe) is string frame)
{
    Console.WriteLine("frame: " + frame);
    JsonNode message = JsonNode.Parse(frame)!;
    int id = (int)message["messageId"]!;
    if (id == ClientHelloRequest)
    {
        // The client lists its versions oldest first; the stand-in speaks the newest.
        JsonNode? newest = message["payload"]?["supportedVersions"]?.AsArray().LastOrDefault();
        var response = new JsonObject
        {
            ["messageId"] = BrowserHelloResponse,
            ["correlationId"] = message["requestId"]?.DeepClone(),
            ["payload"] = new JsonObject { ["negotiatedVersion"] = newest?.DeepClone() }
        };
        WriteFrame(pipe, response.ToJsonString());
    }
    else if (id == ExitBrowser)
    {
        break;
    }
}
Console.WriteLine("ObrotroEnterpriseBrowser exits");

static string? ReadFrame(Stream pipe)
{
    try
    {
        var length = new byte[4];
        pipe.ReadExactly(length);
        var body = new byte[BitConverter.ToInt32(length)];
        pipe.ReadExactly(body);
        return Encoding.UTF8.GetString(body);
    }
    catch (EndOfStreamException)
    {
        return null;
    }
}

static void WriteFrame(Stream pipe, string json)
{
    byte[] body = Encoding.UTF8.GetBytes(json);
    pipe.Write(BitConverter.GetBytes(body.Length));
    pipe.Write(body);
    pipe.Flush();
}
