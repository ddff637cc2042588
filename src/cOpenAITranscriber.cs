using Newtonsoft.Json.Linq;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Test_ChatGPT
{
    // Speech to text through the OpenAI transcription API, with the settings of cOpenAIChat.
    public class cOpenAITranscriber
    {
        // Blocks until the text is there; a failed request throws.
        public string TranscribeMP3File(string path)
        {
            var form = new MultipartFormDataContent();
            form.Add(new StringContent("whisper-1"), "model");
            form.Add(new ByteArrayContent(File.ReadAllBytes(path)), "file", Path.GetFileName(path));
            // Runs on the thread pool, so that waiting here does not block a continuation on the UI thread.
            return Task.Run(async () =>
            {
                using ( var resp = await cOpenAIChat.Post("audio/transcriptions", form, CancellationToken.None) )
                    return (string)JObject.Parse(await resp.Content.ReadAsStringAsync())["text"];
            }).GetAwaiter().GetResult();
        }
    }
}
