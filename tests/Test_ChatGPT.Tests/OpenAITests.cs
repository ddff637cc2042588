/*
 * Runs cOpenAIChat and cOpenAITranscriber against an HttpListener on a free loopback port that
 * imitates the OpenAI endpoints. The constructor points OPENAI_BASE_URL and OPENAI_API_KEY at it
 * and records the chat events into shared lists and counters. Each test starts Serve on the thread
 * pool to accept one request, drives the client, waits for the reply to finish, and then awaits
 * Serve, which surfaces both the captured request body and any assertion that failed inside Serve.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Test_ChatGPT;
using Xunit;

// cOpenAIChat and cOpenAITranscriber against a loopback HttpListener that plays the OpenAI API.
public class OpenAITests : IDisposable
{
    HttpListener listener = new HttpListener();
    cOpenAIChat chat = new cOpenAIChat("gpt-4o-mini");
    List<string> pieces = new List<string>();
    List<Exception> errors = new List<Exception>();
    /// <summary>
    /// Each WaitOne consumes one Set, so a second wait blocks until the second reply has finished.
    /// </summary>
    AutoResetEvent finished = new AutoResetEvent(false);
    /// <summary>
    /// Counts OnFinishedReply so that tests can check one finish per SendMsg.
    /// </summary>
    int finishes;

    public OpenAITests()
    {
        // Port 0 makes the system choose a free port, which is read back and then used for the
        // listener's prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        // HttpListener prefixes must end in a slash; Post trims it again before adding the path.
        string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/v1/";
        probe.Stop();
        listener.Prefixes.Add(url);
        listener.Start();
        Environment.SetEnvironmentVariable("OPENAI_BASE_URL", url);
        Environment.SetEnvironmentVariable("OPENAI_API_KEY", "test-key");
        chat.OnReceivedText += (s, text) => pieces.Add(text);
        chat.OnError += (s, ex) => errors.Add(ex);
        chat.OnFinishedReply += (s, e) => { finishes++; finished.Set(); };
    }

    public void Dispose()
    {
        listener.Close();
    }

    // Takes one request, checks its path and key, lets answer reply, and returns the body.
    Task<string> Serve(string path, Action<HttpListenerResponse> answer)
    {
        return Task.Run(() =>
        {
            // Blocks until the client's request arrives, so each Serve answers exactly one
            // request.
            var ctx = listener.GetContext();
            Assert.Equal(path, ctx.Request.Url.AbsolutePath);
            Assert.Equal("Bearer test-key", ctx.Request.Headers["Authorization"]);
            // Code page 28591 is a single-byte encoding, so each body byte becomes one char; this
            // lets the transcriber test find the file's raw bytes in the body.
            string body = new StreamReader(ctx.Request.InputStream, System.Text.Encoding.GetEncoding(28591)).ReadToEnd();
            answer(ctx.Response);
            // Closing the response ends the stream the client reads, including the chunked one.
            ctx.Response.Close();
            return body;
        });
    }

    static void Write(HttpListenerResponse resp, string text)
    {
        byte[] b = System.Text.Encoding.UTF8.GetBytes(text);
        resp.OutputStream.Write(b, 0, b.Length);
        // Flushing sends each event at once, so the client can receive the pieces while the
        // response is still open.
        resp.OutputStream.Flush();
    }

    /// <summary>
    /// Stream("Fine") writes data: {"choices":[{"delta":{"content":"Fine"}}]}, a blank line, and
    /// then data: [DONE].
    /// </summary>
    static Action<HttpListenerResponse> Stream(params string[] texts)
    {
        return resp =>
        {
            // Chunked sending needs no Content-Length, so the events can be written one after
            // another.
            resp.SendChunked = true;
            foreach ( var text in texts )
                Write(resp, "data: " + JsonConvert.SerializeObject(new { choices = new[] { new { delta = new { content = text } } } }) + "\n\n");
            Write(resp, "data: [DONE]\n\n");
        };
    }

    [Fact]
    public async Task Chat_StreamsThePiecesInOrderAndKeepsTheConversation()
    {
        var first = Serve("/v1/chat/completions", Stream("Fine", ", thanks."));
        chat.SendMsg("How good is ObvaNex?");
        Assert.True(finished.WaitOne(10000));
        // Finishing the first exchange before starting the second Serve keeps one request per
        // Serve.
        await first;
        var second = Serve("/v1/chat/completions", Stream("Cheap."));
        chat.SendMsg("And its price?");
        Assert.True(finished.WaitOne(10000));

        Assert.Equal(new[] { "Fine", ", thanks.", "Cheap." }, pieces);
        Assert.Equal(2, finishes);
        Assert.Empty(errors);
        // The second request must carry the first exchange, with the two streamed pieces joined
        // into "Fine, thanks.".
        var request = JObject.Parse(await second);
        Assert.Equal("gpt-4o-mini", (string)request["model"]);
        Assert.True((bool)request["stream"]);
        Assert.Equal(new[] { "user:How good is ObvaNex?", "assistant:Fine, thanks.", "user:And its price?" },
            request["messages"].Select(m => m["role"] + ":" + m["content"]));
    }

    [Fact]
    public async Task Chat_RefusedKeyRaisesErrorThenFinishes()
    {
        // The 401 makes Post throw with the status and the body, which SendMsg reports through
        // OnError.
        var server = Serve("/v1/chat/completions", resp => { resp.StatusCode = 401; Write(resp, "{\"error\":{\"message\":\"Incorrect API key\"}}"); });
        chat.SendMsg("Hi");
        Assert.True(finished.WaitOne(10000));

        await server;
        var error = Assert.IsType<HttpRequestException>(Assert.Single(errors));
        Assert.Contains("401", error.Message);
        Assert.Contains("Incorrect API key", error.Message);
        Assert.Empty(pieces);
        Assert.Equal(1, finishes);
    }

    [Fact]
    public async Task Chat_CancelEndsTheReplyWithoutError()
    {
        var release = new ManualResetEvent(false);
        var server = Serve("/v1/chat/completions", resp =>
        {
            resp.SendChunked = true;
            Write(resp, "data: {\"choices\":[{\"delta\":{\"content\":\"First\"}}]}\n\n");
            // Keeps the response open without [DONE], so the client's next read waits.
            release.WaitOne(10000);
        });
        var received = new ManualResetEvent(false);
        // Runs after the constructor's handler, so "First" is already recorded in pieces once this
        // is set.
        chat.OnReceivedText += (s, text) => received.Set();
        chat.SendMsg("Hi");
        Assert.True(received.WaitOne(10000));
        // The server still holds the stream open: only Cancel can end the reply now.
        chat.Cancel();
        // Cancel disposes the response, the pending read fails, the error is dropped, and the
        // finish is raised.
        Assert.True(finished.WaitOne(5000));
        // Lets Serve return, so the await below ends.
        release.Set();
        await server;

        Assert.Equal(new[] { "First" }, pieces);
        Assert.Empty(errors);
        Assert.Equal(1, finishes);
    }

    [Fact]
    public async Task Transcriber_PostsTheMP3AndReturnsTheText()
    {
        string path = Path.GetTempFileName();
        // These bytes must reach the server unchanged in the multipart body, as the last assertion
        // checks.
        File.WriteAllBytes(path, new byte[] { 0xFF, 0xFB, 0x90, 0x64, 0x00, 0x01, 0x80 });
        var server = Serve("/v1/audio/transcriptions", resp => Write(resp, "{\"text\":\"what time is it\"}"));

        Assert.Equal("what time is it", new cOpenAITranscriber().TranscribeMP3File(path));
        string body = await server;
        // The part named model must hold whisper-1; the blank line separates that part's headers
        // from its content.
        Assert.Contains("name=model\r\n\r\nwhisper-1", body);
        Assert.Contains("\xFF\xFB\x90\x64\x00\x01\x80", body);
    }

    [Fact]
    public async Task Transcriber_HttpFailureThrows()
    {
        string path = Path.GetTempFileName();
        // The request still goes out with an empty file; the 500 becomes the exception
        // TranscribeMP3File throws.
        var server = Serve("/v1/audio/transcriptions", resp => { resp.StatusCode = 500; Write(resp, "{\"error\":{\"message\":\"Server down\"}}"); });

        var error = Assert.Throws<HttpRequestException>(() => new cOpenAITranscriber().TranscribeMP3File(path));
        Assert.Contains("500", error.Message);
        // Awaiting last still reports any assertion that failed inside Serve.
        await server;
    }
}
