using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

namespace Ozeki.MediaGateway.Audio
{
    /// <summary>
    /// Thread safe container for storing PCM audio data.
    /// </summary>
    class PCMAudioDataContainer
    {
        /// <summary>
        /// Signalled when new audio data is written.
        /// </summary>
        ManualResetEvent mWriteEvent;

        /// <summary>
        /// Event for the reader side.
        /// </summary>
        ManualResetEvent mReadEvent;

        /// <summary>
        /// Milliseconds the reader waits per poll in ReadAudioStream before it checks the queue
        /// again.
        /// </summary>
        private int _ReadWriteTimeout = 10;         //NOTE: do not touch

        private Queue<byte[]> queue;
        private Object locker;
        private int counter;

        /// <summary>
        /// Is the container for storing PCM audio data active. 
        /// </summary>
        public bool IsActive
        {
            get;
            set;
        }

        /// <summary>
        /// Is the container full of fake data.
        /// </summary>
        public bool IsFakeSample
        {
            get;
            set;
        }



        /// <summary>
        /// Class constructor.
        /// </summary>
        public PCMAudioDataContainer()
        {
            IsFakeSample = true;
            // Starts inactive, so ReadAudioStream returns null until IsActive is set to true.
            IsActive = false;
            locker = new Object();
            queue = new Queue<byte[]>();

            // create manual reseting event in no signallled state
            mWriteEvent = new ManualResetEvent(false);
            mReadEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Writes data to the container.
        /// </summary>
        /// <param name="data">PCM audio data.</param>
        public void WriteAudioStream(byte[] data)
        {
            lock (locker)
            {
                //keep only a limited number of packets in memory if the stream is not being read
                while (queue.Count > 40)
                {
                    // Drops the oldest packets first, so at most 41 remain after the enqueue
                    // below.
                    queue.Dequeue();
                }

                queue.Enqueue(data);

                //inform the reader thread that new audio data is available
                mWriteEvent.Set();
            }
        }

        /// <summary>
        /// Reads data from the container.
        /// </summary>
        /// <returns>PCM audio stream.</returns>
        public MemoryStream ReadAudioStream()
        {
            while (IsActive && queue.Count == 0)
            {
                // Reset before waiting so that only a write after this point ends the wait early;
                // otherwise the wait runs the full timeout and the loop checks again.
                mWriteEvent.Reset();

                //wait a short time for new data to arrive
                mWriteEvent.WaitOne(_ReadWriteTimeout);
               
            }

            lock (locker)
            {
                // Once inactive, null is returned even if packets are still queued; null too when
                // the container turned active after the wait ended on an empty queue.
                if (IsActive && queue.Count > 0)
                {
                    byte[] lastPacket = queue.Dequeue();

                    // The stream wraps the dequeued array without copying it.
                    MemoryStream stream = new MemoryStream(lastPacket);

                    return stream;
                }
                else
                {
                    return null;
                }
            }

        }
    }
}
