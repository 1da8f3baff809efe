/*
 * Runs one firmware-over-the-air update of a HID device as a state machine. Flash loads the start
 * config from the Processor, opens the device, then loops: it waits on a one-slot semaphore and
 * runs Excute for whatever state NotifyState last stored. Property reply callbacks, device
 * notifications, connect and disconnect callbacks and System.Timers timeouts run on other threads,
 * and they move the machine forward only by calling NotifyState. The steps are: open the device,
 * optionally send the upgrade components, read the packet interval, read the max packet size, read
 * the continuous packet count, start OTA, stream data blocks in batches that device notifications
 * acknowledge, then wait for the device to drop off and come back. Each failure and each timeout
 * except the packet-interval one records an error code and jumps to FINISHED, which stops all
 * timers and ends the loop.
 */
using QECommon;
using QECommon.FOTA;
using System;
using System.Threading;
using System.Timers;

#pragma warning disable 0162
#pragma warning disable 0649

namespace QEFOTA
{
    /// <summary>
    /// Implements IServiceListener to receive device connect, disconnect and stop notices, and
    /// IPropListened to receive the device's OTA notification property, whose OnChanged feeds the
    /// transfer logic.
    /// </summary>
    public class FlashModel : IDisposable, IServiceListener, IPropListened<HIDV3OTANotificationProp, OTA_NOTIFICATION_INFO>
    {
        #region variables
        // flash processor.
        private Processor                           m_Processor;

        // flash process state.
        private PROCESS_STATE                       m_CurrentState = PROCESS_STATE.OPEN_DEVICE;

        // device path to connect.
        private String                              m_DevicePath;

        // flash start info include device path.
        private FOTA_PROCESSOR_START_INFO           m_StartInfo = new FOTA_PROCESSOR_START_INFO();

        // flash result info include error code.
        private FOTA_CHIP_FINISH_INFO_LIST          m_ChipFinishInfoList = new FOTA_CHIP_FINISH_INFO_LIST();
        /// <summary>
        /// Single finish record that every error path writes its ErrorCode into; an ErrorCode of 0
        /// at the end of Flash means success and triggers the final 100 progress report.
        /// </summary>
        private FOTA_CHIP_FINISH_INFO               m_ChipFinishInfo = new FOTA_CHIP_FINISH_INFO();

        // flash control 
        private readonly SemaphoreSlim              m_Signal = new SemaphoreSlim( 0, 1 );
        /// <summary>
        /// Its token is passed to the semaphore wait in Flash; it is disposed in Dispose.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource m_CancelToken = new System.Threading.CancellationTokenSource();
        /// <summary>
        /// One-shot 1 ms timer whose Elapsed sends the next block, so every block of a batch after
        /// the first goes out on a timer thread.
        /// </summary>
        private readonly System.Timers.Timer        m_SendDataBlockTimer = new System.Timers.Timer();          // send follow up cmd
        /// <summary>
        /// Armed when a batch's last block is sent. A success notification stops it, an erasing
        /// notification restarts its countdown, and expiry aborts the transfer with a stop command.
        /// </summary>
        private readonly System.Timers.Timer        m_DataBlockAckTimer = new System.Timers.Timer();
        private readonly System.Timers.Timer        m_DataMaxSizeAckTimer = new System.Timers.Timer();
        private readonly System.Timers.Timer        m_PacketsMaxCountAckTimer = new System.Timers.Timer();     // max continuous packet
        /// <summary>
        /// Also restarted by each erasing notification received while in START_OTA.
        /// </summary>
        private readonly System.Timers.Timer        m_PacketsStartOTAAckTimer = new System.Timers.Timer();
        private readonly System.Timers.Timer        m_OTAComponentsAckTimer = new System.Timers.Timer();
        /// <summary>
        /// Its Enabled flag is also what OnDeviceDisconnected checks to know an offline wait is in
        /// progress.
        /// </summary>
        private readonly System.Timers.Timer        m_WaitDeviceOfflineTimer = new System.Timers.Timer();       // wait the device to be offline.
        /// <summary>
        /// Its Enabled flag is also what OnDeviceConnected checks to know a reconnection is
        /// awaited.
        /// </summary>
        private readonly System.Timers.Timer        m_WaitDeviceOnlineTimer = new System.Timers.Timer();        // wait the device to be online.
        /// <summary>
        /// Its Enabled flag tells OnContinuousPacketsIntervalChanged whether a reply is still
        /// awaited.
        /// </summary>
        private readonly System.Timers.Timer        m_PacketsIntervalAckTimer = new System.Timers.Timer();      // read the packets interval.

        // packets transfer info.
        private uint                                m_CurrentOffset = INIT_OFFSET;
        /// <summary>
        /// Offset and length the device last asked for, passed to the data provider's Seek; only
        /// success notifications with a nonzero DataLength overwrite them.
        /// </summary>
        private uint                                m_CurrentDataLength = PACKAGE_HEADER_VERSION_LENGTH;
        /// <summary>
        /// Zero until the device reports a value; StartOTA verifies it is positive and passes it to
        /// the data provider as the per-block size limit.
        /// </summary>
        private ushort                              m_MaxSizeInOnePacket = 0;
        /// <summary>
        /// Blocks sent in the current batch; each success notification resets it to 0 before the
        /// next batch starts.
        /// </summary>
        private int                                 m_SendBlockRecord = 0;
        /// <summary>
        /// START_OTA is reached only from OnContinuousPacketsMaxCountChanged after it stores a
        /// nonzero value here, so this default is always replaced before SendDataBlock uses the
        /// field as a divisor.
        /// </summary>
        private ushort                              m_MaxPacketCount = 20;       // HIDV3OTAContinuousPacketsMaxCount
        /// <summary>
        /// Starts at -1 so the first UpdateNotificationProgress call always reports.
        /// </summary>
        private int                                 m_Progress = -1;
        /// <summary>
        /// Applied to the HID device in OpenDevice, and kept if the interval read times out.
        /// </summary>
        private ushort                              m_SendPacketInterval = 10;   // HIDV3OTAContinuousPacketsInterval; 

        // OTA copmonents.
        private readonly HIDV3Device                m_HIDDevice = new HIDV3Device();
        /// <summary>
        /// Reads the firmware file and hands out blocks; Seek repositions it to the range each
        /// notification requests.
        /// </summary>
        private readonly HIDV3FOTADataProvider      m_FotaDataProvider = new HIDV3FOTADataProvider();
        private readonly MessageProcessor           m_MessageProcessor = new MessageProcessor();
        /// <summary>
        /// Replaced in the constructor by an owner bound to m_MessageProcessor.
        /// </summary>
        private readonly MessageOwner               m_MessageOwner = new MessageOwner( null );
        private readonly HIDV3OTAStartProp.Service  m_HIDV3OTAStartProp = new HIDV3OTAStartProp.Service();
        private readonly HIDV3OTAStopProp.Service   m_HIDV3OTAStopProp = new HIDV3OTAStopProp.Service();
        private readonly HIDV3OTADataMaxSizeInOnePacketLocalProp.Service m_DataMaxSizeInOnePacketLocalProp = new HIDV3OTADataMaxSizeInOnePacketLocalProp.Service();
        private readonly HIDV3OTAContinuousPacketsMaxCountLoaclProp.Service     m_ContinuousPacketsMaxCountLoaclProp = new HIDV3OTAContinuousPacketsMaxCountLoaclProp.Service();
        private readonly HIDV3OTAContinuousPacketsIntervalLoaclProp.Service     m_ContinuousPacketsIntervalLoaclProp = new HIDV3OTAContinuousPacketsIntervalLoaclProp.Service ();
        /// <summary>
        /// Registered with this object as its listener, so device notifications arrive in
        /// IPropListened.OnChanged.
        /// </summary>
        private readonly HIDV3OTANotificationProp.Service m_OTANotificationProp = new HIDV3OTANotificationProp.Service();
        private readonly HIDV3OTAUpgradeComponentsProp.Service m_OTAUpgradeComponentsProp = new HIDV3OTAUpgradeComponentsProp.Service();
        #endregion


        #region define
        /// <summary>
        /// Milliseconds, as are all the timeouts below, because they are assigned to
        /// Timer.Interval.
        /// </summary>
        private const int               SEND_BLOCK_DATA_INTERVAL = 1;         // continuous packet interval time
        private const int               WAIT_DEVICE_OFFLINE_TIMEOUT = 15000;
        private const int               WAIT_DEVICE_ONLINE_TIMEOUT = 30000;
        private const int               WAIT_DATA_BLOCK_ACK_TIMEOUT = 4000;
        private const int               WAIT_DATA_MAX_SIZE_ACK_TIMEOUT = 4000;
        private const int               WAIT_PACKETS_MAX_COUNT_ACK_TIMEOUT = 4000;
        private const int               WAIT_START_OTA_ACK_TIMEOUT = 4000;
        private const int               WAIT_OTA_COMPONENTS_ACK_TIMEOUT = 4000;
        private const int               WAIT_PACKET_INTERVAL_ACK_TIMEOUT = 4000;
        /// <summary>
        /// Progress points: 7 after opening, the transfer mapped onto 10 to 99, and 100 on success.
        /// </summary>
        private const int               INIT_DONE_PROGRESS = 7;
        private const int               DEFAULT_PROGRESS_TRANSFER_READY = 10;
        private const int               PROGRESS_TRANSFER_FINISHED = 99;
        private const int               TOTAL_PROGRESS = 100;
        private const uint              INIT_OFFSET = 0;
        private const uint              PACKAGE_HEADER_VERSION_LENGTH = 2;
        /// <summary>
        /// Scale of a notification's Percentage, where 10000 means the whole file has been
        /// received.
        /// </summary>
        private const int               MAX_PERCENTAGE = 10000;
        #endregion


        #region constructor and destructor
        /// <summary>
        /// Binds the message owner and the HID device to one message processor, and wires every
        /// timer to its handler.
        /// </summary>
        public FlashModel ( Processor processor )
        {
            // set processor.
            m_Processor = processor;

            // init message owner and processor.
            m_MessageOwner = new MessageOwner( m_MessageProcessor );

            // initilize HID device setup.
            m_HIDDevice.Setup( m_MessageProcessor );

            // init timer
            InitTimer ();
        }
        #endregion


        #region public
        /// <summary>
        /// Binds each property service to the HID device. The max size, max count, interval and
        /// components services get their reply callbacks, and the notification service gets this
        /// object as its listener. It then enables the message owner and starts the processor.
        /// </summary>
        public void Register ()
        {
            m_HIDV3OTAStartProp.Register( m_HIDDevice, 56576, 0 );
            m_HIDV3OTAStopProp.Register( m_HIDDevice, 56576, 0 );
            m_DataMaxSizeInOnePacketLocalProp.Register( m_HIDDevice, 56576, 0, OnDataMaxSizeInOnePacketChanged );
            m_ContinuousPacketsMaxCountLoaclProp.Register( m_HIDDevice, 56576, 0, OnContinuousPacketsMaxCountChanged );
            m_ContinuousPacketsIntervalLoaclProp.Register( m_HIDDevice, 56576, 0, OnContinuousPacketsIntervalChanged );
            m_OTANotificationProp.Register( m_HIDDevice, this, null, 56576, 0 );
            m_OTAUpgradeComponentsProp.Register( m_HIDDevice, null, 56576, false, 0, OnOTAUpgradeComponentsResponded );

            m_MessageOwner.EnableOwner();

            // A failed start only disables the owner again and logs the failure; the caller is not
            // told.
            if ( !m_MessageProcessor.Start() )
            {
                m_MessageOwner.DisableOwner();

                QEDebug.Log.Error( $"[FOTA] MessageProcessor start failed." );
            }
        }

        /// <summary>
        /// Stops the processor and disables the owner first, then unregisters the services in the
        /// reverse of Register's order.
        /// </summary>
        public void Unregister ()
        {
            m_MessageProcessor.Stop( false );
            m_MessageOwner.DisableOwner();

            m_OTAUpgradeComponentsProp.Unregister( m_HIDDevice );
            m_OTANotificationProp.Unregister( m_HIDDevice );
            m_ContinuousPacketsIntervalLoaclProp.Unregister( m_HIDDevice );
            m_ContinuousPacketsMaxCountLoaclProp.Unregister( m_HIDDevice );
            m_DataMaxSizeInOnePacketLocalProp.Unregister( m_HIDDevice );
            m_HIDV3OTAStopProp.Unregister();
            m_HIDV3OTAStartProp.Unregister();
        }

        /// <summary>
        /// Blocks the caller until the state machine reaches FINISHED, then returns the finish
        /// list, whose first entry holds the error code (0 on success). Each pass waits for one
        /// NotifyState release and runs the step for the stored state. The callbacks and timers
        /// that call NotifyState run on other threads while this thread waits.
        /// </summary>
        public FOTA_CHIP_FINISH_INFO_LIST Flash ()
        {
            // get config data
            m_StartInfo = m_Processor.GetConfigInfo();

            // The count comes from the config, but only InfoList[0] is filled below.
            m_ChipFinishInfoList.Count = m_StartInfo.ChipsCount;

            // init finish info
            m_ChipFinishInfo.eChipID = QEQFP.FirmwareTypeValue.USB_WIRELESS_TX;
            m_ChipFinishInfo.ErrorCode = 0;
            m_ChipFinishInfo.EngineErrorCode = 0;

            QEDebug.Log.Info( $"[FOTA] ******* config *******" );
            QEDebug.Log.Info( $"       VID                   = 0x{m_StartInfo.ProductInfo.VID}" );
            QEDebug.Log.Info( $"       PID                   = 0x{m_StartInfo.ProductInfo.PID}" );
            QEDebug.Log.Info( $"       UpgradeComponentsType = {m_StartInfo.eUpgradeComponentsType}" );
            QEDebug.Log.Info( $"       ChipsCount            = {m_StartInfo.ChipsCount}" );
            QEDebug.Log.Info( $"       GroupType             = {m_StartInfo.eChipGroupType}" );
            QEDebug.Log.Info( $"       SerialNumber          = {m_StartInfo.ProductInfo.SerialNumber}" );
            QEDebug.Log.Info( $"       DevicePath1           = {m_StartInfo.DevicePath1}" );
            // These logs index ChipInfo 0 through 3, so the config must provide at least four chip
            // entries; only entry 0's file is flashed, in StartOTA.
            QEDebug.Log.Info( $"       FilePath[0]           = {m_StartInfo.ChipInfo[0].FilePath}" );
            QEDebug.Log.Info( $"       FilePath[1]           = {m_StartInfo.ChipInfo[1].FilePath}" );
            QEDebug.Log.Info( $"       FilePath[2]           = {m_StartInfo.ChipInfo[2].FilePath}" );
            QEDebug.Log.Info( $"       FilePath[3]           = {m_StartInfo.ChipInfo[3].FilePath}" );
            QEDebug.Log.Info( $"[FOTA] ******* config *******" );
            QEDebug.Log.Info( $"[FOTA] Flash Start" );

            // open device
            m_DevicePath = m_StartInfo.DevicePath1;
            // Seeds the loop: this release lets the first Wait return so Excute opens the device.
            NotifyState( PROCESS_STATE.OPEN_DEVICE );

            // excute the flash.
            while ( m_CurrentState != PROCESS_STATE.FINISHED )
            {
                try
                {
                    // The semaphore holds at most one release, so each NotifyState wakes this loop
                    // for one Excute pass.
                    m_Signal.Wait( m_CancelToken.Token );
                }
                catch ( OperationCanceledException )
                {
                    QEDebug.Log.Info( $"[FOTA] Flash canceled." );
                }
                catch ( ObjectDisposedException )
                {
                    QEDebug.Log.Error( $"[FOTA] Wait signal disposed." );
                }

                // Also runs after either caught exception, on whatever state is current; for
                // FINISHED it does nothing and the loop ends.
                Excute();
            }

            QEDebug.Log.Info( $"[FOTA] Flash Finish." );

            // Success is judged only by ErrorCode, so reaching FINISHED from OnDeviceConnected
            // with no error recorded reports 100.
            if ( m_ChipFinishInfo.ErrorCode == 0 )
            {
                m_Processor.ChipUpdateProgress( TOTAL_PROGRESS );
            }

            // Stores the single finish record in slot 0 of the list returned to the caller.
            m_ChipFinishInfoList.InfoList[0] = m_ChipFinishInfo;

            return m_ChipFinishInfoList;
        }

        // step 1: 写入 OTA start 前，先读取 HIDV3OTAContinuousPacketsInterval，OTAContinuousPacketsCount
        private void OnDataMaxSizeInOnePacketChanged( in ushort value )
        {
            // Reply to ReadMaxSizeInOnePackage. The value becomes the block size limit used by
            // StartOTA. Because the value is unsigned, the <= 0 test rejects only 0. The ack timer
            // is stopped before the check, so a rejected value ends with its own error code and
            // not a later timeout.
            QEDebug.Log.Info( $"[FOTA] Receive HIDV3OTADataMaxSizeInOnePacket = {value}" );

            m_MaxSizeInOnePacket = value;

            m_DataMaxSizeAckTimer.Stop();

            if ( m_MaxSizeInOnePacket <= 0 )
            {
                QEDebug.Log.Error( $"[FOTA] MaxSizeInOnePacket <= 0." );

                NotifyErrorState( ErrorCode.MAX_SIZE_INVALID_VALUE );
                return;
            }

            // Next, the continuous packet count is read.
            NotifyState( PROCESS_STATE.READ_PACKETS_MAX_COUNT );
        }

        // step 1: 写入 OTA start 前，先读取 HIDV3OTAContinuousPacketsInterval，OTAContinuousPacketsCount
        private void OnContinuousPacketsMaxCountChanged( in byte value )
        {
            // Reply to ReadPackagesMaxCount. The byte is widened into m_MaxPacketCount, and 0 is
            // rejected because SendDataBlock takes the count modulo this value to find batch ends.
            QEDebug.Log.Info( $"[FOTA] Receive HIDV3OTAContinuousPacketsMaxCount = {value}" );

            m_MaxPacketCount = value;

            m_PacketsMaxCountAckTimer.Stop();

            if ( m_MaxPacketCount <= 0 )
            {
                QEDebug.Log.Error( $"[FOTA] MaxPacketCount <= 0." );

                NotifyErrorState( ErrorCode.MAX_COUNT_INVALID_VALUE );
                return;
            }

            // This is the only path into START_OTA.
            NotifyState( PROCESS_STATE.START_OTA );
        }

        private void OnContinuousPacketsIntervalChanged( in ushort value )
        {
            // Reply to ReadPacketsInterval.
            QEDebug.Log.Info( $"[FOTA] Receive HIDV3OTAContinuousPacketsInterval = {value}" );

            // A stopped timer means OnWaitPacketsIntervalAckTimeout already moved on with the
            // default interval, so this late reply is ignored and cannot cause a second state
            // change.
            if ( !m_PacketsIntervalAckTimer.Enabled )
            {
                QEDebug.Log.Info( $"[FOTA] Directly use default value when read packets interval timeout." );
                return;
            }

            // The value is stored and pushed to the HID device first; the zero check below only
            // decides whether the flow continues.
            m_SendPacketInterval = value;

            // update the packets interval.
            m_HIDDevice.UpdateSendPacketInterval( m_SendPacketInterval );

            m_PacketsIntervalAckTimer.Stop();

            if ( m_SendPacketInterval <= 0 )
            {
                QEDebug.Log.Error( $"[FOTA] SendPacketInterval <= 0." );

                NotifyErrorState( ErrorCode.PACKETS_INTERVAL_INVALID_VALUE );
                return;
            }

            // Next, the max size in one packet is read.
            NotifyState( PROCESS_STATE.READ_MAX_SIZE_IN_ONE_PACKET );
        }

        private void OnOTAUpgradeComponentsResponded ( in OTA_UPGRADE_COMPONENTS_TYPE value )
        {
            // Reply to SendOTAUpgradeComponents. The returned value is only logged; any reply
            // moves on to reading the packet interval.
            QEDebug.Log.Info( $"[FOTA] Receive OTAUpgradeComponents response value. value = {value.Info}" );

            m_OTAComponentsAckTimer.Stop();

            NotifyState( PROCESS_STATE.READ_PACKET_INTERVAL );
        }

        private void OnSendDataBlock ( object sender, System.Timers.ElapsedEventArgs e )
        {
            // Continues a batch on the timer thread; the lock in SendDataBlock keeps this send
            // from overlapping another one.
            SendDataBlock( PROCESS_STATE.SEND_PACKET_DATA );
        }

        private void OnWaitDataBlockAckTimeout ( object sender, System.Timers.ElapsedEventArgs e )
        {
            QEDebug.Log.Error( $"[FOTA] SendBlockAck timeout." );

            // Uses the OTA variant so the device also gets a stop command, because blocks are
            // already in flight.
            NotifyErrorStateOTA( ErrorCode.WAIT_DATA_BLOCK_ACK_TIMEOUT );
        }

        private void OnWaitDeviceOfflineTimeout ( object sender, System.Timers.ElapsedEventArgs e )
        {
            QEDebug.Log.Error( $"[FOTA] Wait device offline timeout." );

            // Fires if no disconnect for m_DevicePath arrives within 15 s of entering
            // WAIT_DEVICE_OFFLINE.
            NotifyErrorState( ErrorCode.WAIT_DEVICE_OFFLINE_TIMEOUT );
        }

        private void OnWaitDeviceOnlineTimeout ( object sender, System.Timers.ElapsedEventArgs e )
        {
            QEDebug.Log.Error( $"[FOTA] Wait device online timeout." );

            // Fires if no device with the configured VID and PID connects within 30 s of the
            // disconnect.
            NotifyErrorState( ErrorCode.WAIT_DEVICE_ONLINE_TIMEOUT );
        }

        void IPropListened<HIDV3OTANotificationProp, OTA_NOTIFICATION_INFO>.OnChanged ( in OTA_NOTIFICATION_INFO value )
        {
            // Entry point from the registered notification service; every field is logged before
            // handling.
            QEDebug.Log.Info( $"[FOTA] AbsoluteOffset = {value.AbsoluteOffset}; " +
                $"DataLength = {value.DataLength};" +
                $"Percentage = {value.Percentage};" +
                $"StatusCode = {value.StatusCode}" );

            this.OnNotificationChanged( value );
        }

        private void OnNotificationChanged ( in OTA_NOTIFICATION_INFO value )
        {
            // Notifications that arrive after the end are dropped so they cannot restart timers or
            // change the state.
            if ( m_CurrentState == PROCESS_STATE.FINISHED )
            {
                QEDebug.Log.Warning( $"[FOTA] Don't handle notification message after process state finisded." );
                return;
            }

            try
            {
                // The range check comes first: a Percentage above 10000 or any negative field
                // aborts with a stop command.
                if ( value.AbsoluteOffset < 0
                    || value.DataLength < 0
                    || value.Percentage < 0
                    || value.Percentage > MAX_PERCENTAGE)
                {
                    QEDebug.Log.Error( $"[FOTA] HIDV3OTANotification receive an invalid return value, currentstate = {m_CurrentState}" );
                    NotifyErrorStateOTA( ErrorCode.NOTIFICATION_INVALID_VALUE );
                    return;
                }

                // datalength = 0 indicates that the entire OTA file transfer completed. 
                // datalength != 0 means that we need to check the absoluteoffset is corresponding to the app transferred offset every single time.
                if ( value.IsErasingState() )
                {
                    // Erasing means the device is busy. Restarting the matching ack timer gives it
                    // another full 4 s each time, so a long erase does not time out while erasing
                    // notifications keep arriving.
                    switch ( m_CurrentState )
                    {
                        case PROCESS_STATE.START_OTA:
                            m_PacketsStartOTAAckTimer.Stop();
                            m_PacketsStartOTAAckTimer.Start();
                            break;
                        case PROCESS_STATE.SEND_PACKET_DATA:
                            m_DataBlockAckTimer.Stop();
                            m_DataBlockAckTimer.Start();
                            break;
                        default:
                            QEDebug.Log.Error( $"HIDV3OTANotification should not be received in currentstate while erasing, currentstate = {m_CurrentState}" );
                            NotifyErrorStateOTA( ErrorCode.NOTIFICATION_INVALID_VALUE );
                            break;
                    }
                }
                else if ( value.IsSuccessState() )
                {
                    // A DataLength of 0 marks the whole file as received and must come with a
                    // Percentage of 10000. It stops the batch timer, reports 99 and starts waiting
                    // for the device to go offline.
                    if ( value.DataLength == 0 )
                    {
                        if ( value.Percentage != MAX_PERCENTAGE )
                        {
                            QEDebug.Log.Error( $"[FOTA] Percentage should be {MAX_PERCENTAGE} when datalength is 0, Percentage = {value.Percentage}" );
                            NotifyErrorStateOTA( ErrorCode.NOTIFICATION_INVALID_VALUE );
                            return;
                        }

                        m_DataBlockAckTimer.Stop();

                        UpdateNotificationProgress( MAX_PERCENTAGE );

                        NotifyState( PROCESS_STATE.WAIT_DEVICE_OFFLINE );
                    }
                    else
                    {
                        // A nonzero DataLength is a request for more data, so a full 10000
                        // alongside it is contradictory and aborts.
                        if ( value.Percentage == MAX_PERCENTAGE )
                        {
                            QEDebug.Log.Error( $"[FOTA] Percentage should be lower than {MAX_PERCENTAGE} when datalength is not 0, Percentage = {value.Percentage}" );
                            NotifyErrorStateOTA( ErrorCode.NOTIFICATION_INVALID_VALUE );
                            return;
                        }

                        // The device decides where the next blocks start; Seek repositions the
                        // provider to this range before any further block is read.
                        m_CurrentOffset = value.AbsoluteOffset;
                        m_CurrentDataLength = value.DataLength;

                        if ( !m_FotaDataProvider.Seek( m_CurrentOffset, m_CurrentDataLength ) )
                        {
                            QEDebug.Log.Error( $"[FOTA] DataBlock seek failed - {m_CurrentState}." );
                            NotifyErrorStateOTA( ErrorCode.DATA_PROVIDER_SEEK_FAILED );
                            return;
                        }

                        switch ( m_CurrentState )
                        {
                            // First request after StartOTA: it stops the start ack timer and lets
                            // Excute send the first block.
                            case PROCESS_STATE.START_OTA:
                                m_PacketsStartOTAAckTimer.Stop();
                                NotifyState( PROCESS_STATE.SEND_PACKET_DATA );
                                break;
                            case PROCESS_STATE.SEND_PACKET_DATA:
                                QEDebug.Log.Info( $"[FOTA] Receive notification, continue to send next data block." );

                                // The batch is acknowledged, so the counter restarts at 0 and the
                                // send timer chains the next batch from the new position.
                                m_DataBlockAckTimer.Stop();
                                m_SendBlockRecord = 0;
                                m_SendDataBlockTimer.Start();
                                break;
                            default:
                                QEDebug.Log.Error( $"HIDV3OTANotification should not be received in currentstate, currentstate = {m_CurrentState}" );
                                NotifyErrorStateOTA( ErrorCode.NOTIFICATION_INVALID_VALUE );
                                return;
                        }

                        // Progress is updated only after the state check, so an unexpected state
                        // aborts without moving the bar.
                        UpdateNotificationProgress( value.Percentage );
                    }
                }
                else
                {
                    // Any status that is neither erasing nor success is treated as a device-side
                    // failure.
                    QEDebug.Log.Error( $"[FOTA] Notification failed. currentstate = {m_CurrentState}" );
                    NotifyErrorStateOTA( ErrorCode.NOTIFICATION_FAILED );
                }
            }
            catch ( Exception e )
            {
                // Exceptions from the provider or the timers become NOTIFICATION_FAILED, so the
                // waiting Flash loop still ends.
                QEDebug.Log.Error( $"[FOTA] Notification failed. currentstate = {m_CurrentState} => {e.Message}" );
                NotifyErrorStateOTA( ErrorCode.NOTIFICATION_FAILED );
            }
        }

        private void UpdateNotificationProgress ( ushort percentage )
        {
            // Maps 0 to 10000 onto 10 to 99. For example, 5000 gives 10 + 89 × 0.5 = 54.5,
            // reported as 54, and 10000 gives 99, which leaves 100 for Flash on success.
            float percent = 10.0f + 89.0f * ( percentage * 1.0f / 10000.0f );

            // Reports only when the whole-number value changes, so many small notifications do not
            // each call the Processor.
            if ( (int)percent != m_Progress )
            {
                m_Progress = (int)percent;

                m_Processor.ChipUpdateProgress( m_Progress );
            }
        }

        private void StopOTA()
        {
            // Only sends the stop command; the state and timers are left to the caller.
            QEDebug.Log.Info( $"[FOTA] StopOTA" );

            // send ota stop
            m_HIDV3OTAStopProp.Execute();
        }
        #endregion

        #region private
        /// <summary>
        /// Every timer is one-shot (AutoReset false), so each fires at most once per Start and must
        /// be restarted explicitly; the Elapsed handlers run on thread-pool threads.
        /// </summary>
        private void InitTimer ()
        {
            // send data block timer.
            m_SendDataBlockTimer.AutoReset = false;
            m_SendDataBlockTimer.Interval = SEND_BLOCK_DATA_INTERVAL;
            m_SendDataBlockTimer.Elapsed += OnSendDataBlock;

            // device send data block timeout.
            m_DataBlockAckTimer.AutoReset = false;
            m_DataBlockAckTimer.Interval = WAIT_DATA_BLOCK_ACK_TIMEOUT;
            m_DataBlockAckTimer.Elapsed += OnWaitDataBlockAckTimeout;

            // max size timeout
            m_DataMaxSizeAckTimer.AutoReset = false;
            m_DataMaxSizeAckTimer.Interval = WAIT_DATA_MAX_SIZE_ACK_TIMEOUT;
            m_DataMaxSizeAckTimer.Elapsed += OnWaitDataMaxSizeAckTimeout;

            // max continuous packet count timeout.
            m_PacketsMaxCountAckTimer.AutoReset = false;
            m_PacketsMaxCountAckTimer.Interval = WAIT_PACKETS_MAX_COUNT_ACK_TIMEOUT;
            m_PacketsMaxCountAckTimer.Elapsed += OnWaitPackagesMaxCountAckTimeout;

            // start flash timeout.
            m_PacketsStartOTAAckTimer.AutoReset = false;
            m_PacketsStartOTAAckTimer.Interval = WAIT_START_OTA_ACK_TIMEOUT;
            m_PacketsStartOTAAckTimer.Elapsed += OnStartOTAAckTimeout;

            // OTA components ack timeout.
            m_OTAComponentsAckTimer.AutoReset = false;
            m_OTAComponentsAckTimer.Interval = WAIT_OTA_COMPONENTS_ACK_TIMEOUT;
            m_OTAComponentsAckTimer.Elapsed += OnSendOTAUpgradeComponentsAckTimeout;

            // wait device offline timeout.
            m_WaitDeviceOfflineTimer.AutoReset = false;
            m_WaitDeviceOfflineTimer.Interval = WAIT_DEVICE_OFFLINE_TIMEOUT;
            m_WaitDeviceOfflineTimer.Elapsed += OnWaitDeviceOfflineTimeout;

            // wait device online timout.
            m_WaitDeviceOnlineTimer.AutoReset = false;
            m_WaitDeviceOnlineTimer.Interval = WAIT_DEVICE_ONLINE_TIMEOUT;
            m_WaitDeviceOnlineTimer.Elapsed += OnWaitDeviceOnlineTimeout;

            // send packets interval ack timeout
            m_PacketsIntervalAckTimer.AutoReset = false;
            m_PacketsIntervalAckTimer.Interval = WAIT_PACKET_INTERVAL_ACK_TIMEOUT; 
            m_PacketsIntervalAckTimer.Elapsed += OnWaitPacketsIntervalAckTimeout;
        }

        /// <summary>
        /// Called by NotifyState on FINISHED so that no pending timeout or chained send fires after
        /// the flash has ended.
        /// </summary>
        private void StopTimer ()
        {
            m_SendDataBlockTimer.Stop();
            m_DataBlockAckTimer.Stop();
            m_DataMaxSizeAckTimer.Stop();
            m_PacketsMaxCountAckTimer.Stop();
            m_PacketsStartOTAAckTimer.Stop();
            m_OTAComponentsAckTimer.Stop();
            m_WaitDeviceOfflineTimer.Stop();
            m_WaitDeviceOnlineTimer.Stop();
            m_PacketsIntervalAckTimer.Stop();
        }

        /// <summary>
        /// Starts the work for the current state. Most steps only issue a request and arm a timer,
        /// and the reply or the timeout decides the next state.
        /// </summary>
        private void Excute ()
        {
            switch ( m_CurrentState )
            {
                case PROCESS_STATE.OPEN_DEVICE:
                    OpenDevice();
                    break;
                case PROCESS_STATE.READ_PACKET_INTERVAL:
                    ReadPacketsInterval();
                    break;
                case PROCESS_STATE.SEND_OTA_UPGRADE_COMPONENTS:
                    SendOTAUpgradeComponents();
                    break;
                case PROCESS_STATE.READ_MAX_SIZE_IN_ONE_PACKET:
                    ReadMaxSizeInOnePackage();
                    break;
                case PROCESS_STATE.READ_PACKETS_MAX_COUNT:
                    ReadPackagesMaxCount();
                    break;
                case PROCESS_STATE.START_OTA:
                    StartOTA();
                    break;
                case PROCESS_STATE.SEND_PACKET_DATA:
                    SendDataBlock( m_CurrentState );
                    break;
                case PROCESS_STATE.WAIT_DEVICE_OFFLINE:
                    WaitDeviceOffline();
                    break;
                case PROCESS_STATE.WAIT_DEVICE_ONLINE:
                    WaitDeviceOnline();
                    break;
                case PROCESS_STATE.FINISHED:
                    break;
                default:
                    // Any state missing from this switch fails the verification.
                    QEDebug.QE.Verify( false, m_CurrentState.ToString() );
                    break;
            }
        }

        /// <summary>
        /// A device that is already open here counts as a failure and is not reused. After opening,
        /// the property services are enabled, split-packet delay is turned off and the default
        /// interval is applied before any request goes out. Base-station upgrades go through
        /// SEND_OTA_UPGRADE_COMPONENTS first; all others go straight to reading the packet
        /// interval.
        /// </summary>
        private void OpenDevice ()
        {
            QEDebug.Log.Info( $"[FOTA] OpenDevice." );

            QEDebug.QE.Verify( !String.IsNullOrWhiteSpace( m_DevicePath ) );

            if ( m_HIDDevice.IsOpened() )
            {
                QEDebug.Log.Warning( $"[FOTA] HID device is opened, opened path=" + m_HIDDevice.GetPath() + $", current path={m_DevicePath}" );

                NotifyErrorState( ErrorCode.OPEN_DEVICE_FAILED );
                return;
            }
            else
            {
                if ( !m_HIDDevice.Open( m_DevicePath ) )
                {
                    QEDebug.Log.Error( $"[FOTA] Failed to open device {m_DevicePath}!" );

                    NotifyErrorState( ErrorCode.OPEN_DEVICE_FAILED );
                    return;
                }

                Enable();

                m_HIDDevice.EnableSplitPacketDelay( false );
                m_HIDDevice.UpdateSendPacketInterval( m_SendPacketInterval );
                QEDebug.Log.Info( $"[FOTA] OpenDevice success." );
            }

            if ( m_StartInfo.eUpgradeComponentsType == OTAUpgradeComponentsType.BASE_STATION )
            {
                NotifyState( PROCESS_STATE.SEND_OTA_UPGRADE_COMPONENTS );
            }
            else
            {
                NotifyState( PROCESS_STATE.READ_PACKET_INTERVAL );
            }

            // 7 marks the device as open and configured.
            m_Processor.ChipUpdateProgress( INIT_DONE_PROGRESS );
        }

        // step 1: 写入 OTA start 前，先读取 HIDV3OTAContinuousPacketsInterval，OTAContinuousPacketsCount
        private void ReadMaxSizeInOnePackage ()
        {
            QEDebug.Log.Info( $"[FOTA] ReadMaxSizeInOnePackage" );

            // The timeout is armed before the read so a fast reply finds the timer running and
            // stops it.
            m_DataMaxSizeAckTimer.Start();

            m_DataMaxSizeInOnePacketLocalProp.Execute();
        }

        // step 1: 写入 OTA start 前，先读取 HIDV3OTAContinuousPacketsInterval，OTAContinuousPacketsCount
        private void ReadPackagesMaxCount ()
        {
            QEDebug.Log.Info( $"[FOTA] ReadPackagesMaxCount" );

            // As with the max size read, the timer is armed first so the reply callback can stop
            // it.
            m_PacketsMaxCountAckTimer.Start();

            m_ContinuousPacketsMaxCountLoaclProp.Execute();
        }

        // step 1: 写入 OTA start 前，先读取 HIDV3OTAContinuousPacketsInterval，OTAContinuousPacketsCount
        private void ReadPacketsInterval()
        {
            QEDebug.Log.Info( $"[FOTA] ReadPacketsInterval" );

            // Armed first; whether it is still enabled is also how the reply callback tells a
            // timely reply from a late one.
            m_PacketsIntervalAckTimer.Start();

            m_ContinuousPacketsIntervalLoaclProp.Execute();
        }

        // step 1: 写入 OTA start 前，先读取 HIDV3OTAContinuousPacketsInterval，OTAContinuousPacketsCount
        private void OnWaitPacketsIntervalAckTimeout(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Unlike the other read timeouts, this one is not an error: the flow continues with
            // the default interval that OpenDevice already gave the device.
            QEDebug.Log.Error( $"[FOTA] WaitPacketsIntervalAck timeout." );

            NotifyState( PROCESS_STATE.READ_MAX_SIZE_IN_ONE_PACKET );
        }

        // step 1: 写入 OTA start 前，先读取 HIDV3OTAContinuousPacketsInterval，OTAContinuousPacketsCount
        private void OnWaitDataMaxSizeAckTimeout(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The max size has no usable default, so this timeout ends the flash.
            QEDebug.Log.Error( $"[FOTA] WaitDataMaxSizeAck timeout." );

            NotifyErrorState( ErrorCode.WAIT_DATA_MAX_SIZE_ACK_TIMEOUT );
        }

        private void OnWaitPackagesMaxCountAckTimeout(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Ends the flash, because START_OTA and the data sends need the count from this read.
            QEDebug.Log.Error( $"[FOTA] WaitPackagesMaxCountAck timeout." );

            NotifyErrorState( ErrorCode.WAIT_PACKAGES_MAX_COUNT_ACK_TIMEOUT );
        }

        /// <summary>
        /// Loads the firmware file for chip entry 0, split into blocks of at most
        /// m_MaxSizeInOnePacket, then sends the OTA start command. The device answers with
        /// notifications: erasing ones extend the ack timer, and the first success one gives the
        /// offset to start from and moves to SEND_PACKET_DATA.
        /// </summary>
        private void StartOTA()
        {
            QEDebug.QE.Verify( m_MaxSizeInOnePacket > 0 );

            QEDebug.Log.Info( $"[FOTA] StartOTA." );

            if ( !m_FotaDataProvider.Initilize( m_StartInfo.ChipInfo[0].FilePath, m_MaxSizeInOnePacket ) )
            {
                m_ChipFinishInfo.ErrorCode = (int)ErrorCode.DATA_PROVIDER_INIT_FAILED;

                QEDebug.Log.Error( $"[FOTA] FotaDataProvider initilize failed!" );

                // No start command has been sent yet, so this path skips the stop command.
                NotifyState( PROCESS_STATE.FINISHED );
                return;
            }

            m_PacketsStartOTAAckTimer.Start();

            m_HIDV3OTAStartProp.Execute();
        }

        private void OnStartOTAAckTimeout(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Uses NotifyErrorState, so no stop command is sent on this timeout.
            QEDebug.Log.Error( $"[FOTA] WaitStartOTAAck timeout." );

            NotifyErrorState( ErrorCode.WAIT_START_OTA_ACK_TIMEOUT );
        }

        /// <summary>
        /// Writes the configured components type to the device; the Verify requires a nonzero type.
        /// If Set throws, the flash ends with its own code, and the timer started just before is
        /// then stopped by NotifyState.
        /// </summary>
        private void SendOTAUpgradeComponents()
        {
            QEDebug.Log.Info( $"[FOTA] SendOTAUpgradeComponents." );

            QEDebug.QE.Verify( (byte)m_StartInfo.eUpgradeComponentsType > 0 );

            try
            {
                m_OTAComponentsAckTimer.Start();

                OTA_UPGRADE_COMPONENTS_TYPE componentsType = default( OTA_UPGRADE_COMPONENTS_TYPE );
                componentsType.Info = (byte)m_StartInfo.eUpgradeComponentsType;

                m_OTAUpgradeComponentsProp.Set( in componentsType );
            }
            catch ( Exception e )
            {
                QEDebug.Log.Error( $"[FOTA] SendOTAUpgradeComponents failed. => " + e.Message );

                NotifyErrorState( ErrorCode.SEND_OTA_UPGRADE_COMPONENTS_DATA_FAILED );
            }
        }

        private void OnSendOTAUpgradeComponentsAckTimeout ( object sender, System.Timers.ElapsedEventArgs e)
        {
            QEDebug.Log.Error( $"[FOTA] SendOTAUpgradeComponents timeout." );

            NotifyErrorState( ErrorCode.WAIT_OTA_UPGRADE_COMPONENTS_ACK_TIMEOUT );
        }

        /// <summary>
        /// Sends one block, then either chains the next one through the 1 ms timer or, at a batch
        /// end, arms the ack timer and waits for a notification. With m_MaxPacketCount at 20,
        /// blocks 1 to 19 each restart the send timer. Block 20, or the file's last block, starts
        /// the ack timer instead, and the next success notification resets the counter and restarts
        /// the chain. It runs under lock(this) from both Excute and the timer thread.
        /// </summary>
        private void SendDataBlock(PROCESS_STATE processState)
        {
            lock( this )
            {
                QEDebug.Log.Info( $"[FOTA] Excute SendDataBlock - {processState}." );

                IntPtr buffer;
                ushort bufferSize;

                if ( !m_FotaDataProvider.GetNextOTADataBlock(out buffer, out bufferSize) )
                {
                    QEDebug.Log.Error( $"[FOTA] GetNextOTADataBlock failed - {processState}." );

                    m_ChipFinishInfo.ErrorCode = (int)ErrorCode.DATA_PROVIDER_GET_UPGRADE_DATA_FAILED;
                }
                else if ( m_MaxPacketCount <= 0 )
                {
                    QEDebug.Log.Error( $"[FOTA] MaxPacketCount <= 0." );

                    m_ChipFinishInfo.ErrorCode = (int)ErrorCode.SEND_UPGRADE_DATA_FAILED;
                }
                else
                {
                    m_SendBlockRecord++;

                    // A batch ends when the count is a multiple of the max count or when the
                    // provider reports it has finished.
                    bool finished = ( m_SendBlockRecord % m_MaxPacketCount == 0 || m_FotaDataProvider.IsFinished() );

                    if ( finished )
                    {
                        QEDebug.Log.Info( $"[FOTA] Send data block finished. start wait notification." );

                        // Armed before sending so that a notification arriving as soon as the
                        // report is out finds the timer running and stops it.
                        m_DataBlockAckTimer.Start();
                    }

                    if ( !m_HIDDevice.SendFeatureReport( bufferSize, buffer ) )
                    {
                        QEDebug.Log.Error( $"[FOTA] SendFeatureReport failed - {processState}." );

                        m_ChipFinishInfo.ErrorCode = (int)ErrorCode.SEND_UPGRADE_DATA_FAILED;
                    }
                    else
                    {
                        if ( !finished )
                        {
                            QEDebug.Log.Info( $"[FOTA] Send data block continue." );
                            m_SendDataBlockTimer.Start();
                        }

                        // Success returns early; only failures fall through to the stop command
                        // and FINISHED below.
                        return;
                    }
                }

                // send ota stop
                StopOTA();

                NotifyState( PROCESS_STATE.FINISHED );
            }
        }

        private void WaitDeviceOffline ()
        {
            // Only arms the timeout; the move forward happens in OnDeviceDisconnected.
            QEDebug.Log.Info( $"[FOTA] Wait device offline." );

            m_WaitDeviceOfflineTimer.Start();
        }

        private void WaitDeviceOnline ()
        {
            // Only arms the timeout; OnDeviceConnected ends the flash when the device returns.
            QEDebug.Log.Info( $"[FOTA] Wait device online." );

            m_WaitDeviceOnlineTimer.Start();
        }

        /// <summary>
        /// Called once the device is open, before any request is issued.
        /// </summary>
        private void Enable ()
        {
            m_HIDV3OTAStartProp.Enable();
            m_HIDV3OTAStopProp.Enable();
            m_DataMaxSizeInOnePacketLocalProp.Enable();
            m_ContinuousPacketsMaxCountLoaclProp.Enable();
            m_OTAUpgradeComponentsProp.Enable();
            m_ContinuousPacketsIntervalLoaclProp.Enable();
        }

        /// <summary>
        /// Called from Dispose after the HID device is closed.
        /// </summary>
        private void Disable ()
        {
            m_HIDV3OTAStartProp.Disable();
            m_HIDV3OTAStopProp.Disable();
            m_DataMaxSizeInOnePacketLocalProp.Disable();
            m_ContinuousPacketsMaxCountLoaclProp.Disable();
            m_OTAUpgradeComponentsProp.Disable();
            m_ContinuousPacketsIntervalLoaclProp.Disable();
        }

        /// <summary>
        /// Used for failures after the transfer has started: records the code, tells the device to
        /// stop, and ends the flash.
        /// </summary>
        private void NotifyErrorStateOTA ( ErrorCode errorCode )
        {
            m_ChipFinishInfo.ErrorCode = (int)errorCode;

            // send ota stop
            StopOTA();

            NotifyState( PROCESS_STATE.FINISHED );
        }

        /// <summary>
        /// Records the code and ends the flash without sending a stop command.
        /// </summary>
        private void NotifyErrorState ( ErrorCode errorCode )
        {
            m_ChipFinishInfo.ErrorCode = (int)errorCode;

            NotifyState( PROCESS_STATE.FINISHED );
        }
        #endregion

        #region tools
        /// <summary>
        /// Returns the value from the config that Flash loads; before Flash runs, it comes from the
        /// default-constructed start info.
        /// </summary>
        public ushort GetChipCount ()
        {
            return m_StartInfo.ChipsCount;
        }

        /// <summary>
        /// The only way the state moves: it stores the new state and wakes the Flash loop with one
        /// release. FINISHED stops every timer first so that no pending timer fires after the end.
        /// </summary>
        private void NotifyState ( PROCESS_STATE state )
        {
            if ( state == PROCESS_STATE.FINISHED )
            {
                StopTimer();
            }

            m_CurrentState = state;

            m_Signal.Release();
        }
        #endregion

        #region IDispose
        /// <summary>
        /// Releases the semaphore, two timers and the token, uninitializes the data provider,
        /// closes the HID device and disables the property services; it does not call Unregister.
        /// </summary>
        public void Dispose()
        {
            m_Signal.Dispose();
            m_SendDataBlockTimer.Dispose();
            m_DataBlockAckTimer.Dispose();
            m_CancelToken.Dispose();

            m_FotaDataProvider.Uninitialize();

            m_HIDDevice.Close();

            Disable();
        }
        #endregion

        #region IServiceListener
        /// <summary>
        /// Matches by exact device path and acts only while the offline timer runs, so disconnects
        /// at other times are ignored; a match moves on to waiting for reconnection.
        /// </summary>
        void IServiceListener.OnDeviceDisconnected ( in FOTA_DEVICE_DISCONNECT info )
        {
            lock( this )
            {
                if ( info.DevicePath == m_DevicePath )
                {
                    QEDebug.Log.Info( $"[FOTA] Device offline " + info.DevicePath );

                    // disconnect the data link and reset idle.
                    if ( m_WaitDeviceOfflineTimer.Enabled )
                    {
                        m_WaitDeviceOfflineTimer.Stop();

                        NotifyState( PROCESS_STATE.WAIT_DEVICE_ONLINE );
                    }
                }
            }
        }

        /// <summary>
        /// Matches the returning device by VID and PID rather than by path, and acts only while the
        /// online timer runs. That reconnection ends the flash, and with no error code recorded
        /// Flash counts it as success.
        /// </summary>
        void IServiceListener.OnDeviceConnected ( in FOTA_DEVICE_CONNECT info )
        {
            lock( this )
            {
                if ( info.PID == m_StartInfo.ProductInfo.PID
                    && info.VID == m_StartInfo.ProductInfo.VID )
                {
                    QEDebug.Log.Info( $"[FOTA] Device connected " + info.DevicePath );

                    if ( m_WaitDeviceOnlineTimer.Enabled )
                    {
                        m_WaitDeviceOnlineTimer.Stop();

                        NotifyState( PROCESS_STATE.FINISHED );
                    }
                }
            }
        }

        /// <summary>
        /// Handles an external stop request: sends the OTA stop command and reports completion to
        /// the Processor, leaving the flash state unchanged.
        /// </summary>
        void IServiceListener.OnFOTAStopOTANotify ()
        {
            // send ota stop
            StopOTA();

            m_Processor.FOTAStopOTANotifyFinished();

            QEDebug.Log.Info( "[FOTA] FOTAStopOTANotify finished." );
        }
        #endregion
    }
}
