// Stand-in for the AI providers (OpenAI, xAI, Anthropic, Google), which cannot be reached from
// this machine. It is not an AI: a small HTTP server on 127.0.0.1 that answers each provider's
// chat and model-list requests in that provider's format, with a reply that tells what it
// received (provider, model, number of messages, the last prompt, whether context and web search
// came with it). A key that starts with "bad" is refused as the provider would refuse it.
// Paths: /openai/v1/..., /xai/v1/..., /anthropic/v1/..., /gemini/v1beta/...
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace AiProviderStandIn
{
    public class AiProviderStandInServer : IDisposable
    {
        private readonly HttpListener mListener = new HttpListener();

        public AiProviderStandInServer(int port)
        {
            mListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            mListener.Start();
            new Thread(Serve) { IsBackground = true, Name = "AI stand-in" }.Start();
        }

        public void Dispose()
        {
            mListener.Close();
        }

        private void Serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = mListener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                var (status, reply) = Answer(context.Request, body);
                byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static (int, JObject) Answer(HttpListenerRequest request, string body)
        {
            string path = request.Url.AbsolutePath;
            string provider = path.Split('/')[1];
            JObject json = (body.Length > 0) ? JObject.Parse(body) : new JObject();
            // Anthropic's library sends the key as a bearer token, the API also takes x-api-key.
            string key = (provider == "gemini") ? (request.Headers["x-goog-api-key"] ?? request.QueryString["key"])
                : request.Headers["x-api-key"] ?? request.Headers["Authorization"]?.Replace("Bearer ", "");
            // The real services check a key against an account. Here, any key that is present and
            // does not start with bad is accepted, even an empty one.
            if ((key == null) || key.StartsWith("bad"))
            {
                return (401, Error(provider, "The API key was refused."));
            }

            if (path.EndsWith("/models"))
            {
                // The two model names are fixed and built from the provider segment of the path,
                // unlike the real lists of actual models.
                string[] models = { provider + "-stand-in-small", provider + "-stand-in-large" };
                if (provider == "anthropic")
                {
                    return (200, new JObject(new JProperty("data", new JArray(models.Select(m => new JObject(new JProperty("type", "model"), new JProperty("id", m), new JProperty("display_name", m), new JProperty("created_at", "2025-01-01T00:00:00Z"))))),
                        new JProperty("has_more", false), new JProperty("first_id", models[0]), new JProperty("last_id", models[1])));
                }
                if (provider == "gemini")
                {
                    return (200, new JObject(new JProperty("models", new JArray(models.Select(m => new JObject(new JProperty("name", "models/" + m), new JProperty("supportedGenerationMethods", new JArray("generateContent"))))))));
                }
                return (200, new JObject(new JProperty("object", "list"), new JProperty("data", new JArray(models.Select(m => new JObject(new JProperty("id", m), new JProperty("object", "model"), new JProperty("created", 0), new JProperty("owned_by", provider)))))));
            }

            if (provider == "anthropic")
            {
                var messages = (JArray)json["messages"];
                string reply = Reply("Claude", (string)json["model"], messages.Count, Text(messages.Last["content"]), json["system"] != null, json["tools"] != null);
                // Token usage is fixed at 1 in and 1 out whatever the request, where the real
                // service reports actual counts.
                return (200, new JObject(new JProperty("id", "msg_1"), new JProperty("type", "message"), new JProperty("role", "assistant"), new JProperty("model", json["model"]),
                    new JProperty("content", new JArray(new JObject(new JProperty("type", "text"), new JProperty("text", reply)))),
                    new JProperty("stop_reason", "end_turn"), new JProperty("stop_sequence", null), new JProperty("usage", new JObject(new JProperty("input_tokens", 1), new JProperty("output_tokens", 1)))));
            }
            if (provider == "gemini")
            {
                var contents = (JArray)json["contents"];
                string model = path.Split('/').Last().Split(':')[0];
                string reply = Reply("Gemini", model, contents.Count, Text(contents.Last["parts"]), json["systemInstruction"] != null, json["tools"] != null);
                return (200, new JObject(new JProperty("candidates", new JArray(new JObject(new JProperty("content", new JObject(new JProperty("role", "model"), new JProperty("parts", new JArray(new JObject(new JProperty("text", reply)))))), new JProperty("finishReason", "STOP"))))));
            }
            // OpenAI's Responses API, which xAI serves too.
            var input = (JArray)json["input"];
            // Any other path is answered as a Responses request, whatever its provider segment,
            // where a real service would reject an unknown path. The tools entry is only checked
            // for presence, and no search is run.
            string answer = Reply((provider == "xai") ? "Grok" : "ChatGPT", (string)json["model"], input.Count, Text(input.Last["content"]), json["instructions"] != null, json["tools"] != null);
            return (200, new JObject(new JProperty("id", "resp_1"), new JProperty("object", "response"), new JProperty("created_at", 0), new JProperty("status", "completed"), new JProperty("model", json["model"]),
                new JProperty("output", new JArray(new JObject(new JProperty("type", "message"), new JProperty("id", "msg_1"), new JProperty("status", "completed"), new JProperty("role", "assistant"),
                    new JProperty("content", new JArray(new JObject(new JProperty("type", "output_text"), new JProperty("text", answer), new JProperty("annotations", new JArray()))))))),
                new JProperty("parallel_tool_calls", true), new JProperty("tool_choice", "auto"), new JProperty("tools", new JArray())));
        }

        private static string Reply(string provider, string model, int messageCount, string lastPrompt, bool context, bool webSearch)
        {
            return provider + " stand-in, model " + model + ": " + messageCount + " message(s), last \"" + lastPrompt + "\", context " + (context ? "shared" : "none") + ", web search " + (webSearch ? "on" : "off");
        }

        // The text of a message's content: a string, or the text parts of a list of parts.
        private static string Text(JToken content)
        {
            return (content.Type == JTokenType.String) ? (string)content : string.Concat(content.Select(part => (string)part["text"]));
        }

        private static JObject Error(string provider, string message)
        {
            if (provider == "anthropic")
            {
                return new JObject(new JProperty("type", "error"), new JProperty("error", new JObject(new JProperty("type", "authentication_error"), new JProperty("message", message))));
            }
            if (provider == "gemini")
            {
                return new JObject(new JProperty("error", new JObject(new JProperty("code", 401), new JProperty("message", message), new JProperty("status", "UNAUTHENTICATED"))));
            }
            return new JObject(new JProperty("error", new JObject(new JProperty("message", message), new JProperty("type", "invalid_request_error"), new JProperty("code", "invalid_api_key"))));
        }
    }
}
