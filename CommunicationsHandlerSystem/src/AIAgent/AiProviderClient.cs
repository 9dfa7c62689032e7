using System;
using System.ClientModel;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Anthropic;
using Anthropic.Models.Messages;
using Common_DataTypes;
using Google.GenAI;
using Google.GenAI.Types;
using OpenAI.Models;
using OpenAI.Responses;
using Content = Google.GenAI.Types.Content;
using Tool = Google.GenAI.Types.Tool;

// The Responses API, which ChatGPT's and Grok's web search need, is marked for evaluation in
// OpenAI's library.
#pragma warning disable OPENAI001

namespace AIAgent
{
    /// <summary>
    /// Talks to an AI provider's own API through the provider's client library: OpenAI's for
    /// ChatGPT and for Grok (xAI serves the same API), Anthropic's for Claude, Google's for Gemini.
    /// </summary>
    public class AiProviderClient
    {
        /// <summary>
        /// These are used only when the config has no "AiBaseAddress." entry for the provider. The
        /// key is the enum value's name.
        /// </summary>
        private static readonly Dictionary<AiAgentProvider, string> DefaultBaseAddresses = new Dictionary<AiAgentProvider, string>()
        {
            { AiAgentProvider.ChatGPT, "https://api.openai.com/v1" },
            { AiAgentProvider.Grok, "https://api.x.ai/v1" },
            { AiAgentProvider.Claude, "https://api.anthropic.com" },
            { AiAgentProvider.Gemini, "https://generativelanguage.googleapis.com" }
        };

        public AiProviderClient(AiAgentProvider provider, string apiKey, string model)
        {
            Provider = provider;
            ApiKey = apiKey;
            Model = model;
        }

        public AiAgentProvider Provider { get; }

        public string ApiKey { get; }

        public string Model { get; }

        /// <summary>
        /// The provider's own address, unless the program's config names another under
        /// "AiBaseAddress.Provider", such as a stand-in on this machine.
        /// </summary>
        public string BaseAddress => ConfigurationManager.AppSettings["AiBaseAddress." + Provider] ?? DefaultBaseAddresses[Provider];

        /// <summary>
        /// The provider's reply to the conversation, whose last message is the prompt; context,
        /// when given, goes as the system instructions.
        /// </summary>
        public async Task<string> SendAsync(IList<AiConversationMessage> conversation, string context, bool webSearch, CancellationToken cancellationToken)
        {
            // ChatGPT and Grok both fall to the default branch, as does any other provider value,
            // and go through OpenAI's Responses API at their own address.
            switch (Provider)
            {
                case AiAgentProvider.Claude:
                    // A new client is built on every call, so a change to the config address takes
                    // effect on the next send.
                    var anthropic = new AnthropicClient() { ApiKey = ApiKey, BaseUrl = BaseAddress };
                    // Every role other than "assistant" is sent as a user message. MaxTokens caps
                    // the length of the reply, and Anthropic's API requires it.
                    var request = new MessageCreateParams()
                    {
                        Model = Model,
                        MaxTokens = 4096,
                        Messages = conversation.Select(m => (m.Role == "assistant") ? (MessageParam)new AssistantMessageParam(m.Text) : new UserMessageParam(m.Text)).ToList(),
                        System = (context == null) ? null : (MessageCreateParamsSystem)context,
                        Tools = webSearch ? new List<ToolUnion>() { new WebSearchTool20250305() } : null
                    };
                    Message message = await anthropic.Messages.Create(request, cancellationToken).ConfigureAwait(false);
                    // Only text blocks are kept, joined with no separator. Tool and search blocks
                    // add nothing, so a reply made only of those comes back as "".
                    return string.Concat(message.Content.Select(block => block.TryPickText(out TextBlock text) ? text.Text : ""));
                case AiAgentProvider.Gemini:
                    var gemini = new Client(apiKey: ApiKey, httpOptions: new HttpOptions() { BaseUrl = BaseAddress });
                    var config = new GenerateContentConfig();
                    if (context != null) config.SystemInstruction = new Content() { Parts = new List<Part>() { new Part() { Text = context } } };
                    if (webSearch) config.Tools = new List<Tool>() { new Tool() { GoogleSearch = new GoogleSearch() } };
                    // Gemini names the assistant role "model". Any other role is sent as "user".
                    var contents = conversation.Select(m => new Content() { Role = (m.Role == "assistant") ? "model" : "user", Parts = new List<Part>() { new Part() { Text = m.Text } } }).ToList();
                    GenerateContentResponse response = await gemini.Models.GenerateContentAsync(Model, contents, config, cancellationToken).ConfigureAwait(false);
                    return response.Text;
                default:
                    var responses = new ResponsesClient(new ApiKeyCredential(ApiKey), new ResponsesClientOptions() { Endpoint = new Uri(BaseAddress) });
                    // Assistant turns are sent with an empty annotation array.
                    var options = new CreateResponseOptions(Model, conversation.Select(m => (m.Role == "assistant") ? (ResponseItem)ResponseItem.CreateAssistantMessageItem(m.Text, new ResponseMessageAnnotation[0]) : ResponseItem.CreateUserMessageItem(m.Text)));
                    if (context != null) options.Instructions = context;
                    if (webSearch) options.Tools.Add(ResponseTool.CreateWebSearchTool());
                    ClientResult<ResponseResult> result = await responses.CreateResponseAsync(options, cancellationToken).ConfigureAwait(false);
                    return result.Value.GetOutputText();
            }
        }

        /// <summary>
        /// The ids of the models the key may use, as the provider lists them.
        /// </summary>
        public async Task<List<string>> ListModelsAsync(CancellationToken cancellationToken)
        {
            var models = new List<string>();
            switch (Provider)
            {
                case AiAgentProvider.Claude:
                    var anthropic = new AnthropicClient() { ApiKey = ApiKey, BaseUrl = BaseAddress };
                    // The loop pages through the list until HasNext is false. Then page becomes
                    // null and the loop ends.
                    for (var page = await anthropic.Models.List(new Anthropic.Models.Models.ModelListParams(), cancellationToken).ConfigureAwait(false); page != null;
                         page = page.HasNext() ? await page.Next(cancellationToken).ConfigureAwait(false) : null)
                    {
                        models.AddRange(page.Items.Select(model => model.ID));
                    }
                    break;
                case AiAgentProvider.Gemini:
                    var gemini = new Client(apiKey: ApiKey, httpOptions: new HttpOptions() { BaseUrl = BaseAddress });
                    await foreach (Google.GenAI.Types.Model model in (await gemini.Models.ListAsync(new ListModelsConfig(), cancellationToken).ConfigureAwait(false)).WithCancellation(cancellationToken))
                    {
                        // Gemini gives names as "models/<id>". Removing that text leaves the bare
                        // id that SendAsync takes, but Replace removes every occurrence, not only
                        // a leading one.
                        models.Add(model.Name.Replace("models/", ""));
                    }
                    break;
                default:
                    var openAi = new OpenAIModelClient(new ApiKeyCredential(ApiKey), new OpenAI.OpenAIClientOptions() { Endpoint = new Uri(BaseAddress) });
                    // This is one call with no paging.
                    models.AddRange((await openAi.GetModelsAsync(cancellationToken).ConfigureAwait(false)).Value.Select(model => model.Id));
                    break;
            }
            return models;
        }
    }
}
