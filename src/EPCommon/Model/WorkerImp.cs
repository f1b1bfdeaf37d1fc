using System;
using Torrozo.Core.Util;

namespace EPCommon.Model
{
    /// <summary>
    /// WorkerImp holds a channel id and forwards notifications of that channel
    /// </summary>
    public class WorkerImp
    {
        /// <summary>
        /// Handler that receives the notifications of this worker
        /// </summary>
        public EventHandler _handler;

        /// <summary>
        /// Channel id, should be filled when constructed
        /// </summary>
        public int channel;

        /// <summary>
        /// Constructing a worker with given channel id
        /// </summary>
        /// <param name="id">Channel id</param>
        public WorkerImp(int id)
        {
            channel = id;
        }

        /// <summary>
        /// Message exchange entry point with other module, which could be listening on it
        /// </summary>
        /// <param name="e">Message items wait to be sent</param>
        protected void Notify(InfoEventArgs e)
        {
            e.Channel = channel;
            _handler?.Invoke(this, e);
        }
    }
}
