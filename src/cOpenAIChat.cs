/*
 * Keeps one conversation with an OpenAI chat model. SendMsg adds the user's message, posts the
 * whole history with streaming on, raises OnReceivedText for each text piece of the server-sent
 * events, and then stores the joined reply as an assistant message. Post is the shared HTTP step,
 * also used by cOpenAITranscriber, and reads its base URL and key from environment variables on
 * each call. Cancel signals the token of the latest SendMsg, and OnFinishedReply closes each
 * SendMsg, including after a caught error or a cancellation.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Test_ChatGPT
{
    public delegate void ReceivedTextHandler(object Sender, string Text);
    public delegate void ErrorHandler(object sender, Exception Ex);

    // A conversation with an OpenAI chat model through the streamed Chat Completions API.
    public class cOpenAIChat
    {
        static HttpClient http = new HttpClient();

        public event ReceivedTextHandler OnReceivedText;
        public event EventHandler OnFinishedReply;
        public event ErrorHandler OnError;

        string model;
        /// <summary>
        /// Anonymous objects that serialize as {role, content}; the list only grows, and the full
        /// history is resent with each request.
        /// </summary>
        List<object> messages = new List<object>();
        CancellationTokenSource cts;

        public cOpenAIChat(string model)
        {
            this.model = model;
        }

        // POSTs to {OPENAI_BASE_URL}/path with OPENAI_API_KEY as bearer token; a reply that is not
        // a success throws with its status and body.
        internal static async Task<HttpResponseMessage> Post(string path, HttpContent content, CancellationToken ct)
        {
            string baseUrl = Environment.GetEnvironmentVariable("OPENAI_BASE_URL");
            if ( string.IsNullOrEmpty(baseUrl) ) baseUrl = "https://api.openai.com/v1";
            var req = new HttpRequestMessage(HttpMethod.Post, baseUrl.TrimEnd('/') + "/" + path) { Content = content };
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Environment.GetEnvironmentVariable("OPENAI_API_KEY"));
            // ResponseHeadersRead returns once the headers arrive, so the body can be read while
            // it streams; the caller disposes the response.
            var resp = await http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct);
            if ( !resp.IsSuccessStatusCode )
                throw new HttpRequestException(path + ": " + (int)resp.StatusCode + " " + resp.ReasonPhrase + ": " + await resp.Content.ReadAsStringAsync());
            return resp;
        }

        // Returns while the reply streams; the events are raised on the calling thread's context.
        public async void SendMsg(string msg)
        {
            messages.Add(new { role = "user", content = msg });
            var reply = new StringBuilder();
            // The local copy keeps this call checking its own token even after a later SendMsg
            // replaces cts.
            var cancel = cts = new CancellationTokenSource();
            try
            {
                string body = JsonConvert.SerializeObject(new { model, messages, stream = true });
                // Disposing the response on cancellation ends a ReadLineAsync that waits on a
                // silent stream; the resulting exception is dropped below.
                using ( var resp = await Post("chat/completions", new StringContent(body, Encoding.UTF8, "application/json"), cancel.Token) )
                using ( cancel.Token.Register(resp.Dispose) )
                using ( var sr = new StreamReader(await resp.Content.ReadAsStreamAsync()) )
                {
                    string line;
                    while ( (line = await sr.ReadLineAsync()) != null && !cancel.IsCancellationRequested )
                    {
                        // Skips the blank lines that separate events and any line that is not a
                        // data field.
                        if ( !line.StartsWith("data:") ) continue;
                        string data = line.Substring(5).Trim();
                        if ( data == "[DONE]" ) break;
                        // For data {"choices":[{"delta":{"content":"Fine"}}]} this gives "Fine"; a
                        // delta without content gives null and is skipped.
                        string text = (string)JObject.Parse(data)["choices"][0]["delta"]["content"];
                        if ( string.IsNullOrEmpty(text) ) continue;
                        reply.Append(text);
                        OnReceivedText?.Invoke(this, text);
                    }
                }
            }
            catch ( Exception ex )
            {
                if ( !cancel.IsCancellationRequested ) OnError?.Invoke(this, ex);
            }
            // A partial reply is kept after an error or a cancellation; an empty one adds nothing,
            // so two user messages can follow each other.
            if ( reply.Length > 0 ) messages.Add(new { role = "assistant", content = reply.ToString() });
            OnFinishedReply?.Invoke(this, EventArgs.Empty);
        }

        public void Cancel()
        {
            // Does nothing before the first SendMsg.
            cts?.Cancel();
        }
    }
}
