namespace Common_DataTypes
{
    /// <summary>
    /// The hooks a user script offers the simulator around receiving, auto responding and
    /// sending.
    /// </summary>
    public interface IAutoResponseScripting
    {
        void SimulatorFileLoaded();

        void SimulatorConnected();

        void SimulatorDisconnected();

        /// <summary>
        /// Builds messages from raw packets when the termination mode is Script; null while no
        /// message is complete.
        /// </summary>
        MessagePacket PacketReceived(DataPacket dataPacket);

        MessagePacket MessageReceived(MessagePacket messagePacket);

        /// <summary>
        /// Bytes to send instead of the auto response table's, or null to let the table answer.
        /// </summary>
        byte[] PreAutoResponseHandler(MessagePacket messagePacket);

        byte[] PostAutoResponseHandler(byte[] data);

        byte[] SendingBytesManipulationScript(byte[] data);
    }
}
