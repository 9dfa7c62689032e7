/*
 * Tracks received CAN frames per channel and message id, lets the user watch bit slices of those
 * frames, and records snapshots of the watched slices. Frames enter through AddOrUpdateCanMessage.
 * The first frame for a "channel_id" key is stored and labelled with signal names from that
 * channel's descriptor file, and later frames overwrite the stored instance in place. Watch items
 * hold that same instance, so they see new data without being re-added. With recording on, each
 * recording watch item for the key appends a snapshot to the watch log. Render settings set on the
 * bus are pushed into every stored frame, and frames stored later take the current settings when
 * they are first added.
 */
using Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace CanCommunication
{
    [Serializable]
    public class CanBus
    {
        private TimeSpan deviceTimeOffset;
        /// <summary>
        /// Rows shown for live frames. canMessageDictionary below indexes the same instances by
        /// "channel_id" (channel "1", id "256" gives "1_256"), so the two must be cleared together.
        /// </summary>
        private CanRxMessages canMessages;
        private Dictionary<string, CanRxMessage> canMessageDictionary;
        private CanRxMessages canMessagesLog;
        private bool pause;     
        private RenderableCanMessages canMessagesWatchList;
        /// <summary>
        /// Maps a frame key to every watch item on that frame, so several slices of one frame share
        /// one entry.
        /// </summary>
        private Dictionary<string, List<RenderableCanMessage>> canMessagesWatchListDictionary;
        /// <summary>
        /// Snapshots appended by AddOrUpdateCanMessage while recording is on; only
        /// ClearCanWatchRecordings empties it.
        /// </summary>
        private RenderableCanMessages canMessagesWatchListLog;
        private CanBusStatistics canBusStatistics;        
        private CanTxMessages canTxMessages;       
        private CanBusDataType dataRenderType;
        private CanBusDescriptorFileDbc channel1CanBusDescriptorFile;
        private CanBusDescriptorFileDbc channel2CanBusDescriptorFile;
        public string busStatus;
        private CanBusDataType messageIDRenderType;
        [XmlIgnore]
        public int[] AvailableChannels { get; set; } = [1, 2];
        private bool deltaAsMs=true;
        public DateTime BusStartTime;
        public event EventHandler MessageIDRenderTypeChanged;
        public event EventHandler DataRenderTypeChanged;
        public event EventHandler DeltaTypeChanged;
        private bool enableRecording;
        private bool channel1Enabled = true;
        private bool channel2Enabled = true;
        /// <summary>
        /// Started at construction and handed to every transmit message added to canTxMessages.
        /// </summary>
        private Stopwatch stopwatch;

        public CanBus()
        {
            canMessages = [];
            canMessagesLog = [];
            canMessagesWatchList = [];
            // Links the watch list to this same live list so RelinkOrphanedWatchItems can search
            // it.
            canMessagesWatchList.CanMessagesRef = canMessages;
            canMessageDictionary = [];            
            canMessagesWatchListLog = [];
            canMessagesWatchListDictionary = [];            
            canTxMessages = [];
            // Only this list instance gets the handler; a list later assigned through the
            // CanTxMessages setter is not subscribed.
            canTxMessages.ListChanged += CanTxMessages_ListChanged;
            stopwatch = new Stopwatch();
            stopwatch.Start();
            Channel1CanBusDescriptorFile = new CanBusDescriptorFileDbc();
            channel2CanBusDescriptorFile = new CanBusDescriptorFileDbc();
            canBusStatistics = new CanBusStatistics();
        }

        /// <summary>
        /// Runs on every change to the transmit list but acts only on additions; e.NewIndex is the
        /// added item's position, and it receives the shared stopwatch and frame index.
        /// </summary>
        private void CanTxMessages_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                canTxMessages[e.NewIndex].Stopwatch = stopwatch;
                canTxMessages[e.NewIndex].CanMessageDictionaryRef = canMessageDictionary;
            }
        }

        /// <summary>
        /// Refreshes each watch item's cached rendering and pushes it to its simulator variable, if
        /// the item has one.
        /// </summary>
        public void UpdateSimulatorVariables()
        {
            foreach (RenderableCanMessage watchItem in canMessagesWatchList)
            {
                watchItem.UpdateSimulatorVariables();
            }
        }

        /// <summary>
        /// Each item is copied, and the copy is marked Orphaned while still holding the source's
        /// frame. Going through AddMessageToWatchList also indexes it by key, which reads its
        /// frame, so every source item needs a non-null CanMessage.
        /// </summary>
        public void LoadRenderableCanMessages(RenderableCanMessages rcms)
        {
            foreach (RenderableCanMessage watchItem in rcms)
            {
                AddMessageToWatchList(new RenderableCanMessage(watchItem));
            }
        }

        public CanRxMessages CanMessagesLog
        {
            get { return canMessagesLog; }
            set { canMessagesLog = value; }
        }

        /// <summary>
        /// The watch list's CanMessagesRef keeps the list given to it in the constructor; assigning
        /// here does not change that link.
        /// </summary>
        public CanRxMessages CanMessages
        {
            get { return canMessages; }
            set { canMessages = value; }
        }

        public RenderableCanMessages CanMessagesWatchList
        {
            get { return canMessagesWatchList; }
            set { canMessagesWatchList = value; }
        }

        public CanTxMessages CanTxMessages
        {
            get { return canTxMessages; }
            set { canTxMessages = value; }
        }

        /// <summary>
        /// The event is raised with the new value as sender, before the frames are updated, so a
        /// handler reading a frame still sees the old type. The loop also re-applies the current
        /// DeltaAsMs to each frame.
        /// </summary>
        public CanBusDataType DataRenderType
        {
            set
            {
                dataRenderType = value;
                if (DataRenderTypeChanged != null)
                {
                    DataRenderTypeChanged(dataRenderType, EventArgs.Empty);
                }
                for (int i = 0; i < CanMessages.Count; i++)
                {
                    CanMessages[i].DataRenderType = dataRenderType;
                    CanMessages[i].DeltaAsMS = DeltaAsMs;
                }
            }
            get { return dataRenderType; }
        }

        /// <summary>
        /// Writes are ignored; the text always comes from DataRenderType.
        /// </summary>
        public string DataRenderTypeAsString
        {
            get { return dataRenderType.ToString(); }
            set { }
        }

        public RenderableCanMessages CanMessagesLogWatchList
        {
            get { return canMessagesWatchListLog; }
            set { canMessagesWatchListLog = value; }
        }

        [XmlIgnore]
        public CanBusDescriptorFileDbc Channel1CanBusDescriptorFile
        {
            get { return channel1CanBusDescriptorFile; }
            set { channel1CanBusDescriptorFile = value; }
        }

        [XmlIgnore]
        public CanBusDescriptorFileDbc Channel2CanBusDescriptorFile
        {
            get { return channel2CanBusDescriptorFile; }
            set { channel2CanBusDescriptorFile = value; }
        }

        /// <summary>
        /// Only the mode used by later HardwareTimeStamp updates changes; DeltaMS values already
        /// computed are not recalculated.
        /// </summary>
        public bool DeltaAsMs
        {
            set
            {
                for (int i = 0; i < CanMessages.Count; i++)
                {
                    CanMessages[i].DeltaAsMS = value;
                }
                deltaAsMs = value;
                if (DeltaTypeChanged != null)
                {
                    DeltaTypeChanged(deltaAsMs, EventArgs.Empty);
                }
            }
            get { return deltaAsMs; }
        }

        /// <summary>
        /// Live counts, not settings: not saved, so a loaded bus keeps the ten rows its
        /// constructor made.
        /// </summary>
        [XmlIgnore]
        public CanBusStatistics CanBusStatistics
        {
            get { return canBusStatistics; }
            set { canBusStatistics = value; }
        }

        public bool EnableRecording
        {
            get { return enableRecording; }
            set { enableRecording = value; }
        }

        /// <summary>
        /// While true, AddOrUpdateCanMessage drops every frame, so nothing is stored, updated or
        /// recorded.
        /// </summary>
        public bool Pause
        {
            get { return pause; }
            set { pause = value; }
        }

        public CanBusDataType MessageIDRenderType
        {
            set
            {
                messageIDRenderType = value;
                if (MessageIDRenderTypeChanged != null)
                {
                    MessageIDRenderTypeChanged(messageIDRenderType, EventArgs.Empty);
                }
                for (int i = 0; i < CanMessages.Count; i++)
                {
                    CanMessages[i].MessageIDRenderType = messageIDRenderType;
                }
            }
            get { return messageIDRenderType; }
        }

        public string MessageIDRenderTypeAsString
        {
            get { return messageIDRenderType.ToString(); }
        }        

        public bool Channel1Enabled
        {
            get { return channel1Enabled; }
            set { channel1Enabled = value; }
        }

        public bool Channel2Enabled
        {
            get { return channel2Enabled; }
            set { channel2Enabled = value; }
        }

        /// <summary>
        /// The item is removed from the list, then from its key's index entry. An entry left empty
        /// is deleted, so recording in AddOrUpdateCanMessage finds no key once a frame has no watch
        /// items.
        /// </summary>
        public void RemoveRenderableCanMessage(RenderableCanMessage renderableCanMessage)
        {
            CanMessagesWatchList.Remove(renderableCanMessage);
            if (canMessagesWatchListDictionary.ContainsKey(renderableCanMessage.ChannelNumber + "_" + renderableCanMessage.MessageId))
            {
                List<RenderableCanMessage> watchItems = canMessagesWatchListDictionary[renderableCanMessage.ChannelNumber + "_" + renderableCanMessage.MessageId];
                if (watchItems.Contains(renderableCanMessage))
                {
                    watchItems.Remove(renderableCanMessage);
                }
                if (watchItems.Count == 0)
                {
                    canMessagesWatchListDictionary.Remove(renderableCanMessage.ChannelNumber + "_" + renderableCanMessage.MessageId);
                }
            }
        }

        /// <summary>
        /// A frame from a disabled channel or a paused bus is dropped. Otherwise the frame is
        /// either stored as new or copied into the stored instance for its key, then optionally
        /// recorded against that key's watch items.
        /// </summary>
        public void AddOrUpdateCanMessage(CanRxMessage canMessage)
        {
            // The frame whose DeltaMS is recorded: the incoming instance for a new key, the stored
            // instance for a repeat.
            CanRxMessage canMessageReferenceToRecord = canMessage;
            if (pause)
                return;
            // Non-short-circuit & evaluates both sides, but the result is the same as &&. A
            // channel other than "1" or "2" passes both checks.
            if (Channel1Enabled==false & canMessage.ChannelNumber == "1")
                return;
            if (Channel2Enabled==false & canMessage.ChannelNumber=="2")
                return;
            if (!canMessageDictionary.ContainsKey(canMessage.ChannelNumber + "_" + canMessage.MessageId))
            {
                canMessageDictionary.Add(canMessage.ChannelNumber + "_" + canMessage.MessageId, canMessage);
                string tempNotes="";
                CanBusDescriptorFileDbc descriptorFile;
                
                // Any channel other than "2" is labelled from channel 1's descriptor file.
                if (canMessage.ChannelNumber=="2")
                {
                    descriptorFile = channel2CanBusDescriptorFile;
                }
                else
                {
                    descriptorFile = channel1CanBusDescriptorFile;
                }
                // Every descriptor with this id adds ", name unit" per signal, and a leading ", "
                // is cut after each one. Signals Speed km/h and Rpm rpm give "Speed km/h, Rpm
                // rpm". No match leaves the notes empty.
                foreach (DbcMessageDescriptor descriptor in descriptorFile.MessageDescriptors)
                {
                    if (descriptor.MessageID==canMessage.MessageId)
                    {
                        if (descriptor.SignalDescriptors.Count>0)
                        {
                            foreach (DbcSignalDescriptor sd in descriptor.SignalDescriptors)
                            {
                                tempNotes += ", " + sd.SignalName + " " + sd.Unit;
                            }
                            if (tempNotes.StartsWith(", "))
                            {
                                tempNotes = tempNotes.Substring(2);
                            }                            
                        }
                    }
                }
                // A new frame takes the current bus settings here, because the setters above reach
                // only frames already in the list.
                canMessage.Notes=tempNotes;
                canMessage.DeltaAsMS = deltaAsMs;
                canMessage.MessageIDRenderType=messageIDRenderType;
                canMessage.DataRenderType = dataRenderType;
                canMessages.Add(canMessage);

            }
            else
            {
                // Channel and id already match by key, so only the changing fields are copied.
                // Notes, DeltaAsMS and render types stay as first set.
                CanRxMessage storedMessage = canMessageDictionary[canMessage.ChannelNumber + "_" + canMessage.MessageId];
                canMessageReferenceToRecord = storedMessage;
                storedMessage.RawBytes = canMessage.RawBytes;                
                storedMessage.TimeStamp = canMessage.TimeStamp;
                // The stored instance's setter computes DeltaMS against its previous stamp. For a
                // previous stamp of 1000 and a new one of 1010, the result is 10 in ms mode and
                // 1/(10/1000) = 100 in rate mode.
                storedMessage.HardwareTimeStamp = canMessage.HardwareTimeStamp;
                storedMessage.ByteCount = canMessage.ByteCount;
                storedMessage.TxRx = canMessage.TxRx;
                storedMessage.IsRemote = canMessage.IsRemote;                
            }
            // Only keys with watch items are looked at, and each item with Record set adds one
            // snapshot per frame.
            if (EnableRecording)
            {
                if (canMessagesWatchListDictionary.ContainsKey(canMessage.ChannelNumber + "_" + canMessage.MessageId))
                {
                    List<RenderableCanMessage> renderableCanMessages = canMessagesWatchListDictionary[canMessage.ChannelNumber + "_" + canMessage.MessageId];
                    foreach (RenderableCanMessage watchItem in renderableCanMessages)
                    {
                        if (watchItem.Record)
                        {
                            // The second constructor argument becomes StartBit. Gain and Offset
                            // are not constructor arguments, so they are copied on the next lines.
                            // The frame is copied, because the first frame of a key is the stored
                            // instance that later frames update in place.
                            RenderableCanMessage rcanMessage = new(canMessage.Copy(), watchItem.StartBit, watchItem.Length, watchItem.TransmitOrRenderDataType, watchItem.ByteOrder, watchItem.Notes);
                            // For a repeat frame, the interval is held by the stored instance,
                            // whose setter just ran, not by the incoming copy. VariableName and
                            // Record are left unset on the snapshot.
                            rcanMessage.CanMessage.DeltaMS = canMessageReferenceToRecord.DeltaMS;
                            rcanMessage.Offset = watchItem.Offset;
                            rcanMessage.Gain = watchItem.Gain;
                            canMessagesWatchListLog.Add(rcanMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The item is indexed by its frame's channel and id, so CanMessage must be set. Adding the
        /// same item twice lists and indexes it twice.
        /// </summary>
        public void AddMessageToWatchList(RenderableCanMessage canMessage)
        {
            canMessagesWatchList.Add(canMessage);
            if (canMessagesWatchListDictionary.ContainsKey(canMessage.ChannelNumber + "_" + canMessage.MessageId))
            {
                canMessagesWatchListDictionary[canMessage.ChannelNumber + "_" + canMessage.MessageId].Add(canMessage);
            }
            else
            {
                List<RenderableCanMessage> watchItems = [];
                watchItems.Add(canMessage);
                canMessagesWatchListDictionary.Add(canMessage.ChannelNumber + "_" + canMessage.MessageId, watchItems);
            }
        }

        /// <summary>
        /// TimeSpan normalises the parts, so 0 days and 25 hours becomes 1 day 1 hour.
        /// </summary>
        public void SetHardwareDeviceTimeOffset(int days, int hours, int mins, int secs)
        {
            deviceTimeOffset = new TimeSpan(days, hours, mins, secs);

        }

        /// <summary>
        /// Watch items keep references to the cleared frames. Later frames create new stored
        /// instances, so the items are flagged Orphaned for RelinkOrphanedWatchItems to rebind
        /// them.
        /// </summary>
        public void ClearCanLiveMessages()
        {          
            canMessages.Clear();
            canMessageDictionary.Clear();
            foreach (RenderableCanMessage rm in CanMessagesWatchList)
            {
                rm.Orphaned = true;
            }
        }

        /// <summary>
        /// List and index are cleared together; recorded snapshots are kept.
        /// </summary>
        public void ClearCanWatchMessages()
        {
            CanMessagesWatchList.Clear();
            canMessagesWatchListDictionary.Clear(); 
        }

        public void ClearCanWatchRecordings()
        {           
            canMessagesWatchListLog.Clear();
        }
        
    }

    [Serializable]
    public class CanRxMessages : SortableBindingList<CanRxMessage>
    {       
    }

    [Serializable]
    public class RenderableCanMessages : SortableBindingList<RenderableCanMessage>
    {
        /// <summary>
        /// The live frame list searched by RelinkOrphanedWatchItems. It is not set by either
        /// constructor, and the relink loop throws NullReferenceException if it is null.
        /// </summary>
        public CanRxMessages CanMessagesRef;

        public RenderableCanMessages()
        {
        }

        public RenderableCanMessages(RenderableCanMessages o)
        {
            foreach (RenderableCanMessage rcm in o)
            {
                Add(new RenderableCanMessage(rcm));
            }

        }

        /// <summary>
        /// Each orphaned item is rebound to a live frame with the same MessageId, regardless of
        /// channel. The scan does not stop at a match, so with several matches the last one in the
        /// list wins. An item with no match stays orphaned.
        /// </summary>
        public void RelinkOrphanedWatchItems()
        {
            foreach (RenderableCanMessage rcm in this)
            {
                if (rcm.Orphaned)
                {
                    foreach (CanRxMessage crm in CanMessagesRef)
                    {
                        if (rcm.CanMessage.MessageId==crm.MessageId)
                        {
                            rcm.Orphaned = false;
                            rcm.CanMessage = crm;
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// A view of a bit slice of one frame, rendered as text by type, byte order, gain and offset.
    /// </summary>
    [Serializable]
    public class RenderableCanMessage
    {      
        private CanRxMessage canMessage;
        private int startBit;
        private int length;
        /// <summary>
        /// Default render type until a constructor or setter changes it.
        /// </summary>
        private CanBusDataType dataType = CanBusDataType.UInt64;
        private string byteOrder;
        private string variableName;
        private string notes;
        /// <summary>
        /// Rendered value is raw * gain + offset, so these defaults leave the raw value unchanged.
        /// </summary>
        private double gain = 1;
        private double offset=0;
        private bool orphaned;
        private bool record;
        /// <summary>
        /// Bytes and text cached by UpdateSimulatorVariables, used by DataAsString to skip
        /// re-rendering.
        /// </summary>
        private byte[] lastRenderedData;
        private string lastRenderedDataAsString="";

        /// <summary>
        /// A byteOrder of "MSB" reverses multi-byte values before decoding; any other value leaves
        /// them in the order BitConverter reads.
        /// </summary>
        public RenderableCanMessage(CanRxMessage canMessage, int startBit, int length, CanBusDataType renderAsDataType, string byteOrder, string notes)
        {
            this.canMessage = canMessage;
            this.startBit = startBit;
            this.length = length;
            dataType = renderAsDataType;
            ByteOrder = byteOrder;
            this.notes = notes;
        }

        public RenderableCanMessage()
        {
        }

        /// <summary>
        /// The copy shares the source's frame but is marked Orphaned so a relink can bind it to a
        /// live frame. Record is not copied, so the copy starts not recording, and the render cache
        /// starts empty.
        /// </summary>
        public RenderableCanMessage(RenderableCanMessage o)
        {
            canMessage = o.CanMessage;
            StartBit = o.StartBit;
            Length = o.Length;
            DataType = o.DataType;
            ByteOrder = o.ByteOrder;
            VariableName = o.VariableName;
            Notes = o.Notes;
            Gain=o.Gain;
            Offset=o.Offset;
            Orphaned=true;
            lastRenderedData = null;
            lastRenderedDataAsString = "";

        }

        public CanRxMessage CanMessage
        {
            get { return canMessage; }
            set { canMessage = value; }
        }

        /// <summary>
        /// These pass-throughs read from the current frame and ignore writes; each one throws if
        /// CanMessage is null.
        /// </summary>
        public DateTime TimeStamp
        {
          get { return canMessage.TimeStamp; }
          set { }
        }

        public double DeltaMS
        {
            get { return canMessage.DeltaMS; }
            set { }
        }

        public string TxRx
        {
          get { return canMessage.TxRx; }
          set { }
        }

        public string ChannelNumber
        {
          get { return canMessage.ChannelNumber; }
          set { }
        }

        public string MessageId
        {
          get { return canMessage.MessageId; }
          set { }
        }

        public string MessageIdAsString
        {
            get { return canMessage.MessageIdAsString; }
            set { }
        }

        /// <summary>
        /// The bytes are cloned so the cache keeps its own copy for DataAsString's content
        /// comparison.
        /// </summary>
        public void UpdateSimulatorVariables()
        {
            lastRenderedData = (byte[])canMessage.RawBytes.Clone();
            lastRenderedDataAsString = RenderDataAsString();
            if (!String.IsNullOrEmpty(variableName))
            {
                Utilities.SetSimulatorVariableValue(variableName, lastRenderedDataAsString);                            
            }
        }

        /// <summary>
        /// The cached text is returned while the frame's bytes equal the cached bytes, even if the
        /// slice settings have changed since. Otherwise the slice is rendered fresh, and the cache
        /// is left unchanged.
        /// </summary>
        public string DataAsString
        {
            get
            {
                if ((lastRenderedData != null) && (Common.Utilities.ByteArrayCompare(canMessage.RawBytes, lastRenderedData)))
                {
                    return lastRenderedDataAsString;
                }
                return RenderDataAsString();
            }
            set{}
        }

        /// <summary>
        /// There are three paths: RawBit tests one bit of the whole frame, lengths 2 to 7 are
        /// decoded bit by bit with early returns, and other lengths are cut out by
        /// ByteArrayBitSubset and decoded by type in the switch. An out-of-range slice gives "".
        /// </summary>
        private string RenderDataAsString()
        {
            string ret = "";
            byte[] updatedData;
            int updatedDataLength;

            if ((dataType == CanBusDataType.RawBit))
            {
                // RawBit needs startBit 0 to 63; length is not used on this path.
                if (startBit > 63)
                {
                    return "";                    
                }
                else
                {
                    updatedData = (byte[])canMessage.RawBytes.Clone();
                }
            }
            else
            {
                // Lengths 2 to 7 are read bit by bit with BitArray. Bit i is bit i%8 of byte i/8,
                // so startBit 10 with length 3 reads bits 2 to 4 of byte 1. Only RawHex with
                // length 4, RawBin and RawDec are handled on this path. The slice must end within
                // the frame's data.
                if ((length >= 2) & (length <= 7))
                {
                    if ((startBit+length)>(canMessage.RawBytes.Length*8))
                    {
                        return "";
                    }
                    else
                    {
                        updatedData = (byte[])canMessage.RawBytes.Clone();
                        BitArray updatedDataBits = new BitArray(updatedData);
                        // Bit startBit+i becomes bit i of the result. With bits 0 and 2 of the
                        // slice set, tempdata is 5 and the text is "05". RawHex with any length
                        // other than 4 falls through to the text at the end.
                        if ((length == 4) & (dataType == CanBusDataType.RawHex))
                        {
                            byte tempdata = 0;
                            for (int i = 0; i < length; i++)
                            {
                                if (updatedDataBits.Get(startBit + i))
                                {
                                    tempdata |= (byte)(1 << i);
                                }
                            }
                            return tempdata.ToString("x2");
                        }

                        // The first character is bit startBit, the lowest bit of the slice.
                        if (dataType == CanBusDataType.RawBin)
                        {
                            //eg 110100001100110101000101
                            for (int i = startBit; i < (startBit + length); i++)
                            {
                                ret += (updatedDataBits.Get(i) ? "1" : "0");
                            }
                            return ret;
                        }
                        // Same assembly as the RawHex case, printed in decimal; length 7 with all
                        // bits set gives "127".
                        if (dataType == CanBusDataType.RawDec)
                        {
                            byte tempdata = 0;
                            for (int i = 0; i < length; i++)
                            {
                                if (updatedDataBits.Get(startBit + i))
                                {
                                    tempdata |= (byte)(1 << i);
                                }
                            }                           
                            return tempdata.ToString();
                        }
                        // Reached by any other type with length 2 to 7, such as UInt8 with length
                        // 4 or RawHex with length 3.
                        return "Can not convert to this type!";
                    }
                }
                else
                {
                    // The slice must end by bit 64. StartBit 56 with length 16 ends at 72, so it
                    // gives "".
                    if ((startBit > 63) || ((startBit + length) > 64))
                    {
                        return "";
                    }
                    else
                    {
                        updatedData = (byte[])Utilities.ByteArrayBitSubset(canMessage.RawBytes, startBit, length).Clone();                     
                    }
                }
            }
            updatedDataLength = updatedData.Length;
            try
            {
                // Numeric cases decode only when the subset has exactly the type's width;
                // otherwise ret stays "". UInt16 raw 1000 with gain 0.1 and offset -40 gives "60".
                switch (dataType)
                {
                    case CanBusDataType.RawHex:
                        ret = Utilities.ByteArrayToHexString(updatedData);
                        break;
                    case CanBusDataType.RawDec:
                        ret = Utilities.ByteArrayToDecString(updatedData, " ");
                        break;
                    case CanBusDataType.RawBin:
                        ret = Utilities.ByteArrayToBinaryString(updatedData);
                        break;
                    case CanBusDataType.RawBit:                        
                        ret = (Utilities.ByteArrayIsBitSet(updatedData, startBit) == true) ? "1" : "0";                        
                        break;
                    case CanBusDataType.Float64:
                        if (updatedDataLength == 8)
                        {
                            // On a little-endian host, MSB bytes 0x01 0x02 are reversed and read
                            // as 0x0102, which is 258.
                            if (ByteOrder == "MSB")
                            {
                                Array.Reverse(updatedData);
                            }
                            ret = ((BitConverter.ToDouble(updatedData, 0)*Gain)+Offset).ToString();                            
                        }
                        break;
                    case CanBusDataType.SInt64:
                        if (updatedDataLength == 8)
                        {
                            if (ByteOrder == "MSB")
                            {
                                Array.Reverse(updatedData);
                            }
                            ret = ((BitConverter.ToInt64(updatedData, 0) * Gain) + Offset).ToString();
                        }
                        break;
                    case CanBusDataType.UInt64:
                        if (updatedDataLength == 8)
                        {
                            if (ByteOrder == "MSB")
                            {
                                Array.Reverse(updatedData);
                            }
                            ret = ((BitConverter.ToUInt64(updatedData, 0) * Gain) + Offset).ToString();
                        }
                        break;
                    case CanBusDataType.Float32:
                        if (updatedDataLength == 4)
                        {
                            if (ByteOrder == "MSB")
                            {
                                Array.Reverse(updatedData);
                            }
                            ret = ((BitConverter.ToSingle(updatedData, 0) * Gain) + Offset).ToString();
                        }
                        break;
                    case CanBusDataType.SInt32:
                        if (updatedDataLength == 4)
                        {
                            if (ByteOrder == "MSB")
                            {
                                Array.Reverse(updatedData);
                            }
                            ret = ((BitConverter.ToInt32(updatedData, 0) * Gain) + Offset).ToString();
                        }
                        break;
                    case CanBusDataType.UInt32:
                        if (updatedDataLength == 4)
                        {
                            if (ByteOrder == "MSB")
                            {
                                Array.Reverse(updatedData);
                            }
                            ret = ((BitConverter.ToUInt32(updatedData, 0) * Gain) + Offset).ToString();
                        }
                        break;
                    case CanBusDataType.SInt16:
                        if (updatedDataLength == 2)
                        {
                            if (ByteOrder == "MSB")
                            {
                                Array.Reverse(updatedData);
                            }
                            ret = ((BitConverter.ToInt16(updatedData, 0) * Gain) + Offset).ToString();
                        }
                        break;
                    case CanBusDataType.UInt16:
                        if (updatedDataLength == 2)
                        {
                            if (ByteOrder == "MSB")
                            {
                                Array.Reverse(updatedData);
                            }
                            ret = ((BitConverter.ToUInt16(updatedData, 0) * Gain) + Offset).ToString();
                        }
                        break;
                    case CanBusDataType.SInt8:
                        if (updatedDataLength == 1)
                        {
                            // The cast keeps the sign, so 0xFF is -1 before gain and offset.
                            ret = ((sbyte)updatedData[0] * Gain + Offset).ToString();
                        }
                        break;
                    case CanBusDataType.UInt8:
                        if (updatedDataLength == 1)
                        {
                            ret = (updatedData[0] * Gain + Offset).ToString();
                        }
                        break;
                    case CanBusDataType.Ascii:
                        ret = Utilities.ByteArrayToString(updatedData);
                        break;
                    default:
                        ret = "Unknown conversion type!";
                        break;
                }
            }
            catch
            {
                // Any exception from the helpers or BitConverter ends up as this text.
                ret = "Can not convert to this type!";
            }
            return ret;
        }

        /// <summary>
        /// Length of the frame's data array, not the frame's own ByteCount field.
        /// </summary>
        public int ByteCount
        {
            get { return canMessage.RawBytes.Length; }
        }

        public string DataType
        {
            get { return dataType.ToString(); }
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not a CanBusDataType member.
            set { dataType = (CanBusDataType)Enum.Parse(typeof(CanBusDataType), value); }
        }

        public string ByteOrder
        {
            get { return byteOrder; }
            set { byteOrder = value; }
        }

        public int StartBit
        {
            get { return startBit; }
            set { startBit = value; }
        }

        public int Length
        {
            get { return length; }
            set { length = value; }
        }

        /// <summary>
        /// Typed access to the same field that DataType exposes as a string.
        /// </summary>
        public CanBusDataType TransmitOrRenderDataType
        {
            get { return dataType; }
            set { dataType = value; }
        }

        public string VariableName
        {
            get { return variableName; }
            set { variableName = value; }
        }

        public string Notes
        {
            get { return notes; }
            set { notes = value; }
        }

        public double Gain
        {
            get { return gain; }
            set { gain = value; }
        }

        public double Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        public bool Orphaned
        {
            get { return orphaned; }
            set { orphaned = value; }
        }

        public bool Record
        {
            get { return record; }
            set { record = value; }
        }
    }

    /// <summary>
    /// One frame. The bus stores the first instance per key and overwrites its fields for each
    /// later frame.
    /// </summary>
    [Serializable]
    public class CanRxMessage
    {       
        private string channelNumber;
        private string messageId;
        public bool IsRemote { get; set; }
        private byte[] rawBytes;
        private DateTime timeStamp;
        private double hardwareTimeStamp;
        /// <summary>
        /// Chooses the mode of the HardwareTimeStamp setter: true stores the interval, false stores
        /// 1000 / interval.
        /// </summary>
        public bool DeltaAsMS=true;
        private double deltaMS;
        private long byteCount;
        private string txRx;
        private string node;
        private CanBusDataType liveRenderType;
        private CanBusDataType messageIDRenderType;
        private bool record;
        private string notes;

        public CanRxMessage()
        {
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the RawBytes array with the original.
        /// </summary>
        public CanRxMessage Copy()
        {
            return (CanRxMessage)MemberwiseClone();
        }

        public byte[] RawBytes
        {
            get { return rawBytes; }
            set { rawBytes = value; }
        }

        /// <summary>
        /// A data frame reports its array length. A remote frame carries no data, so it reports
        /// ByteCount instead.
        /// </summary>
        public int DLC
        {
            get 
            {
                if (IsRemote==false)
                {
                    return rawBytes.Length;
                }
                else
                {
                    return (int)byteCount;
                }
            }
            set { }
        }

        /// <summary>
        /// RawDec gives space-separated decimals; any other render type gives hex.
        /// </summary>
        public string DataAsString
        {
            get { 
              if (liveRenderType == CanBusDataType.RawDec)
              {
                    return Utilities.ByteArrayToDecString(rawBytes, " ");
              }
              else
              {
                    return Utilities.ByteArrayToHexString(rawBytes);
              }
            }
            set {}
        }

        public string MessageId
        {
            get { return messageId; }
            set { messageId = value; }
        }

        /// <summary>
        /// In RawHex mode, "x" marks are removed, the rest is parsed as decimal, and the result is
        /// shown as uppercase hex with "h " in front and "x" put back if there was one. "256" gives
        /// "h 100" and "2047x" gives "h 7FFx". Text that is not digits makes Convert.ToInt32 throw
        /// FormatException.
        /// </summary>
        public string MessageIdAsString
        {
            get {
                string idText = messageId;
                if (messageIDRenderType==CanBusDataType.RawHex)
                {
                    if (messageId.Contains("x"))
                    {
                        idText = idText.Replace("x", "");
                    }
                    idText = "h " + Convert.ToInt32(idText).ToString("X2");
                    if (messageId.Contains("x"))
                    {
                        idText+="x";
                    }
                    return idText;

                }
                else
                {
                  return messageId;
                }
            }
            set { }
        }

        public DateTime TimeStamp
        {
            get { return timeStamp; }
            set { timeStamp = value; }
        }

        public long ByteCount
        {
            get { return byteCount; }
            set { byteCount = value; }
        }

        /// <summary>
        /// While the stored stamp is still 0, DeltaMS is left as it is. A gap of 20 gives 20 in ms
        /// mode and 50 in rate mode. Equal stamps in rate mode divide by zero and give Infinity,
        /// not an exception.
        /// </summary>
        [Browsable(false)]
        public double HardwareTimeStamp
        {
            get { return hardwareTimeStamp; }
            set {
                if (hardwareTimeStamp != 0)
                {
                  if (DeltaAsMS)
                  {
                      DeltaMS = value - hardwareTimeStamp;
                  }
                  else
                  {
                      DeltaMS = 1 / ((value - hardwareTimeStamp) / 1000);
                  }
                }
                hardwareTimeStamp = value;
                
            }
        }

        public double DeltaMS
        {
            get { return deltaMS; }
            set { deltaMS = value; }
        }

        public string TxRx
        {
            get { return txRx; }
            set { txRx = value; }
        }

        public bool Record
        {
            get { return record; }
            set { record = value; }
        }

        public string ChannelNumber
        {
            get { return channelNumber; }
            set { channelNumber = value; }
        }

        /// <summary>
        /// Backs liveRenderType, which DataAsString reads.
        /// </summary>
        public CanBusDataType DataRenderType
        {
            get { return liveRenderType; }
            set { liveRenderType = value; }
        }

        public string Notes
        {
            get { return notes; }
            set { notes = value; }
        }

        public string Node
        {
            get { return node; }
            set { node = value; }
        }

        public CanBusDataType MessageIDRenderType
        {
            get { return messageIDRenderType; }
            set { messageIDRenderType = value; }
        }
               
    }

    /// <summary>
    /// The copy constructor and Load both add copies made by CanTxMessage's copy constructor. Each
    /// Add raises ListChanged, so a list the bus listens to wires up every item loaded.
    /// </summary>
    [Serializable]
    public class CanTxMessages : SortableBindingList<CanTxMessage>
    {
        public CanTxMessages()
        {
        }

        public CanTxMessages(CanTxMessages o)
        {
            foreach (CanTxMessage ctm in o)
            {
                Add(new CanTxMessage(ctm));
            }

        }

        /// <summary>
        /// Copies are appended after any items already present; nothing is cleared first.
        /// </summary>
        public void Load(CanTxMessages o)
        {
            foreach (CanTxMessage ctm in o)
            {
                Add(new CanTxMessage(ctm));
            }            
        }
    }      
}
