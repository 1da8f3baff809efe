/*
 * Coordinates firmware-over-the-air upgrades between a controlling client, an external updater
 * process and the attached products. A client start command is turned into processor start info
 * from per-product chip group configs, and the updater executable is launched. The updater's
 * connection, progress and finish reports then arrive over a second IPC channel. Every status
 * change goes through NotifyState, which publishes the state and, for terminal states, takes
 * products out of upgrade mode and clears the shared start info. Products with several chip groups
 * are upgraded group by group, with DeviceReady and DeviceNotReady following the device as it
 * re-enumerates between groups.
 */
namespace QEService 
{
  using System.Collections.Generic;
  using System.Diagnostics;
  using QECommon;
  using QECommon.FOTA;
  using QEDebug;
  using QEHID;
  using QEIPC;
  using ServiceIPC = QECommon.ServiceIPC;
  using QEQFP;
  using System.IO;
  using System;
  using System.Timers;
  using System.Threading;

  // IPC path=QE_FOTA_CONTROL
  // IPC path=QE_FOTA_PROCESS
  internal partial class ProductManager
  {
    public class FOTAService : IClientConnectionListener
                             , ICommandListened<QECommon.FOTA.FOTAControllerStartNextCmd>
                             , ICommandListened<QECommon.FOTA.FOTAControllerConfirmCmd>
                             , ICommandListened<QECommon.FOTAStopOTANotifyAckProp>
    {
      /// <summary>
      /// Compared with the connection info string in OnClientConnected and OnClientDisconnected to
      /// recognise the updater's own connection.
      /// </summary>
      public const  string IPC_PATH                 = "QE_FOTA";
      /// <summary>
      /// GetProcessor returns one of these names as the file to launch, and KillProcess matches
      /// running process names against both.
      /// </summary>
      public const  string FOTA_PROCESSOR           = "QuantumFWUpdater";
      public const  string FOTA_PROCESSOR_LEGACY    = "QuantumFWUpdaterLegacy";
      private const string IPC_CONTROL_PATH         = "QE_FOTA_CONTROL";
      private const string IPC_PROCESS_PATH         = "QE_FOTA_PROCESS";
      /// <summary>
      /// Milliseconds the launched updater has to connect before the upgrade fails; the 200 below
      /// bounds the wait for the stop acknowledgement.
      /// </summary>
      private const int    WAIT_PROCESSOR_INTERVAL  = 10 * 1000;
      private const int    WAIT_STOPOTA_ACK_TIMEOUT = 200;
      private const float  PROGRESS_STEP            = 1.0F; // 每个产品只有百分之一精度认为有效；1.3 -> 1.4 无效， 1.3 -> 2.4 有效

      /// <summary>
      /// Last progress value that was logged; only the log line is throttled by PROGRESS_STEP.
      /// </summary>
      private float m_Progress;
      /// <summary>
      /// m_pChipGroup is the group currently being written and supplies progress weights;
      /// m_pExpectedChipGroup is the next group awaited after one finishes.
      /// </summary>
      private ChipGroup?     m_pChipGroup;
      private ChipGroup?     m_pExpectedChipGroup;
      /// <summary>
      /// True from the updater's connection until it finishes, disconnects or is force-killed.
      /// </summary>
      private volatile bool  m_bStarted;
      /// <summary>
      /// A weak reference does not keep the owning manager alive; each use verifies that the target
      /// still exists.
      /// </summary>
      private readonly WeakReference<ProductManager>            m_Manager;
      private readonly ProductChipConfig                        m_ProductChipConfig   = new ProductChipConfig();
      private readonly ServiceIPC                               m_ControlIPC          = new ServiceIPC();
      private readonly ServiceIPC                               m_ProcessIPC          = new ServiceIPC();
      private readonly System.Timers.Timer                      m_WaitProcessorTimer  = new System.Timers.Timer();
      private readonly System.Timers.Timer                      m_WaitStopOTAAckTimer = new System.Timers.Timer();
      /// <summary>
      /// Product name whose completion awaits TryFinish; empty when nothing is pending.
      /// IsStartedUpgrade reports false while it is set.
      /// </summary>
      private string                                            m_ExpectedFinishInfo  = string.Empty;

      private readonly FOTAControllerStartCmd      .Service  m_FOTAControllerStartCmd   = new FOTAControllerStartCmd      .Service();
      private readonly FOTAControllerStartNextCmd  .Service  m_FOTAControllerStartNextCmd = new FOTAControllerStartNextCmd  .Service();
      private readonly FOTAControllerConfirmCmd    .Service  m_FOTAControllerConfirmCmd   = new FOTAControllerConfirmCmd    .Service();

      /// <summary>
      /// Status, progress and finished notifications go to the controlling client on the control
      /// channel.
      /// </summary>
      private readonly FOTAControllerStatusProp    .Service  m_FOTAControllerStatusProp   = new FOTAControllerStatusProp    .Service();
      private readonly FOTAControllerProgressProp  .Service  m_FOTAControllerProgressProp = new FOTAControllerProgressProp  .Service();
      private readonly FOTAFinishedProp            .Service  m_FOTAFinishedProp           = new FOTAFinishedProp            .Service();

      /// <summary>
      /// Start info is the shared record of the current upgrade; most handlers read it with Get,
      /// modify a copy and Notify it back.
      /// </summary>
      private readonly FOTAProcessorStartInfoProp  .Service  m_FOTAProcessorStartInfoProp = new FOTAProcessorStartInfoProp  .Service();
      private readonly FOTAProcessorStatusInfoProp .Service  m_FOTAProcessorStatusInfoProp= new FOTAProcessorStatusInfoProp .Service();
      private readonly FOTAProcessorFinishedProp   .Service  m_FOTAProcessorFinishedProp  = new FOTAProcessorFinishedProp  .Service();
      private readonly FOTAProcessorChipStartedProp.Service  m_FOTAProcessorChipStartedProp=new FOTAProcessorChipStartedProp.Service();
      private readonly FOTAProcessorChipProgressProp.Service m_FOTAProcessorChipProgressProp=new FOTAProcessorChipProgressProp.Service();
      private readonly FOTAProcessorChipFinishedProp.Service m_FOTAProcessorChipFinishedProp= new FOTAProcessorChipFinishedProp.Service();

      private readonly FOTAControllerDamageInfoProp.Service m_FOTAControllerDamageInfoProp = new FOTAControllerDamageInfoProp.Service();
      private readonly FOTAProcessorDeviceDisconnectedProp.Service m_FOTAProcessorDeviceDisconnectedProp = new FOTAProcessorDeviceDisconnectedProp.Service();
      private readonly FOTAProcessorDeviceConnectedProp.Service m_FOTAProcessorDeviceConnectedProp = new FOTAProcessorDeviceConnectedProp.Service();

      /// <summary>
      /// Stop notification and its acknowledgement travel on the process channel.
      /// </summary>
      private readonly FOTAStopOTANotifyProp.Service m_FOTAStopOTANotifyProp = new FOTAStopOTANotifyProp.Service();
      private readonly FOTAStopOTANotifyAckProp.Service m_FOTAStopOTANotifyAckProp = new FOTAStopOTANotifyAckProp.Service();

      public FOTAService( ProductManager manager )
      {
        m_Manager                      = new WeakReference<ProductManager>( manager );

        // Both timers fire once and are restarted explicitly for each wait.
        m_WaitProcessorTimer.AutoReset = false;
        m_WaitProcessorTimer.Interval  = WAIT_PROCESSOR_INTERVAL;
        m_WaitProcessorTimer.Elapsed  += OnWaitProcessorConnectTimeout;

        m_WaitStopOTAAckTimer.AutoReset = false;
        m_WaitStopOTAAckTimer.Interval = WAIT_STOPOTA_ACK_TIMEOUT;
        m_WaitStopOTAAckTimer.Elapsed += OnWaitStopOTAAckTimeout;
      }

      /// <summary>
      /// Every bound product is expected to have been unbound by finalization.
      /// </summary>
      ~FOTAService()
      {
        QEDebug.QE.Verify( m_ProductChipConfig.Empty() );
      }

      /// <summary>
      /// Control-channel members face the controlling client, and process-channel members face the
      /// updater. Properties with change callbacks are bound before they are registered.
      /// </summary>
      public bool Register()
      {
        m_FOTAControllerStartCmd     .Register( m_ControlIPC,  OnControllerStarted      );
        m_FOTAControllerStartNextCmd .Register( m_ControlIPC,  this                     );
        m_FOTAControllerConfirmCmd   .Register( m_ControlIPC,  this                     );

        // Status, progress and damage info start at their defaults; CheckDeviceState treats the
        // default state as idle.
        m_FOTAControllerStatusProp   .Register( m_ControlIPC, null, default ); 
        m_FOTAControllerProgressProp .Register( m_ControlIPC, null, (float) 0.0 ); 
        m_FOTAControllerDamageInfoProp.Register( m_ControlIPC, null, default );
        m_FOTAFinishedProp           .Register( m_ControlIPC );

        m_FOTAProcessorStartInfoProp .Register( m_ProcessIPC    );

        m_FOTAProcessorStatusInfoProp.Bind( OnProcessorStatusChanged );
        m_FOTAProcessorStatusInfoProp.Register( m_ProcessIPC    );
        m_FOTAProcessorFinishedProp  .Register( m_ProcessIPC, OnProcessorFinished );

        m_FOTAProcessorChipStartedProp.Register( m_ProcessIPC, OnProcessorChipStarted );
        m_FOTAProcessorChipProgressProp.Bind( OnProcessorProgressChanged );
        m_FOTAProcessorChipProgressProp.Register( m_ProcessIPC );
        m_FOTAProcessorChipFinishedProp.Register( m_ProcessIPC, OnProcessorChipFinished );

        m_FOTAProcessorDeviceDisconnectedProp.Register( m_ProcessIPC );
        m_FOTAProcessorDeviceConnectedProp.Register( m_ProcessIPC );

        m_FOTAStopOTANotifyProp      .Register( m_ProcessIPC );
        m_FOTAStopOTANotifyAckProp   .Register( m_ProcessIPC, this );
        
        return true;
      }

      public void Unregister()
      {
        
        // Members are unregistered in reverse registration order, and each Unbind follows its
        // property's Unregister.
        m_FOTAStopOTANotifyAckProp   .Unregister( m_ProcessIPC );
        m_FOTAStopOTANotifyProp .Unregister();

        m_FOTAProcessorDeviceConnectedProp.Unregister();
        m_FOTAProcessorDeviceDisconnectedProp.Unregister();

        m_FOTAProcessorChipFinishedProp.Unregister( m_ProcessIPC );
        m_FOTAProcessorChipProgressProp.Unregister( m_ProcessIPC );
        m_FOTAProcessorChipProgressProp.Unbind();
        m_FOTAProcessorChipStartedProp .Unregister( m_ProcessIPC );
        m_FOTAProcessorFinishedProp    .Unregister( m_ProcessIPC );

        m_FOTAProcessorStatusInfoProp  .Unregister( m_ProcessIPC );
        m_FOTAProcessorStatusInfoProp.Unbind();
        m_FOTAProcessorStartInfoProp   .Unregister( m_ProcessIPC );

        m_FOTAFinishedProp             .Unregister();
        m_FOTAControllerDamageInfoProp .Unregister( m_ControlIPC );
        m_FOTAControllerProgressProp   .Unregister( m_ControlIPC );
        m_FOTAControllerStatusProp     .Unregister( m_ControlIPC );

        m_FOTAControllerConfirmCmd     .Unregister( m_ControlIPC );
        m_FOTAControllerStartNextCmd   .Unregister( m_ControlIPC );
        m_FOTAControllerStartCmd       .Unregister( m_ControlIPC );
      }

      public bool Start( QEIPC.Service ipc )
      {
        // The control channel is stopped again if the process channel fails, so a false return
        // leaves neither running. The connection listener is bound only after both succeed.
        if( !m_ControlIPC.Start( ipc, IPC_CONTROL_PATH ) ) {
          QEDebug.Log.Error( "control ipc start failed. " + IPC_CONTROL_PATH );
          return false;
        }
        if( !m_ProcessIPC.Start( ipc, IPC_PROCESS_PATH ) ) {
          QEDebug.Log.Error( "process ipc start failed. " + IPC_PROCESS_PATH );
          m_ControlIPC.Stop();
          return false;
        }
        ipc.BindClientConnectionListener( this );
        return true;
      }

      public void Stop( QEIPC.Service ipc )
      {
        // Start leaves either both channels running or neither, so the process channel's state
        // stands for both.
        if( m_ProcessIPC.IsStarted() ) {
          ipc.UnbindClientConnectionListener( this );
          m_ProcessIPC.Stop();
          m_ControlIPC.Stop();
          StopTimer();
        }
      }

      private void StopTimer()
      {
        m_WaitProcessorTimer .Stop();
        m_WaitStopOTAAckTimer.Stop();
      }

      public void BindProduct( string productName, in FOTA_CHIP_GROUP_CONFIG config )
      {
        // A product's configs must be bound before an upgrade; otherwise the ContainsKey checks in
        // ProductChipConfig fail.
        m_ProductChipConfig.Register( productName, in config );
      }

      public void UnbindProduct( string productName, ushort vendor, ushort product )
      {
        m_ProductChipConfig.Unregister( productName, vendor, product );
      }

      /// <summary>
      /// Runs on a timer thread when the launched updater has not connected in time. NotifyState
      /// takes the lock itself.
      /// </summary>
      private void OnWaitProcessorConnectTimeout( object? sender, ElapsedEventArgs e )
      {
        QEDebug.Log.Error( "[FOTA] Wait processor connect timeout." );
        this.NotifyState( FOTAState.FOTA_ERROR );
      }

      /// <summary>
      /// Fires when the updater has not acknowledged the stop notification in time; the process is
      /// killed just as after an acknowledgement.
      /// </summary>
      private void OnWaitStopOTAAckTimeout( object? sender, ElapsedEventArgs e )
      {
        QEDebug.Log.Error( "[FOTA] Wait StopOTA ack timeout." );
        ForceKillFirmwareUpdater();
      }

      /// <summary>
      /// Central state publisher. The status info copies product and chip group from the current
      /// start info before later steps may clear it. Monitor locks are re-entrant, so callers
      /// already holding lock(this) can call this.
      /// </summary>
      private void NotifyState( in FOTAState state )
      {
        lock( this ) {
          FOTA_PROCESSOR_START_INFO clientContext = m_FOTAProcessorStartInfoProp.Get();
          FOTA_STATUS_INFO info;
          info = new FOTA_STATUS_INFO();
          info.ProductInfo        = clientContext.ProductInfo;
          info.eState             = state;
          info.eChipGroupType     = clientContext.eChipGroupType;

          m_FOTAControllerStatusProp.Notify( in info );
          QEDebug.Log.Info( $"[FOTA] Status={state}" );
          // ERROR, DEVICE_DISCONNECTED and UPDATE_MCU_FINISHED take products out of upgrade mode,
          // drop any pending finish and clear the start info.
          if( FOTAState.FOTA_ERROR == state || FOTAState.FOTA_DEVICE_DISCONNECTED == state || FOTAState.FOTA_UPDATE_MCU_FINISHED == state) {
            this.StopUpgrade( in clientContext );
            m_ExpectedFinishInfo = string.Empty;
            {
              FOTA_PROCESSOR_START_INFO startInfo = new FOTA_PROCESSOR_START_INFO();
              m_FOTAProcessorStartInfoProp.Notify( in startInfo );
            }

          }
          // FINISHED, ERROR and DEVICE_DISCONNECTED publish the finished notification. ERROR and
          // DEVICE_DISCONNECTED take both branches. FINISHED takes only this one, so it does not
          // call StopUpgrade, and UPDATE_MCU_FINISHED takes only the first.
          if( FOTAState.FOTA_FINISHED             == state ||
              FOTAState.FOTA_ERROR                == state ||
              FOTAState.FOTA_DEVICE_DISCONNECTED  == state ) {
            FOTA_PROCESSOR_START_INFO startInfo = new FOTA_PROCESSOR_START_INFO();
            {
              m_FOTAFinishedProp.Set( new OTA_FINISHED_NOTIFICATION_INFO() { State = state } );
              m_FOTAProcessorStartInfoProp.Notify( startInfo );
            }
          }
        }
      }

      /// <summary>
      /// Copies the client's request fields, then fills VID/PID, chip IDs, processor and chip file
      /// paths from the product's group of the requested type. Returns false when that group's
      /// GetConfig fails, as on a hash mismatch or unpack failure.
      /// </summary>
      private bool UpdateChipGroupConfig( in FOTA_CLIENT_START_INFO clientStartinfo, ref FOTA_PROCESSOR_START_INFO processorStartInfo )
      {
        processorStartInfo.ProductInfo.ProductName             = clientStartinfo.ProductName;
        processorStartInfo.ProductInfo.DeviceID                = clientStartinfo.DeviceID;
        processorStartInfo.ProductInfo.SerialNumber            = clientStartinfo.SerialNumber;
        processorStartInfo.ProductInfo.PackagePath             = clientStartinfo.PackagePath;
        processorStartInfo.ProductInfo.PackageHash             = clientStartinfo.PackageHash;
        processorStartInfo.eChipGroupType   = clientStartinfo.eChipGroupType;
        processorStartInfo.eUpgradeMode     = clientStartinfo.eUpgradeMode;
        processorStartInfo.bIsCycleUpgrade  = clientStartinfo.bIsCycleUpgrade;
        processorStartInfo.CurrentTime      = clientStartinfo.CurrentTime;
        processorStartInfo.TotalTimes       = clientStartinfo.TotalTimes;

        if( m_ProductChipConfig.UpdateProcessorStartInfo( ref processorStartInfo ) ) {
          // The client's VID/PID override the group's first hardware ID only when both are
          // non-zero; a request with PID 0 keeps the configured pair.
          if( 0 != clientStartinfo.VID && 0 != clientStartinfo.PID ) {
            processorStartInfo.ProductInfo.VID = clientStartinfo.VID;
            processorStartInfo.ProductInfo.PID = clientStartinfo.PID;
          }
          return true;
        }
        return false;
      }

      /// <summary>
      /// On a successful start the connect timer begins, and the updater must connect on the
      /// process channel before it fires. Disposing the Process object releases only the local
      /// handle; the started process keeps running.
      /// </summary>
      private void LaunchProcessor( in FOTA_PROCESSOR_START_INFO processorStartInfo ) 
      {
        ProcessStartInfo startInfo = new ProcessStartInfo() {
          FileName = processorStartInfo.Processor,
          WorkingDirectory = QECommon.UtilPath.GetCurrentProcessFolder()
        };
        try {
          using( Process process = new Process() ) {
            process.StartInfo = startInfo;
            if( process.Start() ) {
              lock( this ) {
                m_WaitProcessorTimer.Start();
              }
              return;
            }
            QEDebug.Log.Error( $"[FOTA] Start process failed. Path=" + processorStartInfo.Processor );
          }
        }
        catch( Exception e ) {
          QEDebug.Log.Error( $"[FOTA] Start process exception. Path=" + processorStartInfo.Processor + "\r\n    " + e.Message );
        }
        // Reached after a false Start as well as after an exception.
        this.NotifyState( FOTAState.FOTA_ERROR );
      }


      /// <summary>
      /// Completes an upgrade whose expected finish state was not FINISHED once the named product
      /// reports back. Any other name leaves state unchanged and returns false.
      /// </summary>
      public bool TryFinish( string fotaProductName )
      {
        lock(this) {
          if ( m_ExpectedFinishInfo == fotaProductName ) {
            m_ExpectedFinishInfo = string.Empty;
            this.NotifyState( FOTAState.FOTA_FINISHED );

            FOTA_PROCESSOR_START_INFO startInfo = new FOTA_PROCESSOR_START_INFO();
            m_FOTAProcessorStartInfoProp.Notify( in startInfo );
            return true;
          }
          return false;
        }
      }

      /// <summary>
      /// Only in an idle or finished state: a device that shows up under one of its product's DFU
      /// IDs is reported as damaged. Example: in state ERROR, a device at a group's DFU VID/PID
      /// publishes damage info with its path and then FOTA_DAMAGE. During an upgrade, nothing
      /// happens.
      /// </summary>
      private void CheckDeviceState( ushort vid, ushort pid, in DEVICE_INFO deviceInfo )
      {
        lock( this ) {
          FOTAState state = m_FOTAControllerStatusProp.Get().eState;
          if ( state == default( FOTAState )
           ||  state == FOTAState.FOTA_FINISHED
           ||  state == FOTAState.FOTA_ERROR
           ||  state == FOTAState.FOTA_UNSUCCESSFULLY ){
            if ( m_ProductChipConfig.IsDFU( deviceInfo.ProductName, vid, pid ) ) {
              FOTA_CLIENT_DAMAGE_INFO damageInfo = this.m_FOTAControllerDamageInfoProp.Get();
              damageInfo.ProductInfo.VID                 = vid;
              damageInfo.ProductInfo.PID                 = pid;
              damageInfo.ProductInfo.ProductName         = deviceInfo.ProductName;
              damageInfo.ProductInfo.SerialNumber        = deviceInfo.SerialNumber;
              damageInfo.ProductInfo.DeviceID            = deviceInfo.DeviceID;
              damageInfo.DevicePath          = deviceInfo.DevicePath;
              // GetChipGroup matches normal or DFU IDs, so a DFU device resolves to its own group.
              ChipGroup group = m_ProductChipConfig.GetChipGroup( in damageInfo.ProductInfo );
              damageInfo.eChipGroupType      = group.GetChipGroupType();
              this.m_FOTAControllerDamageInfoProp.Notify( in damageInfo );
              this.NotifyState( FOTAState.FOTA_DAMAGE );
            }
          }
        }
      }

      public void DeviceReady( in DEVICE_INFO deviceInfo )
      {
        lock( this ) {
          // While the next chip group is awaited, only a device matching that group's normal or
          // DFU IDs is taken; others are ignored and skip the damage check.
          if ( m_FOTAControllerStatusProp.Get().eState == FOTAState.FOTA_WAIT_NEXT_GROUP ) {
            QEDebug.QE.Verify( null != m_pExpectedChipGroup );
            if ( m_pExpectedChipGroup.IsChipGroup( deviceInfo.VendorID, deviceInfo.ProductID ) ) {
              FOTA_PROCESSOR_START_INFO startInfo = m_FOTAProcessorStartInfoProp.Get();
              // TryUpdateNextProcessorStartInfo or DeviceNotReady cleared the path, so it must be
              // empty here.
              QEDebug.QE.Verify( 0 == startInfo.DevicePath1.Length );
              startInfo.ProductInfo.VID           = deviceInfo.VendorID;
              startInfo.ProductInfo.PID           = deviceInfo.ProductID;
              startInfo.ProductInfo.DeviceID      = deviceInfo.DeviceID;
              startInfo.DevicePath1               = deviceInfo.DevicePath;
              startInfo.ProductInfo.SerialNumber  = deviceInfo.SerialNumber;
              m_FOTAProcessorStartInfoProp.Notify( in startInfo );
              // GROUP_FINISHED then waits for the client's StartNext command, which launches the
              // updater with this device path.
              this.NotifyState( FOTAState.FOTA_GROUP_FINISHED );
            }
            return;
          }
          this.CheckDeviceState( deviceInfo.VendorID, deviceInfo.ProductID, in deviceInfo );
        }
      }

      /// <summary>
      /// Undoes transitions that depend on a device being present. The awaited device leaving
      /// reverts GROUP_FINISHED to WAIT_NEXT_GROUP, a damaged device leaving resets to READY, and
      /// any removal during an MCU update is an error. Removals in other states are ignored.
      /// </summary>
      public void DeviceNotReady( ushort vid, ushort pid, string devicePath )
      {
        lock( this ) {
          FOTA_STATUS_INFO context = m_FOTAControllerStatusProp.Get();

          if (  context.eState == FOTAState.FOTA_GROUP_FINISHED ) {
            QEDebug.QE.Verify( null != m_pExpectedChipGroup );
            FOTA_PROCESSOR_START_INFO startInfo = m_FOTAProcessorStartInfoProp.Get();
            // Only the exact recorded device counts; another device with the same IDs but a
            // different path is ignored.
            if ( startInfo.ProductInfo.VID == vid 
              && startInfo.ProductInfo.PID == pid 
              && startInfo.DevicePath1 == devicePath ) {
              startInfo.ProductInfo.DeviceID   = string.Empty;
              startInfo.DevicePath1            = string.Empty;
              startInfo.ProductInfo.SerialNumber     = string.Empty;
              m_FOTAProcessorStartInfoProp.Notify( in startInfo );
              this.NotifyState( FOTAState.FOTA_WAIT_NEXT_GROUP );
            }
            return;
          }

          if ( context.eState == FOTAState.FOTA_DAMAGE ) {
            m_FOTAProcessorStartInfoProp      .Notify( new FOTA_PROCESSOR_START_INFO());
            m_FOTAControllerDamageInfoProp    .Notify( new FOTA_CLIENT_DAMAGE_INFO());
            this.NotifyState( FOTAState.FOTA_READY );
            return;
          }

          if ( context.eState == FOTAState.FOTA_UPDATING_MCU ) {
            this.NotifyState( FOTAState.FOTA_ERROR );
            return;
          }
        }
      }

      public void FOTADeviceDisconnected( string devicePath )
      {
        // Published on the process channel whatever the current state.
        m_FOTAProcessorDeviceDisconnectedProp.Set( new FOTA_DEVICE_DISCONNECT( devicePath ) );
      }

      public void FOTADeviceConnected( ushort vid, ushort pid, string devicePath )
      {
        m_FOTAProcessorDeviceConnectedProp.Set( new FOTA_DEVICE_CONNECT() {
          DevicePath = devicePath,
          PID = pid,
          VID = vid
        } );
      }

      public FOTAState GetFOTAState()
      {
        // Reads without taking the lock.
        return m_FOTAControllerStatusProp.Get().eState;
      }
      
      /// <summary>
      /// Records an externally driven state change for the product at vid/pid. The start info
      /// carries only those IDs, and productName becomes the pending finish name, so
      /// IsStartedUpgrade reports false for it until TryFinish or a terminal state clears it.
      /// </summary>
      public void UpdateStatus( in FOTAState state, ushort vid, ushort pid, string productName  )
      {
        lock( this ) {
          FOTA_PROCESSOR_START_INFO startInfo = new FOTA_PROCESSOR_START_INFO();
          startInfo.ProductInfo.VID = vid;
          startInfo.ProductInfo.PID = pid;
          m_ExpectedFinishInfo = productName;
          m_FOTAProcessorStartInfoProp.Notify( in startInfo );
          this.NotifyState( in state );
        }
      }

      public void UpdateStatus( in FOTAState state )
      {
        lock( this ) {
          this.NotifyState( in state );
        }
      }

      public void UpdateMCUFOTAProgress(in float progress)
      {
        lock( this ) {
          // Valid only while the state is UPDATING_MCU; the value is published without
          // PROGRESS_STEP throttling.
          QEDebug.QE.Verify( FOTAState.FOTA_UPDATING_MCU == m_FOTAControllerStatusProp.Get().eState );
          m_FOTAControllerProgressProp.Notify( progress );
        }
      }

      /// <summary>
      /// Puts into upgrade mode every online device at the start info's VID/PID that matches its
      /// device ID or, when non-empty, its first device path.
      /// </summary>
      public void StartUpgrade( in FOTA_PROCESSOR_START_INFO info )
      {
        QEDebug.QE.Verify( m_Manager.TryGetTarget( out ProductManager? pManager ) && pManager != null );
        List<DEVICE_INFO> devInfo = pManager.GetDeviceInfoList( info.ProductInfo.VID, info.ProductInfo.PID );
        foreach( DEVICE_INFO info1 in devInfo ) {
          if( info1.DeviceID == info.ProductInfo.DeviceID
             || ( info1.DevicePath.Length > 0 && info1.DevicePath == info.DevicePath1 ) ) {
            pManager.DeviceStartUpgrade( info1.DeviceID );
          }
        }
      }

      /// <summary>
      /// Stops by product name rather than by device: every product whose chip groups include the
      /// VID/PID is told to stop.
      /// </summary>
      public void StopUpgrade( in FOTA_PROCESSOR_START_INFO info )
      {
        QEDebug.QE.Verify( m_Manager.TryGetTarget( out ProductManager? pManager ) && pManager != null );
        List<string> productNames = m_ProductChipConfig.GetProductNames( info.ProductInfo.VID, info.ProductInfo.PID );
        foreach( string name in productNames ) {
          pManager.DeviceStopUpgrade( name );
        }
      }

      /// <summary>
      /// True only when the name belongs to a product matching the current start info's VID/PID and
      /// no finish is pending.
      /// </summary>
      public bool IsStartedUpgrade( string fotaProductName )
      {
        lock( this ) {
          FOTA_PROCESSOR_START_INFO processorInfo = m_FOTAProcessorStartInfoProp.Get();
          List<string> productNames = m_ProductChipConfig.GetProductNames( processorInfo.ProductInfo.VID, processorInfo.ProductInfo.PID );

          foreach ( string productName in productNames ) {
            if ( productName == fotaProductName ) {
              return m_ExpectedFinishInfo.Length == 0;
            }
          }
          return false;
        }
      }

      /// <summary>
      /// Handles the client's start command. It builds the start info, resolves the device by ID,
      /// records its path, serial and actual VID/PID, and publishes the result. It then puts the
      /// device into upgrade mode and launches the updater. On a config or lookup failure, the
      /// partial start info is still published before ERROR.
      /// </summary>
      private void OnControllerStarted( in FOTA_CLIENT_START_INFO info )
      {
        lock( this ) {
          FOTA_PROCESSOR_START_INFO startInfo = new FOTA_PROCESSOR_START_INFO();
          
          if( false == UpdateChipGroupConfig( in info, ref startInfo ) ) {
            QEDebug.Log.Error( $"[FOTA] Start upgrade failed. The config is invalid. Mode={startInfo.eUpgradeMode} DeviceInfo={startInfo.ProductInfo.PrintInfo()}" );
            m_FOTAProcessorStartInfoProp.Notify( in startInfo );
            this.NotifyState( FOTAState.FOTA_ERROR );
            return;
          }
          QEDebug.QE.Verify( m_Manager.TryGetTarget( out ProductManager? pManager ) && pManager != null );
          DEVICE_INFO deviceInfo = pManager.GetDeviceInfo( startInfo.ProductInfo.DeviceID );
          // GetDeviceInfo returns a default struct for an unknown ID, and its null path marks the
          // device as missing.
          if( null == deviceInfo.DevicePath ) {            
            QEDebug.Log.Error( $"[FOTA] Start upgrade failed. The device is not found. Mode={startInfo.eUpgradeMode} DeviceID={startInfo.ProductInfo.DeviceID}" );
            m_FOTAProcessorStartInfoProp.Notify( in startInfo );
            this.NotifyState( FOTAState.FOTA_ERROR );
            return;
          }
          startInfo.DevicePath1 = deviceInfo.DevicePath;
          startInfo.ProductInfo.SerialNumber = deviceInfo.SerialNumber;
          startInfo.ProductInfo.VID = deviceInfo.VendorID;
          startInfo.ProductInfo.PID = deviceInfo.ProductID;
          QEDebug.Log.Info( $"[FOTA] Start upgrade. Mode={info.eUpgradeMode} DeviceInfo={startInfo.ProductInfo.PrintInfo()}" );
          m_FOTAProcessorStartInfoProp.Notify( in startInfo );
          this.StartUpgrade( in startInfo );
          LaunchProcessor( in startInfo );
        }
      }

      // IPC Command Listener
      void ICommandListened<FOTAControllerStartNextCmd>.OnExecute()
      {
        // StartNext launches the updater for the group that OnProcessorFinished prepared, using
        // the device path recorded by DeviceReady.
        lock( this ) {
          FOTA_PROCESSOR_START_INFO startInfo = m_FOTAProcessorStartInfoProp.Get();
          QEDebug.QE.Verify( true == startInfo.ProductInfo.Valid() );
          if( 0 == startInfo.DevicePath1.Length ) {
            QEDebug.Log.Error( $"[FOTA] Start upgrade failed. The device path is empty. Mode={startInfo.eUpgradeMode} DeviceInfo={startInfo.ProductInfo.PrintInfo()}" );
            this.NotifyState( FOTAState.FOTA_ERROR );
            return;
          }
          QEDebug.Log.Info( "[FOTA] Start upgrade. " + startInfo.ProductInfo.PrintInfo() );
          LaunchProcessor( in startInfo );
        }
      }

      void ICommandListened<FOTAControllerConfirmCmd>.OnExecute()
      {
        // Confirm returns the controller to empty status, zero progress, no pending finish and
        // empty start info. The status is reset only if it still carries a product.
        lock( this ) {
          QEDebug.Log.Info( "[FOTA] Confirm upgrade. expected finished info=" + m_ExpectedFinishInfo );
          FOTA_STATUS_INFO context = m_FOTAControllerStatusProp.Get();
          if ( context.ProductInfo.Valid() ) {
            m_FOTAControllerStatusProp.Notify( new FOTA_STATUS_INFO() );
          }
          m_FOTAControllerProgressProp.Notify( 0.0F );
          m_ExpectedFinishInfo = string.Empty;
          m_FOTAProcessorStartInfoProp.Notify( new FOTA_PROCESSOR_START_INFO() );
        }
      }

      void ICommandListened<FOTAStopOTANotifyAckProp>.OnExecute()
      {
        // The acknowledgement cancels the timeout before the kill, so the kill does not run a
        // second time from the timer.
        QEDebug.Log.Info( "[FOTA] StopOTA notify success." );
        m_WaitStopOTAAckTimer.Stop();
        ForceKillFirmwareUpdater();
      }

      // IPC Property Listener
      private void OnProcessorStatusChanged( in FOTA_PROCESSOR_STATUS_INFO info )
      {
        // Status report from the updater. When no valid start info exists yet, it is rebuilt from
        // the reported product and group, products are put into upgrade mode, and STARTED is
        // published. In every valid case, progress tracking restarts for the reported group.
        QEDebug.Log.Info( $"[FOTA] Refresh processor status." );
        if ( false == info.ProductInfo.Valid() ) {
          QEDebug.Log.Error( "[FOTA] Refresh processor status invalid." );
          return;
        }
        lock( this ) {
          FOTA_PROCESSOR_START_INFO startInfo    = m_FOTAProcessorStartInfoProp.Get();
          if ( false == startInfo.ProductInfo.Valid() ) {
            startInfo.ProductInfo        = info.ProductInfo;
            startInfo.eChipGroupType = info.eChipGroupType;
            m_ProductChipConfig.UpdateProcessorStartInfo( ref startInfo );
            m_FOTAProcessorStartInfoProp.Notify( in startInfo );
            this.StartUpgrade( in startInfo );
            this.NotifyState( FOTAState.FOTA_STARTED );
          }
          m_Progress = (float) 0.0;
          m_pExpectedChipGroup = null;
          // Progress callbacks Verify this is non-null, so it must be set before they arrive.
          m_pChipGroup = m_ProductChipConfig.GetChipGroup( in info.ProductInfo );
        }
      }

      private void OnProcessorChipStarted( in FOTA_CHIP_START_INFO_LIST infoList )
      {
        // Only the first Count entries of the fixed-size array are meaningful.
        QEDebug.QE.Verify( true == infoList.Count <= infoList.InfoList.Length );

        string chipList = "";
        for ( int i = 0 ; i < infoList.Count; i++ ) {
           chipList += $"{infoList.InfoList[ i ]},";
        }
        QEDebug.Log.Info( $"[FOTA] Chip started, ChipCount={infoList.Count}, Chips='{chipList}'." );
      }

      /// <summary>
      /// Converts per-chip progress to an overall percent using the group's weights and publishes
      /// every value. Example: with m_Progress 10.0, a value of 10.8 is published but not logged,
      /// while 11.2 is logged and stored.
      /// </summary>
      private void OnProcessorProgressChanged( in FOTA_CHIP_PROGRESS_LIST progressList )
      {
        QEDebug.QE.Verify( null != m_pChipGroup );
        float progress = m_pChipGroup.GetProgress( in progressList );
        if ( ( m_Progress + PROGRESS_STEP ) < progress ) {
          m_Progress = progress;
          FOTA_PROCESSOR_START_INFO startInfo = m_FOTAProcessorStartInfoProp.Get();
          QEDebug.Log.Info( $"[FOTA] Type={startInfo.eChipGroupType} Progress={progress:F2}");
        }
        m_FOTAControllerProgressProp.Notify( in progress );
      }

      private void OnProcessorChipFinished( in FOTA_CHIP_FINISH_INFO_LIST infoList )
      {
        // Error codes are logged from the first entry only.
        QEDebug.QE.Verify( true == infoList.Count <= infoList.InfoList.Length );

        string chipList = "";
        for ( int i = 0 ; i < infoList.Count; i++ ) {
          chipList += $"{infoList.InfoList[ i ].eChipID},";
        }
        QEDebug.Log.Info( $"[FOTA] Chip finished, ChipCount={infoList.Count}, Chips={chipList}, ErrorCode={infoList.InfoList[ 0 ].ErrorCode}, ErrorEngineCode={infoList.InfoList[ 0 ].EngineErrorCode}" );
      }

      /// <summary>
      /// The updater finished one chip group. Zero faults advance to the next group or complete the
      /// product; any fault ends in ERROR or DEVICE_DISCONNECTED.
      /// </summary>
      private void OnProcessorFinished( in FOTA_FINISHED_INFO info )
      {
        lock( this ) {
          m_bStarted = false;
          FOTA_PROCESSOR_START_INFO startInfo = m_FOTAProcessorStartInfoProp.Get();
          QEDebug.Log.Info( $"[FOTA] Processor finished, productName={startInfo.ProductInfo.ProductName}, success={info.Successful}, faults={info.Faults}" );

          if ( 0 == info.Faults ) {
            // Per-chip firmware files are deleted, and a failed delete only logs. With
            // ENCODE_NORMAL, the first chip's file is the package itself.
            QEDebug.QE.Verify(true == startInfo.ChipsCount <= startInfo.ChipInfo.Length);
            for( uint i = 0; i < startInfo.ChipsCount; ++i ) {
              try {
                if( File.Exists( startInfo.ChipInfo[ i ].FilePath ) ) {
                  File.Delete( startInfo.ChipInfo[ i ].FilePath );
                }
              }
              catch( Exception e ) {
                QEDebug.Log.Warning( $"[FOTA] Chip upgrade finished, delelte firmware file failed. Path={startInfo.ChipInfo[ i ].FilePath}, exception: {e.Message} " );
              }
            }

            // True when a later group exists; m_pExpectedChipGroup is then null only if preparing
            // that group's config failed.
            if ( m_ProductChipConfig.TryUpdateNextProcessorStartInfo( ref startInfo, ref m_pExpectedChipGroup ) ) {
              if ( m_pExpectedChipGroup == null ) {
                QEDebug.Log.Error( "[FOTA] Prepare next chip group failed." );
                this.NotifyState( FOTAState.FOTA_ERROR );
                return;
              }
              QEDebug.QE.Verify( m_pExpectedChipGroup != null );
              QEDebug.QE.Verify( m_Manager.TryGetTarget( out ProductManager? pManager ) && pManager != null );
              // The next group's device may appear under normal or DFU IDs, so both are searched.
              // Zero matches wait in WAIT_NEXT_GROUP for DeviceReady, one match launches the
              // updater at once, and two or more report a conflict.
              List<DEVICE_INFO> deviceInfoNormalList   = pManager.GetDeviceInfoList( m_pExpectedChipGroup.GetVID(), m_pExpectedChipGroup.GetPID() );
              List<DEVICE_INFO> deviceInfoDFUList      = pManager.GetDeviceInfoList( m_pExpectedChipGroup.GetVIDInDFU(), m_pExpectedChipGroup.GetPIDInDFU() );
              List<DEVICE_INFO> deviceInfoTotalList = new List<DEVICE_INFO>();
              deviceInfoTotalList.AddRange( deviceInfoNormalList );
              deviceInfoTotalList.AddRange( deviceInfoDFUList );
              if ( deviceInfoTotalList.Count > 1 ) {
                m_FOTAProcessorStartInfoProp.Notify( in startInfo );
                this.NotifyState( FOTAState.FOTA_MULTI_DEVICE_CONFLICT );
              }
              else if ( deviceInfoTotalList.Count == 1 ) {
                startInfo.DevicePath1           = deviceInfoTotalList[ 0 ].DevicePath;
                startInfo.ProductInfo.SerialNumber    = deviceInfoTotalList[ 0 ].SerialNumber;
                // When the single device is the DFU one, the DFU IDs replace the normal IDs that
                // GetConfig wrote.
                if ( deviceInfoDFUList.Count == 1 ) {
                  startInfo.ProductInfo.VID              = m_pExpectedChipGroup.GetVIDInDFU();
                  startInfo.ProductInfo.PID              = m_pExpectedChipGroup.GetPIDInDFU();
                }

                m_FOTAProcessorStartInfoProp .Notify( in startInfo );
                // A matched device with an empty path is handled like no device.
                if ( startInfo.DevicePath1.Length != 0 )
                  LaunchProcessor( in startInfo );
                else
                  this.NotifyState( FOTAState.FOTA_WAIT_NEXT_GROUP );
              }
              else {
                m_FOTAProcessorStartInfoProp .Notify( in startInfo );
                this.NotifyState( FOTAState.FOTA_WAIT_NEXT_GROUP );
              }
              return;
            }
            else {
              // delete file
              try {
                if( File.Exists( startInfo.ProductInfo.PackagePath ) ) {
                  File.Delete( startInfo.ProductInfo.PackagePath );
                }
              }
              catch( Exception e ) {
                QEDebug.Log.Warning( $"[FOTA] Upgrade finished, delete firmware file failed. Path={startInfo.ProductInfo.PackagePath}, exception: {e.Message} " );
              }
              // Last group done: the package is deleted and products leave upgrade mode. The
              // finish state comes from the product's first group, using its DFU variant when the
              // final VID/PID are that group's DFU IDs. Any state other than FINISHED records the
              // product name so TryFinish can complete it later.
              this.StopUpgrade( in startInfo );
              List<ChipGroup> groups = m_ProductChipConfig.GetChipGroups( startInfo.ProductInfo.ProductName );
              QEDebug.QE.Verify( 0 < groups.Count );
              FOTAState expectedState  = FOTAState.FOTA_READY;
              if( groups[ 0 ].IsDFU( startInfo.ProductInfo.VID, startInfo.ProductInfo.PID ) )
                expectedState          = groups[ 0 ].GetExpectedDFUFinishState();
              else
                expectedState          = groups[ 0 ].GetExpectedFinishState();
              if( expectedState != FOTAState.FOTA_FINISHED )
                m_ExpectedFinishInfo   = startInfo.ProductInfo.ProductName;
              this.NotifyState( expectedState );
              return;
            }
          }
          else {
            // For proxy chip groups and two named products, a failure is classified by reopening
            // the device path: if it still opens, the upgrade failed; otherwise the device is
            // reported disconnected. Other products go straight to ERROR.
            if( startInfo.eChipGroupType == ChipGroupType.CHIP_PROXY ||
                startInfo.ProductInfo.ProductName == "Q950BaseStation" ||
                startInfo.ProductInfo.ProductName == "Q950XBaseStation"
                ) {
              Device device = new Device();
              try {
                if ( true == device.Open( startInfo.DevicePath1 ) ) {
                  this.NotifyState( FOTAState.FOTA_ERROR );
                }
                else {
                  this.NotifyState( FOTAState.FOTA_DEVICE_DISCONNECTED );
                }
                return;
              }
              catch ( Exception e ) {
                QEDebug.Log.Error( "[FOTA] FOTA finished try open device failed. " + e.Message );
                this.NotifyState( FOTAState.FOTA_ERROR );
                return;
              }
              finally {
                // The device is closed on every path, including after a successful open.
                device.Close();
              }
            }
            this.NotifyState( FOTAState.FOTA_ERROR );
          }
        }
      }

      // IClientConnectionListener
      public void OnClientConnected( string id, string info )
      {
        // Only the updater's own connection counts; it cancels the connect timeout and moves the
        // state to STARTED.
        if ( IPC_PATH != info ) {
          return;
        }
        lock( this ) {
          // A second updater connection before the first has finished fails this check.
          QEDebug.QE.Verify( false == m_bStarted );
          m_WaitProcessorTimer.Stop();
          m_bStarted = true;

          this.NotifyState( FOTAState.FOTA_STARTED );
        }
      }

      /// <summary>
      /// Kills any running updater under either executable name. When none was found, started and
      /// pending-finish state are cleared here instead: WAIT_NEXT_GROUP becomes ERROR, and a
      /// wait-for-reconnect state returns to READY.
      /// </summary>
      private void ForceKillFirmwareUpdater()
      {
        QEDebug.Log.Warning( $"QuantumApp disconnected, force kill firmware updater process." );

        if ( !FOTAService.KillProcess( new string[] {
          FOTAService.FOTA_PROCESSOR,
          FOTAService.FOTA_PROCESSOR_LEGACY
        } ) ) {
          lock( this ) {
            m_bStarted = false;
            m_ExpectedFinishInfo = string.Empty;
            FOTA_STATUS_INFO context = m_FOTAControllerStatusProp.Get();
            if ( context.eState == FOTAState.FOTA_WAIT_NEXT_GROUP ) {
              this.NotifyState( FOTAState.FOTA_ERROR );
            }
            else if ( context.eState == FOTAState.FOTA_WAIT_RECONNECT || context.eState == FOTAState.FOTA_WAIT_RECONNECT_WIRELESS ) {
              this.NotifyState( FOTAState.FOTA_READY );
            }
          }
        }
      }

      public void OnClientDisconnected( string id, string info )
      {
        // Other clients matter only when the one whose info is QE_APPLICATION disconnects; the
        // updater is then asked to stop. When the updater itself disconnects while started, the
        // upgrade fails unless it was finished or waiting for a reconnect.
        if ( IPC_PATH != info ) {
          if( "QE_APPLICATION" == info ) {
            // The timer starts before the notification goes out. If it started afterwards, an
            // immediate acknowledgement would stop an idle timer, which would then still fire and
            // kill again.
            m_WaitStopOTAAckTimer.Start();
            m_FOTAStopOTANotifyProp.Execute();
          }
          return;
        }

        lock( this ) {
          if( m_bStarted ) {
            m_bStarted = false;
            FOTA_STATUS_INFO context = m_FOTAControllerStatusProp.Get();
            if ( context.eState != FOTAState.FOTA_WAIT_RECONNECT
              && context.eState != FOTAState.FOTA_WAIT_RECONNECT_WIRELESS
              && context.eState != FOTAState.FOTA_FINISHED ) {
              this.NotifyState( FOTAState.FOTA_ERROR );
            }
          }
        }

      }

      #region ChipGroup
      /// <summary>
      /// One upgrade stage of a product: its chips with their progress weights, the IDs it appears
      /// under in normal and DFU mode, the updater to launch, and the finish states to expect. The
      /// constructor builds an unpacker that maps each chip ID to its binary name and suffix; a
      /// duplicate chip ID makes Dictionary.Add throw.
      /// </summary>
      public class ChipGroup
      {
        private readonly FOTA_CHIP_GROUP_CONFIG m_Config;
        private readonly Unpackage  m_Unpackage;

        public ChipGroup( in FOTA_CHIP_GROUP_CONFIG config )
        {
          m_Config = config;
          System.Collections.Generic.Dictionary<FirmwareTypeValue,QEQFP.CHIP_NAME_CONFIG> chipNameConfigDict = new Dictionary<FirmwareTypeValue, CHIP_NAME_CONFIG>();
          foreach( CHIP_CONFIG chipConfig in m_Config.ChipConfigs ) {
            chipNameConfigDict.Add( chipConfig.eChipID, new CHIP_NAME_CONFIG() { BinaryName = chipConfig.BinaryName, Suffix = chipConfig.Suffix } );
          }
          m_Unpackage = new Unpackage( config.PacketProductName, chipNameConfigDict );
        }

        /// <summary>
        /// Sums each configured chip's Percent weight scaled by its reported progress. Chips
        /// missing from the report count as fully done until every reported chip is matched, and
        /// chips after that point add nothing. Example: weights A 40, B 60 with only B reported at
        /// 50 gives 40 + 30 = 70; only A at 50 gives 20.
        /// </summary>
        public float GetProgress( in FOTA_CHIP_PROGRESS_LIST info )
        {
          QEDebug.QE.Verify( true == info.Count <= info.ProgressList.Length );
          float totalPercent      = 0.0F;
          int   validChipCount    = 0;
          for( int i = 0; i < m_Config.ChipConfigs.Length; ++i ) {
            bool chipValid = false;
            for( int index = 0; index < info.Count; ++index ) {
              if( m_Config.ChipConfigs[ i ].eChipID == info.ProgressList[ index ].eChipID ) {
                totalPercent             += m_Config.ChipConfigs[ i ].Percent
                                             * info.ProgressList[ index ].Progress / 100.0F;
                // 存在芯片未完成
                chipValid                = true;
                validChipCount++;
                break;
              }
            }
            // 进度已完成
            if ( chipValid == false ) {
              totalPercent               += m_Config.ChipConfigs[ i ].Percent;
            }
            // Stopping once all reported chips are matched keeps later, not yet started chips at
            // zero.
            if ( validChipCount == info.Count ) {
              break;
            }
          }
          QEDebug.QE.Verify( totalPercent <= 100.0F );

          return totalPercent;
        }

        public ushort GetVID()
        {
          // The first hardware ID is the group's primary identity; ApplyConfig appends
          // alternatives after it.
          QEDebug.QE.Verify( m_Config.HardwareIDList.Count > 0 );
          return m_Config.HardwareIDList[ 0 ].VID;
        }

        public ushort GetPID()
        {
          QEDebug.QE.Verify( m_Config.HardwareIDList.Count > 0 );
          return m_Config.HardwareIDList[ 0 ].PID;
        }

        public ushort GetVIDInDFU()
        {
          return m_Config.HardwareIDInDfu.VID;
        }

        public ushort GetPIDInDFU()
        {
          return m_Config.HardwareIDInDfu.PID;
        }

        public ChipGroupType GetChipGroupType()
        {
          return m_Config.ChipGroupType;
        }

        public void ApplyConfig( in VID_PID hardwareID )
        {
          // m_Config is readonly, but the list it refers to can still be changed.
          m_Config.HardwareIDList.Add( hardwareID );
        }

        /// <summary>
        /// Fills the start info from this group and resolves per-chip file paths. The package hash
        /// is checked first, so a mismatching package is never unpacked. ENCODE_NORMAL uses the
        /// package as the first chip's file, ENCODE_QFP unpacks it into ChipInfo, and any other
        /// type fails.
        /// </summary>
        public bool GetConfig( ref FOTA_PROCESSOR_START_INFO info )
        {
          QEDebug.QE.Verify( true == info.ChipInfo.Length >= m_Config.ChipConfigs.Length );
          QEDebug.QE.Verify( true == m_Config.HardwareIDList.Count > 0 );

          info.ProductInfo.VID                                                   = m_Config.HardwareIDList[ 0 ].VID;
          info.ProductInfo.PID                                                   = m_Config.HardwareIDList[ 0 ].PID;
          info.eChipGroupType                                 = m_Config.ChipGroupType;
          info.eUpgradeComponentsType                         = m_Config.UpgradeComponentsType;
          int chipconfigIndex                                                   = 0;
          for( ; chipconfigIndex < m_Config.ChipConfigs.Length; ++chipconfigIndex ) {
            info.ChipInfo[ chipconfigIndex ].eChipID            = m_Config.ChipConfigs[ chipconfigIndex ].eChipID;
          }
          info.ChipsCount                                       = (ushort)m_Config.ChipConfigs.Length;
          info.Processor                                        = GetProcessor( m_Config.eProcessorType );

          if ( info.ProductInfo.PackageHash != UtilEncrypt.ComputeSHA256( info.ProductInfo.PackagePath ) ) {
            QEDebug.Log.Error( "[FOTA] Hash verify failed." );
            return false;
          }

          switch( m_Config.EncodeType ) {
            case BinaryEncodeType.ENCODE_NORMAL: {
              info.ChipInfo[ 0 ].FilePath                        = info.ProductInfo.PackagePath;
              return true;
            }
            case BinaryEncodeType.ENCODE_QFP : {
              return m_Unpackage.UnpackFile( info.ProductInfo.PackagePath, ref info.ChipInfo );
            }
          }
          QEDebug.QE.Verify( false, $"[FOTA] Unknonw encode type={m_Config.EncodeType}." );
          return false;
        }

        public bool IsChipGroup( ushort vid, ushort pid )
        {
          return this.IsNormal( vid, pid ) || this.IsDFU( vid, pid );
        }

        public bool IsChipGroup( ChipGroupType chipGroupType )
        {
          return this.GetChipGroupType() == chipGroupType;
        }

        public bool IsNormal( ushort vid, ushort pid )
        {
          foreach ( VID_PID hardwareID in m_Config.HardwareIDList ) {
            if ( hardwareID.VID == vid && hardwareID.PID == pid ) {
              return true;
            }
          }
          return false;
        }

        public bool IsDFU( ushort vid, ushort pid )
        {
          // DFU mode has a single ID pair, unlike the normal-mode list.
          return m_Config.HardwareIDInDfu.VID == vid && m_Config.HardwareIDInDfu.PID == pid;
        }

        public FOTAState GetExpectedFinishState()
        {
          // Both finish-state getters return one of the four states that
          // ProductChipConfig.Register accepts.
          QEDebug.QE.Verify( m_Config.ExpectedFinishState == FOTAState.FOTA_WAIT_REPLUG            ||
                            m_Config.ExpectedFinishState == FOTAState.FOTA_WAIT_RECONNECT         ||
                            m_Config.ExpectedFinishState == FOTAState.FOTA_WAIT_RECONNECT_WIRELESS||
                            m_Config.ExpectedFinishState == FOTAState.FOTA_FINISHED );

          return m_Config.ExpectedFinishState;
        }

        public FOTAState GetExpectedDFUFinishState()
        {
          QEDebug.QE.Verify( m_Config.ExpectedDFUFinishState == FOTAState.FOTA_WAIT_REPLUG            ||
                            m_Config.ExpectedDFUFinishState == FOTAState.FOTA_WAIT_RECONNECT         ||
                            m_Config.ExpectedDFUFinishState == FOTAState.FOTA_WAIT_RECONNECT_WIRELESS||
                            m_Config.ExpectedDFUFinishState == FOTAState.FOTA_FINISHED );

          return m_Config.ExpectedDFUFinishState;
        }

        public static string GetProcessor( ProcessorType type )
        {
          // The result is used as ProcessStartInfo.FileName; an unknown type yields an empty
          // string.
          switch( type ) {
            case ProcessorType.PROCESSOR_LEGACY: {
              return FOTAService.FOTA_PROCESSOR_LEGACY;
            }
            case ProcessorType.PROCESSOR_NEW : {
              return FOTAService.FOTA_PROCESSOR;
            }
          }
          QEDebug.QE.Verify( false );
          return "";
        }

        public static bool ExistChipGroup( ushort vendor, ushort product, List<ChipGroup> chipGroups )
        {
          foreach ( ChipGroup chipGroup in chipGroups ) {
            if ( chipGroup.IsChipGroup( vendor, product ) ) {
              return true;
            }
          }
          return false;
        }

        public static ChipGroup? GetChipGroup( ChipGroupType chipGroupType, List<ChipGroup> chipGroups )
        {
          foreach ( ChipGroup chipGroup in chipGroups ) {
            if ( chipGroup.IsChipGroup( chipGroupType ) ) {
              return chipGroup;
            }
          }
          return null;
        }
      }
      #endregion

      #region ChipGroup Configuration
      /// <summary>
      /// Chip groups per product, keyed by product name. List order is registration order and is
      /// also upgrade order: TryUpdateNextProcessorStartInfo moves to the group after the current
      /// one.
      /// </summary>
      public class ProductChipConfig
      {
        private readonly SortedList<string, List<ChipGroup>> m_Progresses = new SortedList<string, List< ChipGroup>>();

        public void Register( string productName, in FOTA_CHIP_GROUP_CONFIG config )
        {
          QEDebug.QE.Verify( FOTAState.FOTA_WAIT_REPLUG            == config.ExpectedFinishState ||
                             FOTAState.FOTA_WAIT_RECONNECT         == config.ExpectedFinishState ||
                             FOTAState.FOTA_WAIT_RECONNECT_WIRELESS == config.ExpectedFinishState ||
                             FOTAState.FOTA_FINISHED              == config.ExpectedFinishState );
          QEDebug.QE.Verify( FOTAState.FOTA_WAIT_REPLUG             == config.ExpectedDFUFinishState ||
                             FOTAState.FOTA_WAIT_RECONNECT          == config.ExpectedDFUFinishState ||
                             FOTAState.FOTA_WAIT_RECONNECT_WIRELESS == config.ExpectedDFUFinishState ||
                             FOTAState.FOTA_FINISHED               == config.ExpectedDFUFinishState );

          // A repeat registration must carry exactly one new hardware ID. It joins the existing
          // group of the same type, or starts a new group at the end. Example: registering types
          // X, Y, then X with a new ID gives [X with 2 IDs, Y].
          if ( m_Progresses.TryGetValue( productName, out List<ChipGroup>? chipGroups ) ) {
            QEDebug.QE.Verify( null != chipGroups );
            QEDebug.QE.Verify( 1 == config.HardwareIDList.Count );
            QEDebug.QE.Verify( false == ChipGroup.ExistChipGroup( config.HardwareIDList[ 0 ].VID, config.HardwareIDList[ 0 ].PID, chipGroups ) );
            ChipGroup? chipGroup = ChipGroup.GetChipGroup( config.ChipGroupType, chipGroups );
            if ( null == chipGroup ) {
              chipGroups.Add( new ChipGroup( in config ) );
            }
            else {
              chipGroup.ApplyConfig( config.HardwareIDList[ 0 ] );
            }
          }
          else {
            chipGroups = new List<ChipGroup>();
            chipGroups.Add( new ChipGroup( in config ) );
            m_Progresses.Add( productName, chipGroups );
          }
        }

        public void Unregister( string productName, ushort vid, ushort pid )
        {
          // Removes the whole first group containing the VID/PID, even if it holds several IDs,
          // and drops the product once no groups remain. Returning right after Remove stops the
          // foreach before it continues over the changed list.
          if ( m_Progresses.TryGetValue( productName, out List<ChipGroup>? chipGroups ) ) {
            QEDebug.QE.Verify( null != chipGroups );
            foreach ( ChipGroup chipGroup in chipGroups ) {
              if( chipGroup.IsChipGroup( vid, pid ) ) {
                chipGroups.Remove( chipGroup );
                if ( chipGroups.Count == 0 ) {
                  m_Progresses.Remove( productName );
                }
                return;
              }
            }
          }
        }

        public List<ChipGroup> GetChipGroups( string productName )
        {
          QEDebug.QE.Verify( true == m_Progresses.ContainsKey( productName ) );
          return m_Progresses[ productName ];
        }

        /// <summary>
        /// Each product appears at most once, even when several of its groups match.
        /// </summary>
        public List<string> GetProductNames( ushort vid, ushort pid )
        {
          List<string> productNames = new List<string>();
          foreach( var item in m_Progresses ) {
            foreach ( var value in item.Value ) {
              if ( value.IsChipGroup( vid, pid ) ) {
                productNames.Add( item.Key );
                break;
              }
            }
          }
          return productNames;
        }

        public bool IsDFU( string productName, ushort vid, ushort pid )
        {
          foreach ( ChipGroup chipGroup in GetChipGroups( productName ) ) {
            if ( chipGroup.IsDFU( vid, pid ) ) {
              return true;
            }
          }
          return false;
        }

        public ChipGroup GetChipGroup( in FOTA_PRODUCT_INFO info )
        {          
          // The caller must pass a registered product whose groups include the VID/PID; otherwise
          // the Verify calls fail and null is returned.
          QEDebug.QE.Verify( true == m_Progresses.ContainsKey( info.ProductName ) );
          QEDebug.QE.Verify( true == ChipGroup.ExistChipGroup( info.VID, info.PID, m_Progresses[ info.ProductName ] ) );
          foreach( ChipGroup chipGroup in m_Progresses[ info.ProductName ] )
          {
            if( chipGroup.IsChipGroup( info.VID, info.PID ) ) {
              return chipGroup;
            }
          }
          QEDebug.QE.Verify( false );
          return null;
        }

        public bool UpdateProcessorStartInfo( ref FOTA_PROCESSOR_START_INFO info )
        {
          // The group is chosen by chip group type, not by VID/PID.
          QEDebug.QE.Verify( m_Progresses.ContainsKey( info.ProductInfo.ProductName ) );
          foreach ( ChipGroup chipGroup in m_Progresses[ info.ProductInfo.ProductName ] ) {
            if ( chipGroup.IsChipGroup( info.eChipGroupType ) ) {
              return chipGroup.GetConfig( ref info );
            }
          }
          QEDebug.QE.Verify( false );
          return false;
        }

        public bool TryUpdateNextProcessorStartInfo( ref FOTA_PROCESSOR_START_INFO info, ref ChipGroup? pConfig )
        {
          // Returns true whenever the current type has a later group, even if preparing it failed;
          // that failure shows only as pConfig becoming null. Device paths are cleared because the
          // next group's device must be found again. The last group returns false.
          QEDebug.QE.Verify( m_Progresses.ContainsKey( info.ProductInfo.ProductName ) );
          List<ChipGroup> group = m_Progresses[ info.ProductInfo.ProductName ];
          for(int i=0; i<group.Count; ++i ) {
            if ( group[i].IsChipGroup( info.eChipGroupType ) && (i + 1 < group.Count) ) {
              pConfig = group[ i+1 ];
              if ( !group[ i+1 ].GetConfig( ref info ) ) {
                pConfig = null;
              }
              info.DevicePath1 = string.Empty;
              info.DevicePath2 = string.Empty;
              return true;
            }
          }
          return false;
        }

        public bool Empty()
        {
          return 0 == m_Progresses.Count;
        }
      }
      #endregion

      /// <summary>
      /// Substring match, so any process name containing an entry counts. The result is true once a
      /// match is seen, even if Kill then throws.
      /// </summary>
      private static bool KillProcess( string[] processNames ) {
        bool bKilled = false;

        Process[] preProcessList = Process.GetProcesses();
        foreach ( Process pProcess in preProcessList ) {
          foreach ( string processName in processNames ) {
            string text = string.Empty;
            text = pProcess.ProcessName;
            if ( text.Contains( processName ) ) {
              QEDebug.Log.Warning( "Force kill firmware updater process." + text );
              bKilled = true;
              try {
                pProcess.Kill();
              }
              catch ( Exception ex ) {
                QEDebug.Log.Warning( "Kill process exception:" + ex.Message );
              }
            }
          }
        }
        return bKilled;
      }
    }
  }
}
