using System;
using System.Threading;

namespace TorvoTro.OFE.Util
{
    /// <summary>
    /// Use me with a using block like: using(ReadLockOn lock = new ReadLockOn(thing)) {}
    /// </summary>
    public sealed class ReadLockOn : IDisposable
    {
        private object disposeMutex = new object();
        private ReaderWriterLockSlim heldMutex;
        /// <summary>
        /// Use me with a using block like: using(ReadLockOn lock = new ReadLockOn(thing)) {}
        /// </summary>
        public ReadLockOn(ReaderWriterLockSlim mutex)
        {
            // The lock is taken in the constructor and released only by Dispose, so the guard must
            // be disposed on the same thread that created it. It is held only once taken, so a
            // failed take is never exited.
            mutex.EnterReadLock();
            heldMutex = mutex;
        }
        ~ReadLockOn()
        {
            // Reaching this means the guard was never disposed. ReaderWriterLockSlim is
            // thread-affine, so exiting the lock from the finalizer thread throws.
            Debug.LogFailure("ReadLockOn's finalizer should never be executed.");
            this.DisposeInternal();
        }
        public void Dispose()
        {
            this.DisposeInternal();
            GC.SuppressFinalize(this);
        }
        private void DisposeInternal()
        {
            // heldMutex is cleared under the lock, so calling Dispose again (or the finalizer
            // running) never exits the lock twice.
            lock (this.disposeMutex)
            {
                if (this.heldMutex != null)
                {
                    this.heldMutex.ExitReadLock();
                    this.heldMutex = null;
                }
            }
        }
    }
    /// <summary>
    /// Use me with a using block like: using(WriteLockOn lock = new WriteLockOn(whateverCollectionIJustCalledFun)) {}
    /// </summary>
    public sealed class WriteLockOn : IDisposable
    {
        private object disposeMutex = new object();
        private ReaderWriterLockSlim heldMutex;
        public WriteLockOn(ReaderWriterLockSlim mutex)
        {
            // The write lock is exclusive until Dispose runs, so every reader and writer waits on
            // it. It is held only once taken, so a failed take is never exited.
            mutex.EnterWriteLock();
            this.heldMutex = mutex;
        }
        ~WriteLockOn()
        {
            Debug.LogFailure("WriteLockOn's finalizer should never be executed.");
            this.DisposeInternal();
        }
        public void Dispose()
        {
            this.DisposeInternal();
            GC.SuppressFinalize(this);
        }
        private void DisposeInternal()
        {
            // heldMutex is cleared under the lock, so Dispose can be called more than once with
            // only one exit.
            lock (this.disposeMutex)
            {
                if (this.heldMutex != null)
                {
                    this.heldMutex.ExitWriteLock();
                    this.heldMutex = null;
                }
            }
        }
    }
}
