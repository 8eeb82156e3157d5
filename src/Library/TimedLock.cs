/*
 * Wraps Monitor so that waiting for a lock gives up after 30 seconds with a TimeoutException
 * instead of blocking, and the Dispose at the end of a using block releases the monitor again.
 */
using System;
using System.Threading;

namespace PELDEBEX.Library.CommonLibrary
{
    /// <summary>
    /// A lock taken with a time-out, released when disposed: <c>using( TimedLock.Lock( obj ) ) { ... }</c>.
    /// </summary>
    public struct TimedLock : IDisposable
    {
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds( 30 );

        private readonly object m_target;

        private TimedLock( object target )
        {
            m_target = target;
        }

        public static TimedLock Lock( object target )
        {
            // TryEnter also re-enters a monitor the thread already holds, so each Lock needs its
            // own Dispose on that thread before others can enter.
            if( !Monitor.TryEnter( target, DefaultTimeout ) )
                throw new TimeoutException( "Timed out waiting for a lock." );

            return new TimedLock( target );
        }

        public void Dispose()
        {
            Monitor.Exit( m_target );
        }
    }
}
