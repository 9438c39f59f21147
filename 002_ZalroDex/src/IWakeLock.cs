/*
 * Declares a contract with separate calls to take and release a lock.
 */
namespace ZalroDex
{
    public interface IWakeLock
    {
        void Lock();

        void Unlock();
    }
}
