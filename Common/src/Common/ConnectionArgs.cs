namespace Common
{
    // what a communications handler reports about its connection
    public class ConnectionArgs
    {
        public ConnectionEventTypes connectionEventTypes { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// The socket error code where a SocketException caused the event, else 0.
        /// </summary>
        public int errorCode { get; set; }
    }
}
