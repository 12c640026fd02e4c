/*
 * A non-generic queue that also carries an abort flag; Clear resets the flag to false before
 * emptying the queue, so a cleared queue always starts unaborted.
 */
using System.Net.Sockets;
using System.Collections;
using ZalraNo.Model;

namespace ZalraNo.Connection
{
    internal class CommandQueue : Queue
    {
        private bool m_AbortOperation = false;
        public bool AbortOperation
        {
            get { return m_AbortOperation; }
            set { m_AbortOperation = value; }
        }
        public override void Clear()
        {
            m_AbortOperation = false;
            base.Clear();
        }
        public CommandQueue() : base()
        {
        }
    }
}
