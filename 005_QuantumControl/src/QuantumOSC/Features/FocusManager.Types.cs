/*
 * Holds the shared state of the focus manager and the dispatcher it uses to serialize work. There
 * are two DispatchCore instances: one runs queued commands, the other runs native focus-change
 * events carrying the focused path. Both link their cancellation to the manager's dispose token.
 * Each collection has its own lock, and the lifecycle flags share m_StateLock. FocusChanged is
 * raised from inside those dispatched handlers.
 */
using QECommon;

namespace QuantumOSC.Features;

internal sealed partial class FocusManager
{
    private readonly FocusManager.DispatchCore<FocusManager.FocusCommand> m_CommandCore;
    /// <summary>
    /// The message is the focused path reported by the native watcher; it may be null.
    /// </summary>
    private readonly FocusManager.DispatchCore<string?> m_FocusEventCore;
    private readonly CancellationTokenSource m_DisposeCancellationTokenSource;
    private readonly FocusWatcher m_FocusWatcher;
    /// <summary>
    /// Guards m_bStarted, m_bDisposed and m_bNativeMonitorStarted in the lifecycle and monitor
    /// methods.
    /// </summary>
    private readonly object m_StateLock = new();
    /// <summary>
    /// Guards both m_FocusStatuses and m_pCurrentFocusedPath.
    /// </summary>
    private readonly object m_FocusStatusLock = new();
    /// <summary>
    /// Every stored entry is written with Focused true. A source that loses focus has its entry
    /// removed rather than set to false.
    /// </summary>
    private readonly Dictionary<FOCUS_SOURCE, FocusStatusState> m_FocusStatuses = [];
    private readonly object m_RegistrationLock = new();
    private readonly object m_SourceRegistrationLock = new();
    private readonly object m_SourceEnableLock = new();
    private readonly Dictionary<FOCUS_SOURCE, IWindowFocusMonitorBinding> m_Registrations = [];
    private readonly Dictionary<FOCUS_SOURCE, int> m_SourceRegistrationCounts = [];
    private readonly HashSet<FOCUS_SOURCE> m_EnabledSources = [];
    private string? m_pCurrentFocusedPath = null;

    private enum FocusCommandType
    {
        QueryFocus,
        WatchTargetList,
        WatchTarget,
        UnwatchTarget,
        EnableSource,
        DisableSource,
    }

    /// <summary>
    /// Enable and disable commands carry a null Subscription. Watch commands leave Source at its
    /// default, because their handlers read the source from each subscription instead.
    /// </summary>
    private readonly record struct FocusCommand(
        FocusCommandType Type,
        FOCUS_SUBSCRIBE_INFO[]? Subscription,
        FOCUS_SOURCE Source = FOCUS_SOURCE.GAME_DETECTION);

    private readonly record struct FocusStatusState(
        string TargetPath,
        bool Focused);

    private bool m_bNativeMonitorStarted = false;
    private bool m_bStarted = false;
    private bool m_bDisposed = false;

    public event Action<FOCUS_STATUS_INFO>? FocusChanged;

    /// <summary>
    /// Wraps a message processor and its owner so that messages of one type run through a single
    /// handler. The handler gets a token that is cancelled on Stop or when the linked stopping
    /// token fires.
    /// </summary>
    private sealed class DispatchCore<TMessage>
    {
        private readonly MessageProcessor m_MessageProcessor = new();
        private readonly object m_MsgProcessorLocker = new();
        private readonly Action<TMessage, CancellationToken> m_Handler;
        private readonly MessageOwner m_MessageOwner;
        private readonly string m_Name;
        private CancellationTokenSource? m_pCancellationTokenSource;

        public DispatchCore(string pName, Action<TMessage, CancellationToken> pHandler)
        {
            QEDebug.QE.Verify(!string.IsNullOrWhiteSpace(pName));
            QEDebug.QE.Verify(pHandler != null);
            m_Name = pName;
            m_Handler = pHandler;
            m_MessageOwner = new(m_MessageProcessor);
        }

        /// <summary>
        /// Starting twice returns true without restarting. A non-null m_pCancellationTokenSource is
        /// the started marker and is set only after everything succeeded.
        /// </summary>
        public bool Start(CancellationToken stoppingToken)
        {
            lock (m_MsgProcessorLocker)
            {
                if (m_pCancellationTokenSource != null)
                {
                    return true;
                }

                CancellationTokenSource? pCancellationTokenSource = null;
                var bOwnerEnabled = false;
                // On any failure the owner is disabled again only if it was enabled, and the
                // linked token source is disposed. This leaves the core in its not-started state,
                // so Start can be retried.
                try
                {
                    pCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
                    m_MessageOwner.EnableOwner();
                    bOwnerEnabled = true;

                    var bStarted = m_MessageProcessor.Start();
                    if (!bStarted)
                    {
                        QEDebug.Log.Error($"{m_Name} failed to start message processor.");
                        m_MessageOwner.DisableOwner();
                        pCancellationTokenSource.Dispose();
                        return false;
                    }

                    m_pCancellationTokenSource = pCancellationTokenSource;
                    return true;
                }
                catch (Exception ex)
                {
                    if (bOwnerEnabled)
                    {
                        m_MessageOwner.DisableOwner();
                    }

                    pCancellationTokenSource?.Dispose();
                    QEDebug.Log.Error($"{m_Name} start failed. {ex}");
                    return false;
                }
            }
        }

        /// <summary>
        /// The token source is copied under the lock, and the work is queued outside it. The
        /// caller's ct is checked only before queueing; the handler receives the core's own token.
        /// </summary>
        public bool Submit(TMessage message, CancellationToken ct = default)
        {
            CancellationTokenSource pCancellationTokenSource;
            lock (m_MsgProcessorLocker)
            {
                var tokenSource = m_pCancellationTokenSource;
                if (tokenSource == null)
                {
                    QEDebug.Log.Error($"{m_Name} submit failed because dispatcher is not started.");
                    return false;
                }

                pCancellationTokenSource = tokenSource;
            }

            ct.ThrowIfCancellationRequested();
            m_MessageOwner.AsyncExecute(() => m_Handler(message, pCancellationTokenSource.Token));
            return true;
        }

        public void Stop(CancellationToken ct = default)
        {
            CancellationTokenSource pCancellationTokenSource;
            // Clearing the field under the lock first makes any Submit after this point fail,
            // while work already queued sees the cancelled token.
            lock (m_MsgProcessorLocker)
            {
                var tokenSource = m_pCancellationTokenSource;
                if (tokenSource == null)
                {
                    return;
                }

                pCancellationTokenSource = tokenSource;
                m_pCancellationTokenSource = null;
            }

            try
            {
                pCancellationTokenSource.Cancel();
                m_MessageProcessor.Stop(false);
                m_MessageOwner.DisableOwner();
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                QEDebug.Log.Error($"{m_Name} stop failed. {ex}");
            }
            finally
            {
                // Disposed in every case, after cancellation and the processor stop have been
                // attempted.
                pCancellationTokenSource.Dispose();
            }
        }
    }
}
