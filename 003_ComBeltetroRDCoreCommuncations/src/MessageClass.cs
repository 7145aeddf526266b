using System;

namespace Com.Beltetro.RD.Core.Communcations
{
    public enum MessageType
    {
        SessionControl,
        AppCommand,
        Text
    }

    public enum HostType
    {
        Server,
        XPlayCommander
    }

    /// <summary>
    /// The system of a host. A secure win2k3 client gets the server's key under an RSA key pair
    /// of its own; a winCE client brings the key.
    /// </summary>
    public enum OSType
    {
        Window9x,
        winCE,
        win2k3
    }

    public enum OpcodeType
    {
        Reply = 0
    }

    /// <summary>
    /// One message between two hosts. ConnectionID names the connection it came in on; a server
    /// sends a message without one to every connection.
    /// </summary>
    public class MessageClass
    {
        private string Message = string.Empty;

        public MessageClass(MessageType Type)
        {
            this.Type = Type;
        }

        public MessageType Type { get; private set; }

        public Guid ConnectionID { get; set; }

        public void SendMessage(string Message)
        {
            this.Message = Message;
        }

        public string ReadMessage()
        {
            return Message;
        }
    }
}
