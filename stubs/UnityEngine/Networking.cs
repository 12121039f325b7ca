// Stand-in for Unity (UnityEngine.Networking): UnityWebRequest over System.Net.Http.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text = "";
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public override bool isDone { get { return task.IsCompleted; } }
    }

    public class UnityWebRequest
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        static readonly HttpClient client = new HttpClient();
        HttpRequestMessage request;
        public Result result = Result.InProgress;
        public string error;
        public DownloadHandler downloadHandler = new DownloadHandler();

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { request = new HttpRequestMessage(HttpMethod.Get, uri) };
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            HttpRequestMessage m = new HttpRequestMessage(HttpMethod.Post, uri);
            m.Content = new StringContent(postData, Encoding.UTF8, contentType);
            return new UnityWebRequest { request = m };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // The request starts here and result, error and text are set when the HttpClient task
            // finishes, on whichever thread it continues on, whereas Unity fills them in on the
            // main thread between frames.
            return new UnityWebRequestAsyncOperation { task = send() };
        }

        async Task send()
        {
            try
            {
                HttpResponseMessage r = await client.SendAsync(request);
                downloadHandler.text = await r.Content.ReadAsStringAsync();
                result = r.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (!r.IsSuccessStatusCode) error = "HTTP/1.1 " + (int)r.StatusCode + " " + r.ReasonPhrase;
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host: " + e.Message;
            }
        }
    }
}
