// Stand-in for the missing part of the Proyecto26 REST library (RestClient): real HTTP through
// System.Net.Http, bodies and answers as JSON through Newtonsoft.Json, failures as the game's
// RequestException. The request runs as a task; its outcome comes back on the game's frame loop
// through the library's own StaticCoroutine, never within the frame that asked.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RSG;

namespace Proyecto26
{
    public static class RestClient
    {
        static readonly HttpClient http = new HttpClient();

        static Dictionary<string, string> defaultRequestHeaders = new Dictionary<string, string>();

        // Sent with every request from then on.
        public static Dictionary<string, string> DefaultRequestHeaders
        {
            get
            {
                if (defaultRequestHeaders == null)
                    defaultRequestHeaders = new Dictionary<string, string>();
                return defaultRequestHeaders;
            }
            set { defaultRequestHeaders = value; }
        }

        // Stand-in only: the requests whose answer has not been delivered yet (the start waits
        // for them before it reads the next line).
        public static int Pending { get; private set; }

        public static IPromise<T> Get<T>(string url) { return Request<T>(HttpMethod.Get, url, null, parse<T>); }

        public static IPromise<T[]> GetArray<T>(string url) { return Request<T[]>(HttpMethod.Get, url, null, parse<T[]>); }

        public static IPromise<T> Post<T>(string url, object body) { return Request<T>(HttpMethod.Post, url, body, parse<T>); }

        public static IPromise<T> Put<T>(string url, object body) { return Request<T>(HttpMethod.Put, url, body, parse<T>); }

        public static IPromise<ResponseHelper> Put(string url, object body) { return Request<ResponseHelper>(HttpMethod.Put, url, body, r => r); }

        public static IPromise<ResponseHelper> Delete(string url) { return Request<ResponseHelper>(HttpMethod.Delete, url, null, r => r); }

        static T parse<T>(ResponseHelper response) { return JsonConvert.DeserializeObject<T>(response.Text); }

        static IPromise<T> Request<T>(HttpMethod method, string url, object body, Func<ResponseHelper, T> read)
        {
            var promise = new Promise<T>();
            var request = new HttpRequestMessage(method, url);
            foreach (var header in DefaultRequestHeaders)
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            if (body != null)
            {
                // A body that is already text (JSON the game made itself) goes as it is.
                var json = body as string ?? JsonConvert.SerializeObject(body);
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            Pending++;
            var sending = Task.Run(() => send(request));
            StaticCoroutine.StartCoroutine(deliver(sending, promise, read));
            return promise;
        }

        // Runs off the frame loop: the exchange itself, with the answer read whole.
        static async Task<ResponseHelper> send(HttpRequestMessage request)
        {
            using (request)
            using (var response = await http.SendAsync(request).ConfigureAwait(false))
            {
                var data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                var helper = new ResponseHelper
                {
                    StatusCode = (long)response.StatusCode,
                    Data = data,
                    Text = Encoding.UTF8.GetString(data)
                };
                foreach (var header in response.Headers.Concat(response.Content.Headers))
                    helper.Headers[header.Key] = string.Join(", ", header.Value);
                if (!response.IsSuccessStatusCode)
                    helper.Error = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                return helper;
            }
        }

        // Runs on the frame loop: waits for the exchange, then settles the promise.
        static IEnumerator deliver<T>(Task<ResponseHelper> sending, Promise<T> promise, Func<ResponseHelper, T> read)
        {
            do
            {
                yield return null;
            }
            while (!sending.IsCompleted);
            Pending--;

            if (sending.IsFaulted || sending.IsCanceled)
            {
                var cause = sending.Exception?.GetBaseException();
                var message = cause?.Message ?? "The request was cancelled or timed out.";
                promise.Reject(new RequestException(message, false, true, 0));
                yield break;
            }
            var response = sending.Result;
            if (response.Error != null)
            {
                promise.Reject(new RequestException(response.Error, true, false, response.StatusCode) { ServerMessage = response.Text });
                yield break;
            }
            T value;
            try
            {
                value = read(response);
            }
            catch (Exception e)
            {
                promise.Reject(new RequestException("The answer could not be read: " + e.Message, false, false, response.StatusCode) { ServerMessage = response.Text });
                yield break;
            }
            promise.Resolve(value);
        }
    }
}
