/*
 * A dialog that lists the packet-capture adapters from CommunicationsHelper in a combo box and
 * reports which one the user picked. The caller sets CommunicationsHelper, calls Init with a
 * default IP to fill the list and preselect a match, shows the form, then reads SelectedAdapter.
 * Init wraps each adapter in a NIC item for display, in the same order as mAdapters. The OK
 * handler maps the chosen index back into mAdapters, and Cancel leaves SelectedAdapter as Init
 * left it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;



namespace CommunicationSimulator
{
    public class PickNetworkAdapterWindow : Form
    {
        /// <summary>
        /// Must be assigned before Init, which calls it with no null check.
        /// </summary>
        public CommunicationsHandlerSystem.CommunicationsHandler CommunicationsHelper;
        /// <summary>
        /// Filled by Init; the OK handler indexes it by combo position, so its order must match the
        /// bound NIC list.
        /// </summary>
        private List<CommunicationsHandlerSystem.PCAP_Adapter> mAdapters;
        /// <summary>
        /// Set by Init on an IP match and kept otherwise, then overwritten by OK; Cancel leaves it
        /// unchanged.
        /// </summary>
        public CommunicationsHandlerSystem.PCAP_Adapter SelectedAdapter;

        private IContainer components;
        private ComboBox comboBox_AdapterList;
        private Button button_Cancel;
        private Button button_OK;
        private Label label1;

        public PickNetworkAdapterWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// CommunicationsHelper must be set first. Returns the adapter whose IP text (for 0.0.0.0,
        /// the IP found by its MAC address) equals defaultIpAddress, or else the existing
        /// SelectedAdapter value, and preselects it in the list.
        /// </summary>
        public CommunicationsHandlerSystem.PCAP_Adapter Init(string defaultIpAddress)
        {
            // Filled during the adapter loop and shown through the binding source.
            BindingList<NIC> NICs = new BindingList<NIC>();
            BindingSource binding = new BindingSource();
            binding.DataSource = NICs;

            mAdapters = CommunicationsHelper.PCAP_GetAdapters();
            foreach (CommunicationsHandlerSystem.PCAP_Adapter adapter in mAdapters)
            {
                NIC nic = new NIC();
                nic.IPAddress = adapter.IPsAsString;
                // Assumes every adapter's Device is a PcapDevice; any other type throws
                // InvalidCastException.
                nic.NicDescription = adapter.IPsAsString + "    ( " + ((SharpPcap.LibPcap.PcapDevice)adapter.Device).Interface.FriendlyName + " )";
                nic.pcap_Adapter = adapter;
                // Adapters without an IP still get a readable label showing the interface name.
                if (nic.IPAddress == "")
                {
                    nic.NicDescription = "XXX.XXX.XXX.XXX    ( " + ((SharpPcap.LibPcap.PcapDevice)adapter.Device).Interface.FriendlyName + " )";
                }
                NICs.Add(nic);

                string ipstr = adapter.IPsAsString;
                if (ipstr == "0.0.0.0")
                {
                    ipstr = Common.NetworkTools.GetIPForGivenMacAddress(adapter.MAC.GetAddressBytes());
                }
                // An empty default is skipped so it cannot match adapters that have no IP address.
                if ((defaultIpAddress != "") && (ipstr == defaultIpAddress))
                {
                    SelectedAdapter = adapter;
                }
                // The binding is assigned on each pass, so with no adapters the combo box gets no
                // data source.
                comboBox_AdapterList.DataSource = binding.DataSource;
                comboBox_AdapterList.DisplayMember = "NicDescription";
                comboBox_AdapterList.ValueMember = "pcap_Adapter";
            }

            if (mAdapters.Count > 0)
            {
                // IndexOf gives -1 when SelectedAdapter is null or not listed, and Math.Max turns
                // that into 0, so the first adapter is shown. The returned value can still be null
                // in that case.
                comboBox_AdapterList.SelectedIndex = Math.Max(0, mAdapters.IndexOf(SelectedAdapter));
            }
            return SelectedAdapter;
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            // On a modal form, setting DialogResult closes it.
            DialogResult = DialogResult.Cancel;
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            // Relies on the combo list holding one entry per adapter, in mAdapters order. With no
            // adapters, SelectedIndex is -1 and no adapter is selected.
            SelectedAdapter = (comboBox_AdapterList.SelectedIndex < 0) ? null : mAdapters[comboBox_AdapterList.SelectedIndex];
            DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form icon comes from the resource file under "$this.Icon".
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PickNetworkAdapterWindow));
            comboBox_AdapterList = new ComboBox();
            button_Cancel = new Button();
            button_OK = new Button();
            label1 = new Label();
            SuspendLayout();
            //
            // comboBox_AdapterList
            //
            comboBox_AdapterList.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            comboBox_AdapterList.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            comboBox_AdapterList.FormattingEnabled = true;
            comboBox_AdapterList.Location = new Point(8, 32);
            comboBox_AdapterList.Name = "comboBox_AdapterList";
            comboBox_AdapterList.Size = new Size(459, 23);
            comboBox_AdapterList.TabIndex = 0;
            //
            // button_Cancel
            //
            button_Cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button_Cancel.Location = new Point(391, 67);
            button_Cancel.Name = "button_Cancel";
            button_Cancel.Size = new Size(75, 23);
            button_Cancel.TabIndex = 1;
            button_Cancel.Text = "Cancel";
            button_Cancel.UseVisualStyleBackColor = true;
            button_Cancel.Click += new EventHandler(button_Cancel_Click);
            //
            // button_OK
            //
            button_OK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button_OK.Location = new Point(310, 67);
            button_OK.Name = "button_OK";
            button_OK.Size = new Size(75, 23);
            button_OK.TabIndex = 1;
            button_OK.Text = "OK";
            button_OK.UseVisualStyleBackColor = true;
            button_OK.Click += new EventHandler(button_OK_Click);
            //
            // label1
            //
            label1.AutoSize = true;
            label1.Location = new Point(5, 12);
            label1.Name = "label1";
            label1.Size = new Size(220, 13);
            label1.TabIndex = 2;
            label1.Text = "Select IP of the network adapter to attach to:";
            //
            // PickNetworkAdapterWindow
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(479, 100);
            Controls.Add(label1);
            Controls.Add(button_OK);
            Controls.Add(button_Cancel);
            Controls.Add(comboBox_AdapterList);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "PickNetworkAdapterWindow";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Pick Network Adapter";
            ResumeLayout(false);
            PerformLayout();
        }


        /// <summary>
        /// One combo item per adapter. IPAddress holds the raw IP text, which Init tests for empty
        /// to choose the placeholder label.
        /// </summary>
        public class NIC
        {
            public NIC() { }

            /// <summary>
            /// Bound by name through DisplayMember and ValueMember, so renaming these properties
            /// breaks the combo box.
            /// </summary>
            public CommunicationsHandlerSystem.PCAP_Adapter pcap_Adapter
            {
                get;
                set;
            }

            public string IPAddress
            {
                get;
                set;
            }

            public string NicDescription
            {
                get;
                set;
            }
        }

    }
}
