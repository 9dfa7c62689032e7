/*
 * Property grid editors for the AI settings of CommunicationSimulatorSettings, and the store that
 * keeps keys between runs. AiApiKeyEditor shows a masked key dialog; on OK it returns the typed
 * key and, when AI_RememberKey is set, writes it through AiKeyStore. AiModelEditor asks
 * AiProviderClient for the provider's models using the current provider, key and model, blocks the
 * grid until the list arrives, and drops it down. AiKeyStore wraps the Win32 credential functions
 * of advapi32, with one generic credential per provider, and stores nothing on other platforms.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using AIAgent;
using Common_DataTypes;

namespace CommunicationSimulator
{
    /// <summary>
    /// Enters the AI provider's key masked, opens the provider's page to get one, and forgets a
    /// remembered key.
    /// </summary>
    public class AiApiKeyEditor : UITypeEditor
    {
        /// <summary>
        /// One key page per provider, opened by the Get a key link for whichever provider the
        /// settings hold at click time.
        /// </summary>
        private static readonly Dictionary<AiAgentProvider, string> KeyPages = new Dictionary<AiAgentProvider, string>()
        {
            { AiAgentProvider.ChatGPT, "https://platform.openai.com/api-keys" },
            { AiAgentProvider.Claude, "https://console.anthropic.com/settings/keys" },
            { AiAgentProvider.Grok, "https://console.x.ai" },
            { AiAgentProvider.Gemini, "https://aistudio.google.com/app/apikey" }
        };

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The editor reads the provider and the remember flag from the edited object, so on
            // any other object it changes nothing.
            var settings = context?.Instance as CommunicationSimulatorSettings;
            if (settings == null)
            {
                return value;
            }
            using (var form = new Form() { Text = settings.AI_Provider + " API key", ClientSize = new Size(420, 110), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
            {
                var key = new TextBox() { Text = value as string ?? "", UseSystemPasswordChar = true, Location = new Point(12, 12), Width = 396 };
                var getKey = new LinkLabel() { Text = "Get a key", Location = new Point(12, 44), AutoSize = true };
                getKey.LinkClicked += (s, e) => Process.Start(new ProcessStartInfo(KeyPages[settings.AI_Provider]) { UseShellExecute = true });
                var forget = new Button() { Text = "Forget stored key", Location = new Point(12, 74), Width = 130 };
                // Forget clears the box and deletes the stored entry at once, before OK or Cancel;
                // a Cancel afterwards still returns the old value to the grid, while the stored
                // entry stays gone.
                forget.Click += (s, e) =>
                {
                    key.Text = "";
                    MessageBox.Show(form, AiKeyStore.Forget(settings.AI_Provider) ? "The stored key is forgotten." : "No key is stored for " + settings.AI_Provider + " on this system.", form.Text);
                };
                var ok = new Button() { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(252, 74) };
                var cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(333, 74) };
                form.Controls.AddRange(new Control[] { key, getKey, forget, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                var editorService = (IWindowsFormsEditorService)provider?.GetService(typeof(IWindowsFormsEditorService));
                if (((editorService != null) ? editorService.ShowDialog(form) : form.ShowDialog()) != DialogResult.OK)
                {
                    return value;
                }
                // When remembering is off nothing is written, and a key stored earlier is left as
                // it is.
                if (settings.AI_RememberKey && !AiKeyStore.Remember(settings.AI_Provider, key.Text.Trim()))
                {
                    MessageBox.Show("The key cannot be remembered on this system: Windows Credential Manager is not available. It is kept until the program closes.", form.Text);
                }
                return key.Text;
            }
        }
    }

    /// <summary>
    /// Picks a model from those the provider lists for the key; another model id can be typed in
    /// the grid.
    /// </summary>
    public class AiModelEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>
        /// The models the settings' provider lists for their key.
        /// </summary>
        internal static List<string> ListModels(CommunicationSimulatorSettings settings)
        {
            // The client is built from the settings as they stand, so the listing uses the key
            // just entered.
            var client = new AiProviderClient(settings.AI_Provider, settings.AI_ApiKey, settings.AI_Model);
            // Run apart from the grid's thread, which waits here.
            return Task.Run(() => client.ListModelsAsync(CancellationToken.None)).Result;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var settings = context?.Instance as CommunicationSimulatorSettings;
            var editorService = (IWindowsFormsEditorService)provider?.GetService(typeof(IWindowsFormsEditorService));
            if ((settings == null) || (editorService == null))
            {
                return value;
            }
            var list = new ListBox() { BorderStyle = BorderStyle.None, Height = 160 };
            try
            {
                list.Items.AddRange(ListModels(settings).ToArray<object>());
            }
            catch (Exception ex)
            {
                // Result wraps a failure in an AggregateException, so the inner exception carries
                // the useful message.
                MessageBox.Show("The models could not be listed: " + (ex.InnerException ?? ex).Message, "AI Agent");
                return value;
            }
            // A current model that the provider does not list leaves nothing selected.
            list.SelectedItem = value;
            list.Click += (s, e) => editorService.CloseDropDown();
            editorService.DropDownControl(list);
            // With no selection, such as a model id typed by hand, the value is kept.
            return list.SelectedItem ?? value;
        }
    }

    /// <summary>
    /// Remembers AI keys per provider in Windows Credential Manager, for this Windows user. On
    /// other systems nothing is remembered.
    /// </summary>
    internal static class AiKeyStore
    {
        /// <summary>
        /// Win32 values for a generic credential that persists across logons on this machine for
        /// the current user.
        /// </summary>
        private const int CRED_TYPE_GENERIC = 1;
        private const int CRED_PERSIST_LOCAL_MACHINE = 2;

        /// <summary>
        /// Mirrors the Win32 CREDENTIALW layout field for field, so it can be passed by reference
        /// and read back with PtrToStructure; LastWritten holds the FILETIME as one 64-bit value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct Credential
        {
            public int Flags;
            public int Type;
            public string TargetName;
            public string Comment;
            public long LastWritten;
            public int CredentialBlobSize;
            public IntPtr CredentialBlob;
            public int Persist;
            public int AttributeCount;
            public IntPtr Attributes;
            public string TargetAlias;
            public string UserName;
        }

        [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredWrite(ref Credential credential, int flags);

        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredRead(string target, int type, int flags, out IntPtr credential);

        [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredDelete(string target, int type, int flags);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern void CredFree(IntPtr buffer);

        /// <summary>
        /// One target name per provider, so each provider's key is written, read and deleted on its
        /// own.
        /// </summary>
        private static string Target(AiAgentProvider provider) => "CommunicationSimulator.AI." + provider;

        /// <summary>
        /// Only Windows NT platforms have the credential functions of advapi32.
        /// </summary>
        private static bool Available => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static bool Remember(AiAgentProvider provider, string key)
        {
            if (!Available)
            {
                return false;
            }
            // The key goes to unmanaged memory as UTF-16; CredentialBlobSize counts bytes at two
            // per character, so a 40-character key gives 80.
            IntPtr blob = Marshal.StringToCoTaskMemUni(key);
            try
            {
                var credential = new Credential() { Type = CRED_TYPE_GENERIC, TargetName = Target(provider), CredentialBlob = blob, CredentialBlobSize = key.Length * 2, Persist = CRED_PERSIST_LOCAL_MACHINE, UserName = Environment.UserName };
                // CredWrite reports failure by returning false rather than throwing, which the key
                // editor turns into its message.
                return CredWrite(ref credential, 0);
            }
            finally
            {
                // The unmanaged copy of the key is freed whether or not the write succeeds.
                Marshal.FreeCoTaskMem(blob);
            }
        }

        /// <summary>
        /// The remembered key, or null.
        /// </summary>
        public static string Recall(AiAgentProvider provider)
        {
            // A missing entry, any read failure and a non-Windows system all give null.
            if (!Available || !CredRead(Target(provider), CRED_TYPE_GENERIC, 0, out IntPtr pointer))
            {
                return null;
            }
            try
            {
                // The structure and its blob live in memory the system allocated, so the key is
                // read out before CredFree releases it.
                var credential = (Credential)Marshal.PtrToStructure(pointer, typeof(Credential));
                // The byte size is halved to a character count, matching how Remember wrote it.
                return Marshal.PtrToStringUni(credential.CredentialBlob, credential.CredentialBlobSize / 2);
            }
            finally
            {
                CredFree(pointer);
            }
        }

        public static bool Forget(AiAgentProvider provider)
        {
            // Gives false both when no entry exists and when not on Windows, which the key editor
            // reports as no key stored.
            return Available && CredDelete(Target(provider), CRED_TYPE_GENERIC, 0);
        }
    }
}
