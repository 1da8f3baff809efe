using QECommon;

namespace QEService.Feature.Common
{
    /// <summary>
    /// Serializes async commands on an owner's queue so that an in-flight command's
    /// completion callback runs before the next queued command starts. If new commands
    /// arrive while one is in flight, only the most recent one is retained (intermediate
    /// values are discarded).
    /// </summary>
   internal sealed class SerializedAsyncCommandQueue
    {
        public SerializedAsyncCommandQueue(MessageOwner messageOwner) 
        {
           te = messageOwner;
        }
        
        /// <summary>
        /// Invokes the specified action with its completion token or marks the action as pending execution depending
        /// on whether a previous action is running.
        /// </summary>
        /// <remarks>Use this method to serialize asynchronous actions so that no more than one overlaps.
        /// If a previous action is still running, the new action is queued and will be executed after the current one
        /// completes. Actions should call the provided token when complete
        /// to ensure proper sequencing.</remarks>
        /// <param name="task">The action to execute. This action is provided with a completion token that should be invoked when the action
        /// has finished its work.</param>
       public void Invoke(Action<Action> task)
       {
           if(te.IsWorkThread())
           {
                InvokeInternal(task);
                return;
           }

           te.AsyncExecute(new Action(()=>
           {
               InvokeInternal(task);
           }), null);
        }

       private void InvokeInternal(Action<Action> task)
       {
           m_pTask = null;
           switch(m_SyncStatus)
           {
               case SYNC_DEVICE_STATUS.IDLE:
               {
                    m_SyncStatus = SYNC_DEVICE_STATUS.SYNCING;
                    task.Invoke(OnTaskCompleted);
               }
               break;
               case SYNC_DEVICE_STATUS.SYNCING:
               case SYNC_DEVICE_STATUS.PENDING:
               {
                    m_SyncStatus = SYNC_DEVICE_STATUS.PENDING;
                    m_pTask = task;
               }
               break;
               case SYNC_DEVICE_STATUS.CANCELLED:
               break;
               default:
               {
                    QEDebug.QE.Verify(false, $"[Nanoleaf] Unexpected SyncStatus={m_SyncStatus}");
                }
               break;
           }
        }
       private void OnTaskCompleted()
       {
           if(te.IsWorkThread())
           {
               OnActionCompletedInternal();
               return;
           }

           te.AsyncExecute(new Action(()=> 
           { 
               OnActionCompletedInternal();
           }),null);
       }

       private void OnActionCompletedInternal()
       {
            switch (m_SyncStatus)
            {
                case SYNC_DEVICE_STATUS.SYNCING:
                {
                    m_SyncStatus = SYNC_DEVICE_STATUS.IDLE;
                }
                break;
                case SYNC_DEVICE_STATUS.PENDING:
                {
                    m_SyncStatus = SYNC_DEVICE_STATUS.SYNCING;
                    var task = m_pTask;
                    m_pTask = null; 
                    task?.Invoke(OnTaskCompleted);

                    if (task == null)
                        m_SyncStatus = SYNC_DEVICE_STATUS.IDLE;
                }
                break;
                case SYNC_DEVICE_STATUS.CANCELLED:
                {
                    m_SyncStatus = SYNC_DEVICE_STATUS.IDLE;
                }
                break;
                default:
                {
                    QEDebug.QE.Verify(false, $"[Nanoleaf] Unexpected SyncStatus={m_SyncStatus}");
                }
                break;
            }
       }

       private enum SYNC_DEVICE_STATUS
       {
           IDLE,
           SYNCING,
           PENDING,
           CANCELLED,
       }
       MessageOwner te;
       SYNC_DEVICE_STATUS m_SyncStatus = SYNC_DEVICE_STATUS.IDLE;
       Action<Action>? m_pTask = null;
    }
}
