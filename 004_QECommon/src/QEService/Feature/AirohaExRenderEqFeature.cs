/*
 * Connects a preset-based equalizer model to an Airoha headset over HID. Preset changes are
 * debounced on a one-shot timer and turned into an EQ info header. When PEQ is enabled, they also
 * get a curve computed by AirohaPEQ, and both are written to device properties. EQ reports from
 * the device are passed to the preset feature, and their extended header data is stored against
 * the matching preset. Rotation actions either switch at once and wrap around (value 0) or record
 * a target index that is switched after a delay, and overlay listeners are told each target.
 * Between profile start and stop, the remote-control device mirrors the preset names and the
 * active name, and a remote name change switches the preset.
 */
using static FeatureRoute.FRBSControlFeature;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace QEService.Feature
{
    using QCD = QECommon;
    using PEX = QECommon;

    /// <summary>
    /// Airoha variant of the extended render-EQ feature, typed on the Airoha extended data that
    /// carries calibration, sample rate and per-side total gains; its work is done by the nested
    /// Service.
    /// </summary>
    internal class AirohaExRenderEqFeature : RenderEqExFeature<PEX.AIROHA_EQ_EX_DATA>
    {
        public AirohaExRenderEqFeature() { }

        /// <summary>
        /// Hides the base Service type (hence new) with one that uses the Airoha profile type and
        /// adds debounced device writes, handling of device EQ reports and rotation through
        /// presets.
        /// </summary>
        public new class Service : RenderEqExFeature<PEX.AIROHA_EQ_EX_DATA>.Service<PEX.AirohaExRenderEqExDataProf>
        {

            /// <summary>
            /// Last preset handed to SetEqToDevice and read by the timer-driven send; both sides
            /// hold the m_Timer lock while touching it.
            /// </summary>
            PEX.EQUALIZER_PRESET_DATA_EX<PEX.AIROHA_EQ_EX_DATA> m_Data;

            /// <summary>
            /// Debounce window: a write goes out only after 300 ms pass with no newer SetEqToDevice
            /// call.
            /// </summary>
            readonly int DELAY_INTERVAL_MS = 300;

            /// <summary>
            /// When false, only the EQ info property is written: no PEQ curve and no preset
            /// selection.
            /// </summary>
            bool m_bEnablePEQ = true;
            /// <summary>
            /// Cleared only while a rotation calls SwitchRotatePreset; the debounced send pushes
            /// the preset selection only while it is true.
            /// </summary>
            bool m_bEnableSetEQPresetSelection = true;
            /// <summary>
            /// True only while a value-0 rotation runs SwitchRotatePreset.
            /// </summary>
            bool m_bFastForwardSwitching = false;
            /// <summary>
            /// Snapshot of m_bFastForwardSwitching taken in SetEqToDevice. The debounced send runs
            /// after OnFeatureRouteAction has already reset that flag, so it uses this snapshot to
            /// tell whether the write came from a fast forward switch.
            /// </summary>
            bool m_bSkipPresetSelection = false;
            /// <summary>
            /// Optional hook that may rewrite extended data reported by the device before it is
            /// stored; when null, the data is stored as reported.
            /// </summary>
            readonly 
            QCD.Validator<PEX.AIROHA_EQ_EX_DATA> m_pValidator;
            /// <summary>
            /// One-shot debounce timer; it is also the lock object that guards m_Data and
            /// m_bSkipPresetSelection.
            /// </summary>
            readonly 
            System.Timers.Timer m_Timer = new();
            readonly RCDevice m_RCDevice;

            /// <summary>
            /// m_DealyActionValue is the preset index a delayed rotation will switch to.
            /// m_DelayActionRef counts delayed switches that OnDelayAction has already announced,
            /// so SetEQPresetSelectionToDevice skips one listener notification per count.
            /// </summary>
            int m_DealyActionValue, m_DelayActionRef;
            /// <summary>
            /// Guards m_DelayActionRef only.
            /// </summary>
            readonly
            object m_Lock = new();

            /// <summary>
            /// Passes presets, callbacks and provider to the base and sets up the debounce timer.
            /// </summary>
            public Service( QCD.ServiceIPC ipc,
                            QCD.HIDV3Device hid,
                            QCD.IProfile profile,
                            QCD.MessageOwner messageOwner,
                            RCDevice rcDevice,
                            SortedList<string,
                            QCD.EqualizerCategoryType> categoryIDs,
                            PEX.EQUALIZER_PRESET_DATA_EX<PEX.AIROHA_EQ_EX_DATA>[] defaultPresets,
                            QCD.STRING currentPreset,
                            Action<QCD.GESTURE_ROTATE_INFO>? pOnEQPresetSelectionChanged = null,
                            QCD.Validator<PEX.AIROHA_EQ_EX_DATA>? pValidator = null,
                            bool bEnablePEQ = true,
                            FeatureRoute.FRBSControlFeature.FRBSProvider? pProvider = null ) : base( ipc,
                                                                                                    hid,
                                                                                                    profile,
                                                                                                    messageOwner,
                                                                                                    categoryIDs,
                                                                                                    defaultPresets,
                                                                                                    currentPreset,
                                                                                                    pOnEQPresetSelectionChanged,
                                                                                                    pProvider )
            {
                m_bEnablePEQ = bEnablePEQ;
                // With AutoReset off, each Start raises Elapsed at most once, so a burst of
                // changes produces one send.
                m_Timer.AutoReset = false;
                m_Timer.Interval = DELAY_INTERVAL_MS;
                m_Timer.Elapsed += OnDelaySendEQToDevice;

                m_pValidator = pValidator;

                m_RCDevice = rcDevice;
            }
            private void OnDelaySendEQToDevice( Object? pSender, System.Timers.ElapsedEventArgs e )
            {
                // Elapsed fires on a timer thread; the send is queued through the message owner's
                // AsyncExecute instead of running here.
                m_MessageOwner.AsyncExecute( OnAsyncDelaySendEQToDevice );
            }
            private void OnAsyncDelaySendEQToDevice()
            {
                // Holding m_Timer keeps SetEqToDevice out, so m_Data and the skip flag cannot
                // change mid-send; a request that arrives now waits, then restarts the timer.
                lock( m_Timer )
                {
                    QEDebug.QE.Verify( m_Data.Data.DataCount > 0 );
                    var categoryID = m_RenderEqPresetFeature.GetCategoryID( in m_Data.Data );

                    if( m_bEnablePEQ )
                    {
                        var peqDataCount = 0;
                        // The PEQ lock is held from building the settings until the curve and info
                        // are written, and it is released on both the success and failure paths.
                        QEAPE.AirohaPEQ.LockOperation( );
                        var eqSetting = ToEQSetting( in m_Data, categoryID );
                        // GetPEQData computes the curve from the settings and the design EQ data
                        // and returns a native pointer plus the count in peqDataCount.
                        if( QEAPE.AirohaPEQ.GetPEQData( in eqSetting, m_DesignEQData.Data, m_DesignEQData.Data.Length, out IntPtr peqData, ref peqDataCount, false ) )
                        {
                            QEDebug.QE.Verify( peqData != IntPtr.Zero );

                            var info = ToHIDV3EQ( in m_Data, categoryID );
                            string jsonText = JsonSerializer.Serialize( info );
                            QEDebug.Log.Info( "[QE=>Device] "+ jsonText );
                            m_HIDV3EQInfoProp.Set( in info );
                            // The raw curve goes through DirectSet with the count GetPEQData
                            // returned, while the header and bands go through Set.
                            m_HIDV3EQCurveProp.DirectSet( peqData, peqDataCount );

                            // Selection is pushed only when no rotation switch has it disabled and
                            // the write did not come from a fast forward switch.
                            if( m_bEnableSetEQPresetSelection && !m_bSkipPresetSelection )
                            {
                                SetEQPresetSelectionToDevice( m_Data.Data.Name );
                            }
                        }
                        else
                        {
                            QEDebug.Log.Error( "Set EQ to device failed, GetPEQData failed." );
                        }
                        QEAPE.AirohaPEQ.UnlockOperation( );
                    }
                    else
                    {
                        // Without PEQ, only the info header and bands are written; no curve and no
                        // preset selection are sent.
                        var info = ToHIDV3EQ( in m_Data, categoryID );
                        string jsonText = JsonSerializer.Serialize( info );
                        QEDebug.Log.Info( "[QE=>Device] "+ jsonText );
                        m_HIDV3EQInfoProp.Set( in info );
                    }
                }
            }

            /// <summary>
            /// Handles an EQ report from the device. The report is first recorded through the
            /// preset feature. The method continues only if the report matches the preset that is
            /// now current; it then stores the header's extended data for that preset and pushes
            /// the selection back.
            /// </summary>
            protected override void OnDeviceEQInfo( in PEX.HIDV3_EQ_INFO eqInfo )
            {
                string info = JsonSerializer.Serialize( eqInfo );
                QEDebug.Log.Info( "[Device=>QE] "+ info );

                var strName = System.Text.Encoding.UTF8.GetString( eqInfo.Name );

                // An unnamed report is tied to a preset only through its category, so the match
                // check compares the current preset's category with EQID.
                if( strName == string.Empty )
                {
                    var eqData = ToPresetEQData( in eqInfo );
                    m_RenderEqPresetFeature.OnDevicePreset( in eqData, (QCD.EqualizerCategoryType)eqInfo.Head.EQID );
                    var preset = m_RenderEqPresetFeature.GetCurrenPreset();
                    var categoryID = m_RenderEqPresetFeature.GetCategoryID( in preset );
                    if( (byte)categoryID != eqInfo.Head.EQID )
                    {
                        // The current preset belongs to another category, so the report's extended
                        // data is not stored.
                        return;
                    }
                    strName = preset.Name;
                }
                else
                {
                    var eqData = ToPresetEQData( in eqInfo );
                    // A named report is passed with its name, and the check below requires that
                    // name to be the current preset.
                    m_RenderEqPresetFeature.OnDevicePreset( in eqData, (QCD.EqualizerCategoryType)eqInfo.Head.EQID, strName );
                    if( m_RenderEqPresetFeature.GetCurrenPreset( ).Name != strName )
                    {
                        return;
                    }
                }

                // Extended data taken from the report header, stamped with the local time.
                var data = new PEX.AIROHA_EQ_EX_DATA
                {
                    Calibration = eqInfo.Head.Calibration,
                    SampleRate = eqInfo.Head.SampleRate,
                    LeftTotalGain = eqInfo.Head.LeftTotalGain,
                    RightTotalGain = eqInfo.Head.RightTotalGain,
                    LastTimestamp = QCD.UtilTime.GetLoaclTime()
                };
                if( m_pValidator != null )
                {
                    // The validator may replace any field before storage.
                    data = m_pValidator( in data );
                }

                m_RenderEqPresetFeature.UpdateExData( strName, in data );
                SetEQPresetSelectionToDevice( strName );
            }
            /// <summary>
            /// Debounces device writes: each call stops the timer, replaces the pending value and
            /// restarts the 300 ms window. For example, with three calls 100 ms apart, only the
            /// third is sent, 300 ms after it.
            /// </summary>
            protected override void SetEqToDevice( in PEX.EQUALIZER_PRESET_DATA_EX<PEX.AIROHA_EQ_EX_DATA> value )
            {
                lock( m_Timer )
                {
                    m_Timer.Stop();
                    
                    m_Data = value;
                    // Taken now because m_bFastForwardSwitching is true only during the
                    // synchronous switch in OnFeatureRouteAction.
                    m_bSkipPresetSelection = m_bFastForwardSwitching;

                    m_Timer.Start();
                }
            }
            protected override void OnPresetsChanged(in PEX.EQUALIZER_PRESET_DATA_EX<PEX.AIROHA_EQ_EX_DATA>[] values)
            {
                // Mirrors the preset list to the remote-control device as distinct names; does
                // nothing while EqualizerInfo or its list is null, as after OnProfileStopped.
                m_RCDevice.DeviceInformation.EqualizerInfo?.AvailableList?.LocalValueChanged( values.Select( preset => preset.Data.Name ).Distinct( ).ToList( ) );
            }
            protected override void OnCurrentPresetChanged( in QCD.STRING value )
            {
                // Mirrors the active name to the remote-control device; does nothing while
                // EqualizerInfo is null.
                m_RCDevice.DeviceInformation.EqualizerInfo?.ActiveName?.LocalValueChanged( value.Name );
            }
            /// <summary>
            /// Reports the position of currentName in the display list to the selection callback.
            /// Then, unless a delayed rotation has already announced it, sends the full list and
            /// name to the overlay listeners.
            /// </summary>
            private void SetEQPresetSelectionToDevice(string currentName)
            {
                QEDebug.QE.Verify( !string.IsNullOrWhiteSpace( currentName ) );

                var eqPresetList = m_RenderEqPresetFeature.GetEQPresetDisplayList();
                // Looked up by name, so if names repeat, the first match wins.
                var currentIndex = eqPresetList.Select( d => d.Name ).ToList().IndexOf( currentName );
                QEDebug.QE.Verify( currentIndex >= 0 );
                QEDebug.QE.Verify( eqPresetList.Length > currentIndex );

                // Example: with 5 presets and the current one at position 2, CurrentIndex is 2 and
                // MaxIndex is 4; both are cast to byte.
                m_pOnSetEQPresetSelectionChanged?.Invoke( new QCD.GESTURE_ROTATE_INFO
                {
                    CurrentIndex = (byte)currentIndex,
                    MaxIndex = (byte)(eqPresetList.Length - 1),
                } );
                lock( m_Lock )
                {
                    // A count left by OnDelayAction means the listeners already got this name, so
                    // one count is used up and the repeat is skipped; the callback above still
                    // ran.
                    if( m_DelayActionRef > 0 )
                    {
                        --m_DelayActionRef;
                        return;
                    }
                }

                var allName = eqPresetList.Select( preset => preset.Name );

                var config = new QCD.OVERLAY_EQUALIZER
                {
                    ProviderType = m_ProviderType,
                    DataCount = allName.Count( ),
                    DataList = allName.ToArray( ),
                    Name = currentName
                };
                // Listeners are notified under the list's own lock so the set cannot change during
                // the loop.
                lock( m_NotifyListeners )
                {
                    foreach( var lit in m_NotifyListeners )
                    {
                        lit.OnEqualizerChanged( in config );
                    }
                }
            }

            public override void Unregister()
            {
                // Stops any pending debounced send under the same lock the send uses, before the
                // base unregisters.
                lock (m_Timer)
                {
                    m_Timer.Stop();
                }
                base.Unregister();
            }

            /// <summary>
            /// Builds fresh equalizer info on the remote-control device at each profile start,
            /// seeded with the distinct preset names and the current preset name.
            /// </summary>
            public override void OnProfileStarted()
            {
                base.OnProfileStarted();

                // init rc device
                m_RCDevice.DeviceInformation.EqualizerInfo = new RCDevice.DeviceInfo.Equalizer();
                m_RCDevice.DeviceInformation.EqualizerInfo.AvailableList ??= new RCDevice.DeviceInfo.StringListValue( m_RCDevice.GetMessageOwner( ) );
                m_RCDevice.DeviceInformation.EqualizerInfo.AvailableList.Value = GetProfileEQNameList( );
                // Local changes go to the remote-control device's handlers; a remote change of the
                // active name switches the preset through OnRCActiveEqNameChanged.
                m_RCDevice.DeviceInformation.EqualizerInfo.AvailableList.OnLocalValueChanged = m_RCDevice.OnLocalAvailableEqListChanged;

                m_RCDevice.DeviceInformation.EqualizerInfo.ActiveName ??= new RCDevice.DeviceInfo.StringValue( m_RCDevice.GetMessageOwner( ) );
                m_RCDevice.DeviceInformation.EqualizerInfo.ActiveName.Value = m_RenderEqPresetFeature.GetCurrenPreset( ).Name;
                m_RCDevice.DeviceInformation.EqualizerInfo.ActiveName.OnRemoteValueChanged = OnRCActiveEqNameChanged;
                m_RCDevice.DeviceInformation.EqualizerInfo.ActiveName.OnLocalValueChanged = m_RCDevice.OnLocalActiveEqNameChanged;
            }
            /// <summary>
            /// Tears down the remote-control equalizer info; until the next profile start, the
            /// null-conditional calls in OnPresetsChanged and OnCurrentPresetChanged do nothing.
            /// </summary>
            public void OnProfileStopped()
            {
                m_RCDevice.DeviceInformation.EqualizerInfo?.Destroy();
                m_RCDevice.DeviceInformation.EqualizerInfo = null;
            }
            /// <summary>
            /// Sends the current list and current preset to every overlay listener without changing
            /// any state.
            /// </summary>
            public void InitEQPresetData()
            {
                var v = m_RenderEqPresetFeature.GetEQPresetDisplayList( ).Select( preset => preset.Name );
                var config = new QCD.OVERLAY_EQUALIZER
                {
                    ProviderType = m_ProviderType,
                    DataCount = v.Count( ),
                    DataList = v.ToArray( ),
                    Name = m_RenderEqPresetFeature.GetCurrenPreset( ).Name
                };
                lock( m_NotifyListeners )
                {
                    foreach( var lit in m_NotifyListeners )
                    {
                        lit.OnEqualizerChanged( in config );
                    }
                }
            }
            /// <summary>
            /// Turns a device report into preset EQ data by keeping the current preset's bands and
            /// replacing only the gains. For a 10-band preset and a report with BandCount 8, bands
            /// 0 to 7 take the reported gains and bands 8 and 9 are set to 0; all other band fields
            /// come from the current preset.
            /// </summary>
            private QCD.EQUALIZER_DATA ToPresetEQData( in PEX.HIDV3_EQ_INFO data )
            {
                var currentPreset = m_RenderEqPresetFeature.GetCurrenPreset();

                // The report may carry fewer bands than the preset, but not more.
                QEDebug.QE.Verify( data.Head.BandCount <= currentPreset.DataCount );
                var presetDatas = currentPreset.Clone().DataList;

                var i = 0;
                // The first loop leaves i at BandCount, so the second loop starts there.
                for( ; i<data.Head.BandCount; i++ )
                {
                    presetDatas[i].Gain = data.BandInfo[i].BandGain;
                }
                for( ; i<currentPreset.DataCount; i++ )
                {
                    presetDatas[i].Gain = 0;
                }

                return new QCD.EQUALIZER_DATA( in presetDatas );
            }
            /// <summary>
            /// Builds the device info record from the preset bands. Its header carries the category
            /// as EQID, a fixed category state of 0x01, the band count cast to byte, and the
            /// extended calibration, sample rate and gains.
            /// </summary>
            private static PEX.HIDV3_EQ_INFO ToHIDV3EQ( in PEX.EQUALIZER_PRESET_DATA_EX<PEX.AIROHA_EQ_EX_DATA> data,
                                                        QCD.EqualizerCategoryType categoryID )
            {
                return new PEX.HIDV3_EQ_INFO( in data.Data )
                {
                    Head = new PEX.HIDV3_EQ_INFO.HIDV3_EQ_INFO_HEAD
                    {
                        EQID = (byte)categoryID,
                        CategoryState = 0x01,
                        BandCount = (byte)data.Data.DataCount,
                        Calibration = data.ExData.Calibration,
                        SampleRate = data.ExData.SampleRate,
                        LeftTotalGain = data.ExData.LeftTotalGain,
                        RightTotalGain = data.ExData.RightTotalGain,
                    }
                };
            }
            /// <summary>
            /// Builds the input for GetPEQData: status is fixed at 0x01, and the category ID goes
            /// into both CategoryId and the payload Index.
            /// </summary>
            private static QEAPE.EQ_SETTINGS ToEQSetting( in PEX.EQUALIZER_PRESET_DATA_EX<PEX.AIROHA_EQ_EX_DATA> data,
                                                          QCD.EqualizerCategoryType categoryID )
            {
                return new QEAPE.EQ_SETTINGS
                {
                    Status = 0x01,
                    CategoryId = (byte)categoryID,

                    Payload = new QEAPE.EQ_PAYLOAD( new PEX.EQUALIZER_DATA( in data.Data.DataList, (uint)data.Data.DataCount ) )
                    {
                        Index = (byte)categoryID,
                        SampleRate = (int)data.ExData.SampleRate,
                        Calibration = data.ExData.Calibration,
                        LeftGain = data.ExData.LeftTotalGain,
                        RightGain = data.ExData.RightTotalGain
                    },
                };
            }
            /// <summary>
            /// Handles a rotation action. With bAction false, it only shows the current preset on
            /// the overlay. Otherwise, value 0 is a fast forward step that switches at once and
            /// wraps around the list. Any other valid value is a step that stops at the list ends
            /// and is applied later through ResetDelayAction and OnDelayAction.
            /// </summary>
            public override void OnFeatureRouteAction(int value, bool bAction)
            {
                QEDebug.Log.Info("OnFeatureRouteAction");
                var eqPresetList = m_RenderEqPresetFeature.GetEQPresetDisplayList();
                var allName = eqPresetList.Select(preset => preset.Name);
                var currentName = m_RenderEqPresetFeature.GetCurrenPreset().Name;
                var currentIndex = allName.ToList().IndexOf(currentName);
                QEDebug.QE.Verify(currentIndex >= 0);

                if( !bAction )
                {
                    var config = new QCD.OVERLAY_EQUALIZER
                    {
                        ProviderType = m_ProviderType,
                        DataCount = allName.Count(),
                        DataList = allName.ToArray(),
                        Name = currentName
                    };
                    lock (m_NotifyListeners)
                    {
                        foreach (var lit in m_NotifyListeners)
                        {
                            lit.OnEqualizerChanged(in config);
                        }
                    }
                    return;
                }
                // Invalid values are dropped with no overlay update.
                if( !IsValidAction( value ) )
                {
                    return;
                }

                var bFastForward = (value == 0);
                if( !bFastForward )
                {
                    // Delayed steps build on the pending target while the delay runs, so two quick
                    // steps from index 1 move two places, not one.
                    currentIndex = IsDelayRunning( ) ? m_DealyActionValue : currentIndex;
                }
                // Non-negative values map to enum value 1 and negative values to 0, so value 0
                // always takes the value-1 branch.
                var addIndex = (FeatureRoute.FRBSControlFeature.BSFeatureSwitch)(value >= 0 ? 1 : 0);
                switch( addIndex )
                {
                    case FeatureRoute.FRBSControlFeature.BSFeatureSwitch.PREVIOUS:
                        {
                            currentIndex--;
                        }
                        break;
                    case FeatureRoute.FRBSControlFeature.BSFeatureSwitch.NEXT:
                        {
                            currentIndex++;
                        }
                        break;
                }

                // Example with 5 presets: stepping past index 4 gives 0 on fast forward and stays
                // at 4 otherwise; stepping below 0 gives 4 on fast forward and stays at 0
                // otherwise.
                if( currentIndex > allName.Count( ) - 1 )
                {
                    if( bFastForward )
                    {
                        currentIndex = 0;
                    }
                    else
                    {
                        currentIndex = allName.Count( ) - 1;
                    }
                }
                else if( currentIndex < 0 )
                {
                    if( bFastForward )
                    {
                        currentIndex = allName.Count( ) - 1;
                    }
                    else
                    {
                        currentIndex = 0;
                    }
                }
                currentName = eqPresetList[currentIndex].Name;
                if( bFastForward )
                {
                    // Any SetEqToDevice call made during this switch records
                    // m_bSkipPresetSelection as true; both flags are restored right after the
                    // switch.
                    m_bEnableSetEQPresetSelection = false;
                    m_bFastForwardSwitching = true;
                    m_RenderEqPresetFeature.SwitchRotatePreset( currentName );
                    m_bFastForwardSwitching = false;
                    m_bEnableSetEQPresetSelection = true;
                }
                else
                {
                    // Records the target and restarts the delay; OnDelayAction performs the switch
                    // later.
                    m_DealyActionValue = currentIndex;
                    ResetDelayAction( );
                }

                // The overlay shows the target name now, even while the switch is still pending.
                var stContFav = new QCD.OVERLAY_EQUALIZER
                {
                    ProviderType = m_ProviderType,
                    DataCount = allName.Count(),
                    DataList = allName.ToArray(),
                    Name = currentName
                };

                QEDebug.Log.Info("Send to Overlay EQ Preset to "+currentName);
                lock (m_NotifyListeners)
                {
                    foreach (var lit in m_NotifyListeners)
                    {
                        lit.OnEqualizerChanged(in stContFav);
                    }
                }
            }
            private void OnRCActiveEqNameChanged( in string name )
            {
                // A name set remotely through the remote-control device switches the preset
                // directly.
                m_RenderEqPresetFeature.Switch( in name );
            }
            /// <summary>
            /// Distinct display names, used to seed the remote-control list at profile start.
            /// </summary>
            private List< string > GetProfileEQNameList( )
            {
                return
                m_RenderEqPresetFeature
                    .GetEQPresetDisplayList( )
                    .Select( preset => preset.Name )
                    .Distinct( )
                    .ToList( );
            }
            /// <summary>
            /// Sends the actual current preset to the overlay listeners, replacing any pending
            /// target shown earlier, then calls OnActionProcessing with 0.
            /// </summary>
            protected override void OnActionTimeout()
            {
                var eqPresetList = m_RenderEqPresetFeature.GetEQPresetDisplayList();
                var allName = eqPresetList.Select(preset => preset.Name);
                var currentName = m_RenderEqPresetFeature.GetCurrenPreset().Name;
                var currentIndex = allName.ToList().IndexOf(currentName);
                var stContFav = new QCD.OVERLAY_EQUALIZER
                {
                    ProviderType = m_ProviderType,
                    DataCount = allName.Count(),
                    DataList = allName.ToArray(),
                    Name = currentName
                };
                lock (m_NotifyListeners)
                {
                    foreach (var lit in m_NotifyListeners)
                    {
                        lit.OnEqualizerChanged(in stContFav);
                    }
                }

                OnActionProcessing(0);
            }
            /// <summary>
            /// Has no effect in this class.
            /// </summary>
            protected override void OnActionProcessing(int value)
            {
            }
            /// <summary>
            /// Performs the switch recorded by OnFeatureRouteAction; if the stored index is outside
            /// the list, it uses the current preset's name instead.
            /// </summary>
            protected override void OnDelayAction()
            {
                var eqPresetList = m_RenderEqPresetFeature.GetEQPresetDisplayList();
                var allName = eqPresetList.Select(preset => preset.Name);

                string currentName;
                if (m_DealyActionValue >= 0 && m_DealyActionValue < allName.Count())
                {
                    currentName = eqPresetList[m_DealyActionValue].Name;
                }
                else
                {
                    currentName = m_RenderEqPresetFeature.GetCurrenPreset().Name;
                }

                // m_DelayActionRef is raised before the switch, so the next
                // SetEQPresetSelectionToDevice call skips its listener notification; this method
                // sends that notification itself below.
                m_bEnableSetEQPresetSelection = false;
                lock( m_Lock )
                {
                    ++m_DelayActionRef;
                }

                m_RenderEqPresetFeature.SwitchRotatePreset( currentName );

                m_bEnableSetEQPresetSelection = true;

                var stContFav = new QCD.OVERLAY_EQUALIZER
                {
                    ProviderType = m_ProviderType,
                    DataCount = allName.Count(),
                    DataList = allName.ToArray(),
                    Name = currentName
                };

                QEDebug.Log.Info("Send to Overlay EQ Preset to "+currentName);
                lock (m_NotifyListeners)
                {
                    foreach (var lit in m_NotifyListeners)
                    {
                        lit.OnEqualizerChanged(in stContFav);
                    }
                }
            }
        }
    }
}
