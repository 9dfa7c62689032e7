/*
 * Runs the AI agent window against a local AiProviderStandInServer that answers for every
 * provider. The tests cover prompts and replies, model listing, saving a conversation with the
 * simulator settings, and how bad settings or refused requests are reported. StandInFixture starts
 * one server for the whole class and disposes it after the last test. Each test builds a window
 * bound to fresh settings through Agent, then pushes prompts through Send, which pumps window
 * messages until the reply is in the settings' AiConversation.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using AIAgent;
using AiProviderStandIn;
using Common_DataTypes;
using Xunit;

namespace Tests.AI
{
    public class StandInFixture : IDisposable
    {
        // The port the tests' App.config names for every provider.
        public readonly AiProviderStandInServer Server = new AiProviderStandInServer(18431);

        public void Dispose() => Server.Dispose();
    }

    [Collection("WinForms")]
    public class AiAgentTests : IClassFixture<StandInFixture>
    {
        /// <summary>
        /// Returns the settings as well, because the conversation is read from
        /// settings.AiConversation and tests change options on them between prompts.
        /// </summary>
        private static (AiAgentWindow, CommunicationSimulatorSettings) Agent(AiAgentProvider provider, string key = "key")
        {
            var settings = new CommunicationSimulatorSettings() { AI_Provider = provider, AI_ApiKey = key, AI_Model = "m1" };
            var window = new AiAgentWindow();
            window.BindConversation(settings);
            return (window, settings);
        }

        // The window's own thread carries on with the reply, as the main form's message loop does.
        private static void Send(AiAgentWindow window, string prompt)
        {
            var sending = window.SendPromptAsync(prompt);
            var until = DateTime.Now.AddSeconds(30);
            // Without Application.DoEvents, the continuation queued to this thread's message loop
            // would not run. The task would then stay incomplete until the 30-second limit and the
            // assertion would fail.
            while (!sending.IsCompleted && (DateTime.Now < until))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Assert.True(sending.IsCompleted);
        }

        [Theory]
        [InlineData(AiAgentProvider.ChatGPT)]
        [InlineData(AiAgentProvider.Grok)]
        [InlineData(AiAgentProvider.Claude)]
        [InlineData(AiAgentProvider.Gemini)]
        public void PromptsAndRepliesGoThroughTheProvidersApi(AiAgentProvider provider)
        {
            var (window, settings) = Agent(provider);

            Send(window, "hello");
            // Both options are turned off between prompts, and the expected second reply reports
            // them off. It counts 3 messages: hello, the first reply and again.
            settings.AI_ShareContext = false;
            settings.AI_WebSearch = false;
            Send(window, "again");

            var replies = settings.AiConversation.Messages.Where(m => m.Role == "assistant").Select(m => m.Text).ToList();
            Assert.Equal(provider + " stand-in, model m1: 1 message(s), last \"hello\", context shared, web search on", replies[0]);
            Assert.Equal(provider + " stand-in, model m1: 3 message(s), last \"again\", context none, web search off", replies[1]);
        }

        [Theory]
        [InlineData(AiAgentProvider.ChatGPT, "openai")]
        [InlineData(AiAgentProvider.Grok, "xai")]
        [InlineData(AiAgentProvider.Claude, "anthropic")]
        [InlineData(AiAgentProvider.Gemini, "gemini")]
        public void TheModelEditorOffersTheModelsTheProviderLists(AiAgentProvider provider, string standInName)
        {
            var settings = new CommunicationSimulatorSettings() { AI_Provider = provider, AI_ApiKey = "key" };

            // ListModels is private and static on AiModelEditor, so it is reached by reflection.
            // It takes the whole settings object, and the expected list changes with their
            // provider.
            var models = (System.Collections.Generic.List<string>)typeof(CommunicationSimulator.AiModelEditor).GetMethod("ListModels", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { settings });

            Assert.Equal(new[] { standInName + "-stand-in-small", standInName + "-stand-in-large" }, models);
        }

        [Fact]
        public void ConversationIsSavedWithTheSimulator()
        {
            var (window, settings) = Agent(AiAgentProvider.Claude);
            Send(window, "hello");

            var serializer = new XmlSerializer(typeof(CommunicationSimulatorSettings));
            var file = new StringWriter();
            // Round-trips the settings through XML in memory, as saving and reopening a simulator
            // would, then binds the window to the loaded copy.
            serializer.Serialize(file, settings);
            var loaded = (CommunicationSimulatorSettings)serializer.Deserialize(new StringReader(file.ToString()));
            loaded.AI_ApiKey = "key";
            window.BindConversation(loaded);
            Send(window, "more");

            Assert.Equal(new[] { "hello", "more" }, loaded.AiConversation.Messages.Where(m => m.Role == "user").Select(m => m.Text));
            // A count of 3 (hello, its reply and more) shows that the history survived the round
            // trip.
            Assert.Contains("3 message(s)", loaded.AiConversation.Messages.Last().Text);
        }

        [Fact]
        public void UnusableConfigurationsAndRefusedRequestsAreReported()
        {
            var (window, settings) = Agent(AiAgentProvider.Gemini, key: "");
            Assert.Contains("API key", Assert.Throws<InvalidOperationException>(() => window.ApplyConfiguration("AI_ApiKey")).Message);
            settings.AI_ApiKey = "key";
            settings.AI_Model = "";
            Assert.Contains("model", Assert.Throws<InvalidOperationException>(() => window.ApplyConfiguration("AI_Model")).Message);
            // No exception here although the model is still empty, so the check depends on the
            // property name passed in.
            window.ApplyConfiguration("AI_WebSearch");

            settings.AI_Model = "m1";
            settings.AI_ApiKey = "bad-key";
            window.ApplyConfiguration("AI_ApiKey");
            // The server refuses bad-key. The failed exchange adds nothing to the conversation,
            // not even the prompt, and the refusal text shows in the window's only RichTextBox.
            Send(window, "hello");

            Assert.Empty(settings.AiConversation.Messages);
            Assert.Contains("refused", window.Controls.OfType<RichTextBox>().Single().Text);
        }
    }
}
