using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Common;
using Common_DataTypes;
using WeifenLuo.WinFormsUI.Docking;

namespace AIAgent
{
    /// <summary>
    /// A chat with the AI provider chosen in the settings. The conversation lives in the
    /// settings, so it is saved in the simulator file and goes on after a load.
    /// </summary>
    public class AiAgentWindow : DockContent
    {
        private readonly RichTextBox richTextBox_Conversation = new RichTextBox() { Dock = DockStyle.Fill, ReadOnly = true };
        private readonly TextBox textBox_Prompt = new TextBox() { Multiline = true, Dock = DockStyle.Fill, AcceptsReturn = true };
        private readonly Button button_Send = new Button() { Text = "Send", Dock = DockStyle.Right, Width = 70 };
        private CommunicationSimulatorSettings mSettings = new CommunicationSimulatorSettings();
        private AiProviderClient mClient;

        public AiAgentWindow()
        {
            Text = "AI Agent";
            ClientSize = new Size(400, 500);
            var clear = new Button() { Text = "Clear", Dock = DockStyle.Right, Width = 70 };
            clear.Click += (s, e) => { Conversation.Messages.Clear(); Render(); };
            button_Send.Click += async (s, e) => await SendPromptAsync(textBox_Prompt.Text);
            var promptPanel = new Panel() { Dock = DockStyle.Bottom, Height = 70 };
            promptPanel.Controls.AddRange(new Control[] { textBox_Prompt, button_Send, clear });
            Controls.Add(richTextBox_Conversation);
            Controls.Add(promptPanel);
            FormClosing += (s, e) => { e.Cancel = true; Hide(); };
        }

        private AiConversationState Conversation => mSettings.AiConversation;

        /// <summary>
        /// Works with these settings from now on: their provider, key and model, and their
        /// conversation, which is made when they have none.
        /// </summary>
        public void BindConversation(CommunicationSimulatorSettings settings)
        {
            mSettings = settings;
            if (mSettings.AiConversation == null)
            {
                mSettings.AiConversation = new AiConversationState();
            }
            mClient = null;
            Render();
        }

        /// <summary>
        /// Takes a changed AI_ setting into use for the next request. A provider, key or model
        /// with which no request can be made throws, with what to do in the message.
        /// </summary>
        public void ApplyConfiguration(string aiPropertyName)
        {
            if ((aiPropertyName != "AI_Provider") && (aiPropertyName != "AI_ApiKey") && (aiPropertyName != "AI_Model"))
            {
                // The other options are read when a request is made.
                return;
            }
            mClient = null;
            if (string.IsNullOrEmpty(mSettings.AI_ApiKey))
            {
                throw new InvalidOperationException("No API key for " + mSettings.AI_Provider + ": enter one under AI Agent > API key.");
            }
            if (string.IsNullOrEmpty(mSettings.AI_Model))
            {
                throw new InvalidOperationException("No model for " + mSettings.AI_Provider + ": choose or type one under AI Agent > Model.");
            }
            mClient = new AiProviderClient(mSettings.AI_Provider, mSettings.AI_ApiKey, mSettings.AI_Model);
        }

        /// <summary>
        /// Sends the prompt with the conversation so far and shows the reply, or the provider's
        /// error, which is not kept in the conversation.
        /// </summary>
        public async Task SendPromptAsync(string prompt)
        {
            if (string.IsNullOrWhiteSpace(prompt))
            {
                return;
            }
            var message = new AiConversationMessage() { Role = "user", Text = prompt };
            try
            {
                if (mClient == null)
                {
                    ApplyConfiguration("AI_Model");
                }
                button_Send.Enabled = false;
                Conversation.Messages.Add(message);
                Render();
                string context = mSettings.AI_ShareContext ? SimulatorContext(mSettings) : null;
                string reply = await mClient.SendAsync(Conversation.Messages.ToList(), context, mSettings.AI_WebSearch, CancellationToken.None);
                Conversation.Messages.Add(new AiConversationMessage() { Role = "assistant", Text = reply });
                textBox_Prompt.Clear();
                Render();
            }
            catch (Exception ex)
            {
                Conversation.Messages.Remove(message);
                Render();
                richTextBox_Conversation.AppendText("Error: " + (ex.InnerException ?? ex).Message + Environment.NewLine);
            }
            finally
            {
                button_Send.Enabled = true;
            }
        }

        private void Render()
        {
            richTextBox_Conversation.Text = string.Concat(Conversation.Messages.Select(m => ((m.Role == "user") ? "You: " : mSettings.AI_Provider + ": ") + m.Text + Environment.NewLine + Environment.NewLine));
        }

        /// <summary>
        /// The simulator as the AI sees it when sharing is on: its settings, script, device
        /// commands, auto responses and variables. The key is never shared.
        /// </summary>
        public static string SimulatorContext(CommunicationSimulatorSettings settings)
        {
            var context = new StringBuilder("You assist the user of a communication simulator. Its current state:\n\nSettings:\n");
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(typeof(CommunicationSimulatorSettings)))
            {
                if (property.IsBrowsable && (property.Name != "AI_ApiKey"))
                {
                    context.Append(property.Name).Append(" = ").Append(property.GetValue(settings)).Append('\n');
                }
            }
            context.Append("\nScript:\n").Append(settings.ScriptingCode?.ScriptCode).Append("\n\nDevice commands:\n");
            foreach (DeviceCommand command in settings.Device_Commands)
            {
                context.Append(command.Name).Append(" = ").Append(command.SendText).Append('\n');
            }
            context.Append("\nAuto responses (mode | received | response):\n");
            foreach (AutoResponseLine line in settings.Autoresponses)
            {
                context.Append(line.Mode).Append(" | ").Append(line.ReceivedMessagePattern).Append(" | ").Append(line.ResponseMessage).Append('\n');
            }
            context.Append("\nVariables:\n");
            foreach (AutoResponseStaticVariable variable in Utilities.SimulatorVariablesReference ?? Enumerable.Empty<AutoResponseStaticVariable>())
            {
                context.Append(variable.Name).Append(" = ").Append(variable.Value).Append('\n');
            }
            return context.ToString();
        }
    }
}
