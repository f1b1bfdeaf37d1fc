using System;

namespace EPCommon.Model
{
    /// <summary>
    /// InfoEventArgs carries a notification sent by a channel
    /// </summary>
    public class InfoEventArgs : System.EventArgs
    {
        public EndPointFlag Type;

        /// <summary>
        /// Channel that sends this message.
        /// </summary>
        public int Channel;

        /// <summary>
        /// Name of some endpoint or formula, optional.
        /// </summary>
        public string Name;

        /// <summary>
        /// Information of InfoEventArgs
        /// </summary>
        public string Info;

        /// <summary>
        /// Ticket time of InfoEventArgs
        /// </summary>
        public long Ticket;

        public object Arg;

        public InfoEventArgs()
        {
        }
    }
}
