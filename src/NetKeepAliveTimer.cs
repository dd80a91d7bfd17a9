/*
 * Wraps a thread-pool timer that stays dormant until Start, then calls the handler every
 * _intervalMs, five minutes by default. Start, SetInterval, Stop and the tick all lock _syncRoot,
 * which a caller can supply so that its own code serializes with the handler.
 */
using System.Diagnostics;
using Timer = System.Threading.Timer;

namespace TelriRio
{
    /// <summary>
    /// Runs a short callback every _intervalMs milliseconds until stopped; once Stop runs the timer is
    /// disposed and Start has no effect.
    /// </summary>
    public class NetKeepAliveTimer
    {
        Timer _timer;
        readonly Action _onTimeout;      // 호출자가 넘겨주는 짧은 핸들러
        readonly object _syncRoot;
        private int _intervalMs = 300000;

        bool _isActive;
        int _callbackPending;
        /// <summary>
        /// Incremented on each construction; nothing in this class lowers it.
        /// </summary>
        public static int keepAliveTimerCount;

        public NetKeepAliveTimer(Action onTimeout, object syncRoot = null)
        {
            Interlocked.Increment(ref keepAliveTimerCount);
            _onTimeout = onTimeout ?? throw new ArgumentNullException(nameof(onTimeout));
            _syncRoot = syncRoot ?? new object();
            // Infinite due time and period create the timer without scheduling it.
            _timer = new Timer(_ => OnTimer(), null, Timeout.Infinite, Timeout.Infinite);
        }


        public void Start()
        {
            lock (_syncRoot)
            {
                if (_timer == null) return;
                _isActive = true;
                ResetTimeout();
            }
        }
        public void Start(int milliseconds)
        {
            lock (_syncRoot)
            {
                _intervalMs = milliseconds;
                Start();
            }
        }
        public void SetInterval(int milliseconds)
        {
            lock (_syncRoot)
            {
                // Ignored while stopped, so it cannot touch a disposed timer; _timer is non-null
                // whenever _isActive is true.
                if (!_isActive || _intervalMs == milliseconds) return;
                _intervalMs = milliseconds;
                ResetTimeout(); // 실행 중이면 바로 반영
            }
        }
        public void Stop()
        {
            lock (_syncRoot)
            {
                _isActive = false;
                _timer?.Dispose();
                _timer = null;
            }
        }
        void ResetTimeout()
        {
            // Callers hold _syncRoot; Change restarts the countdown, so a new interval counts from
            // now.
            _timer.Change(_intervalMs, _intervalMs);
        }
        private void OnTimer()
        {
            // Timer ticks can overlap on pool threads, so a tick that arrives while an earlier
            // handler call is still running is dropped instead of waiting on the lock.
            if (Interlocked.CompareExchange(ref _callbackPending, 1, 0) != 0) return;
            try
            {
                lock (_syncRoot)
                {
                    //try and stop
                    if (!_isActive) return;

                    try
                    {
                        // 짧은 핸들러만 실행: 큐잉 + 작은 원자적 업데이트
                        _onTimeout();
                    }
                    catch (Exception ex)
                    {
                        // 핸들러가 예외를 던져도 재부팅 루프를 막기 위해 타이머 끔
                        Stop();
                        Trace.TraceError("KeepAlive callback failed: {0}", ex);
                    }
                }
            }
            finally
            {
                Volatile.Write(ref _callbackPending, 0);
            }
        }
    }
}
