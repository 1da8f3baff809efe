/*
 * Wraps a native sound-effect library in managed classes that each hold an opaque native handle.
 * Global initializes and shuts the library down. SEService starts a native service on top of an
 * IPC service, and every effect class builds its native effect from a started SEService's Handle;
 * SEClient attaches to an IPC client and drives the processor functions it gets back. A zero
 * handle means not started or not created, and the finalizers only verify that the handle was
 * released, so Stop or Destory must be called explicitly. The spectrum and FFT effects pass a
 * GCHandle to themselves as the native callback context.
 */
namespace QESE
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using QECommon;
	using QEDebug;
	using QEIPC;

	using static QECommon.ClassConvert;

	class Global
	{
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool Initialize( string logPath )
		{
			// the native call reports success as nonzero, which is mapped to true here.
			return API.QESEInitialize( logPath ) != 0;
		}
		
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static void Uninitialize()
		{
			API.QESEUninitialize();
		}
	};

	public class SEService
	{
		/// <summary>
		/// zero means not started; Start, Stop, IsStarted and the dump methods all key off this
		/// value.
		/// </summary>
		private IntPtr m_hService;
		public SEService()
		{
			m_hService = IntPtr.Zero;
		}
		/// <summary>
		/// releases nothing; it only asserts that Stop ran before collection.
		/// </summary>
		~SEService()
		{
			QE.Verify( m_hService == IntPtr.Zero );
		}

		/// <summary>
		/// requires the IPC service to be running and this one not yet started; on failure the
		/// handle stays zero, so Start can be called again.
		/// </summary>
		public bool Start( Service ipcService, string effectPath )
		{
			QE.Verify( ipcService.m_hService != IntPtr.Zero );
			QE.Verify( m_hService == IntPtr.Zero );

			m_hService = API.QESEStartService( ipcService.m_hService, effectPath );
			return m_hService != IntPtr.Zero;
		}
		/// <summary>
		/// can be called any number of times; resetting the handle lets the finalizer check pass
		/// and allows a later Start.
		/// </summary>
		public void Stop()
		{
			if ( m_hService != IntPtr.Zero )
			{
				API.QESEStopService( m_hService );
				m_hService = IntPtr.Zero;
			}
		}
		public bool IsStarted()
		{
			return m_hService != IntPtr.Zero;
		}
		/// <summary>
		/// effect Create methods read this to attach their native effect to the service.
		/// </summary>
		public IntPtr Handle
		{
			get { return m_hService; }
		}

		public void StartDump( string file )
		{
			QE.Verify( !String.IsNullOrEmpty( file ) );
			QE.Verify( m_hService != IntPtr.Zero );
			// StopDump makes this same native call with null in place of the file name.
			API.QESEDumpAudio( m_hService, file );
		}

		public void StopDump()
		{
			QE.Verify( m_hService != IntPtr.Zero );
			API.QESEDumpAudio( m_hService, null );
		}
	};

	/// <summary>
	/// holds the client handle plus the processor function table and context that native code hands
	/// back for that client.
	/// </summary>
	class SEClient
	{
		private IntPtr m_hClient;
		/// <summary>
		/// filled in by QESEGetSoundEffect through the ref argument; its delegates are what
		/// BeginProcess, Process and EndProcess call.
		/// </summary>
		private QE_SOUND_EFFECT_PROCESSOR m_Processor;
		private IntPtr m_hContext;
		public SEClient()
		{
			m_hClient = IntPtr.Zero;
			m_hContext = IntPtr.Zero;
		}
		~SEClient()
		{
			QE.Verify( m_hClient == IntPtr.Zero );
			QE.Verify( m_hContext == IntPtr.Zero );
		}

		/// <summary>
		/// the client is started first and the processor fetched second; if the fetch fails, the
		/// client is stopped and cleared so the object returns to the not-started state with both
		/// handles zero.
		/// </summary>
		public bool Start( IntPtr hIPCClient, string effectPath, in QE_SOUND_EFFECT_FORMAT inputFormat, in QE_SOUND_EFFECT_FORMAT outputFormat )
		{
			QE.Verify( hIPCClient != IntPtr.Zero );
			QE.Verify( m_hClient == IntPtr.Zero );
			m_hClient = API.QESEStartClient( hIPCClient, effectPath, 0, IntPtr.Zero, 0 );
			if ( m_hClient == IntPtr.Zero )
				return false;
			m_hContext = API.QESEGetSoundEffect( m_hClient, ref m_Processor );
			if ( m_hContext == IntPtr.Zero )
			{
				API.QESEStopClient( m_hClient );
				m_hClient = IntPtr.Zero;
				return false;
			}
			return true;
		}
		public void Stop()
		{
			if ( m_hClient != IntPtr.Zero )
			{
				// Start never leaves a client without a context, so a client handle here implies a
				// context; the context is only cleared, with no native release call of its own.
				QE.Verify( m_hContext != IntPtr.Zero );
				m_hContext = IntPtr.Zero;
				API.QESEStopClient( m_hClient );
				m_hClient = IntPtr.Zero;
			}
		}
		/// <summary>
		/// forwards both formats to the processor with the context from Start; a nonzero native
		/// result becomes true.
		/// </summary>
		public bool BeginProcess( in QE_SOUND_EFFECT_FORMAT inputFormat, in QE_SOUND_EFFECT_FORMAT outputFormat )
		{
			QE.Verify( m_hClient != IntPtr.Zero );
			QE.Verify( m_hContext != IntPtr.Zero );
			QE.Verify( m_Processor.BeginProcess != null );
			return m_Processor.BeginProcess( m_hContext, inputFormat, outputFormat ) != 0;
		}
		/// <summary>
		/// the buffers are passed through untouched to the processor delegate together with the
		/// context.
		/// </summary>
		public bool Process( in IntPtr pInputData, IntPtr pOutputData )
		{
			QE.Verify( m_hClient != IntPtr.Zero );
			QE.Verify( m_hContext != IntPtr.Zero );
			QE.Verify( m_Processor.Process != null );
			return m_Processor.Process( m_hContext, pInputData, pOutputData ) != 0;
		}
		public void EndProcess()
		{
			QE.Verify( m_hClient != IntPtr.Zero );
			QE.Verify( m_hContext != IntPtr.Zero );
			QE.Verify( m_Processor.EndProcess != null );
			m_Processor.EndProcess( m_hContext );
		}
	};

	/// <summary>
	/// shares handle lifetime and parameter passing across all effects; a derived Create sets
	/// m_hEffect and Destory clears it.
	/// </summary>
	public abstract class BaseEffect
	{
		public BaseEffect()
		{}
		~BaseEffect()
		{
			QE.Verify( m_hEffect == IntPtr.Zero );
		}

		/// <summary>
		/// safe to call repeatedly. AESpectrumEffect and FFTEffect hide this method with new, so
		/// through a BaseEffect reference only this version runs and their GCHandle stays
		/// allocated.
		/// </summary>
		public void Destory()
		{
			if ( m_hEffect != IntPtr.Zero )
			{
				API.QESEDestroySoundEffect( m_hEffect );
				m_hEffect = IntPtr.Zero;
			}
		}

		public bool IsCreated()
		{
			return m_hEffect != IntPtr.Zero;
		}
		public bool Enable( bool bEnable )
		{
			QE.Verify( m_hEffect != IntPtr.Zero );
			// native code takes the flag as 1 or 0.
			return API.QESEEnableEffect( m_hEffect, bEnable ? 1 : 0 ) != 0;
		}
		/// <summary>
		/// copies the value into a fresh unmanaged buffer and passes the buffer's address as the
		/// parameter. The buffer is freed as soon as QESESetEffectParam returns, so the pointer is
		/// valid only during that call.
		/// </summary>
		protected bool SetParam<_ParamType>( QESoundEffectParam paramID, in _ParamType value ) where _ParamType : struct
		{
			QE.Verify( m_hEffect != IntPtr.Zero );

			// a value of variable length (EQUALIZER_DATA) is written as it marshals itself
			ICustomMarshalType<_ParamType>? custom = RuntimeHelpers.IsReferenceOrContainsReferences<_ParamType>() ? value as ICustomMarshalType<_ParamType> : null;
			// the size comes from GetLength for self-marshalling values and from Marshal.SizeOf
			// for plain structures.
			IntPtr pPtr = Marshal.AllocHGlobal( custom != null ? custom.GetLength() : Marshal.SizeOf<_ParamType>() );
			// MarshalValue advances its pointer by ref, so it gets this copy while pPtr stays at
			// the start of the buffer for the native call and for FreeHGlobal.
			IntPtr pWrite = pPtr;
			if ( custom != null )
				custom.MarshalValue( ref pWrite );
			else
				Marshal.StructureToPtr<_ParamType>( value, pPtr, false );
			bool pResult = API.QESESetEffectParam( m_hEffect, paramID, pPtr ) != 0;
			Marshal.FreeHGlobal( pPtr );
			return pResult;
		}
		/// <summary>
		/// the IntPtr itself is the parameter, not an address; enums and flags are cast to IntPtr
		/// to travel this way.
		/// </summary>
		protected bool SetParam( QESoundEffectParam paramID, IntPtr value )
		{
			QE.Verify( m_hEffect != IntPtr.Zero );
			return API.QESESetEffectParam( m_hEffect, paramID, value ) != 0;
		}

		/// <summary>
		/// zero means not created; every parameter setter verifies it is nonzero first.
		/// </summary>
		protected IntPtr m_hEffect = IntPtr.Zero;
	};

	public class AESpatialEffect : BaseEffect
	{
		public AESpatialEffect()
		{}

		public bool Create(SEService service)
		{
			QE.Verify(service.Handle != IntPtr.Zero);
			QE.Verify(m_hEffect == IntPtr.Zero);

			m_hEffect = API.QESECreateAEDSP(service.Handle);
			return m_hEffect != IntPtr.Zero;
		}

		public bool SetSpatialMode(in AESpkSpatialMode mode)
		{
			// the mode value travels in the pointer argument itself, through the IntPtr overload.
			return SetParam(
						QESoundEffectParam.QESEP_AE_SPK_DSP_FIRST,
						(IntPtr)mode);
		}

		public bool SetAudioScene(in AESpkSpatialAudioScene scene)
		{
			return SetParam(
						QESoundEffectParam.QESEP_AE_SPK_DSP_SCENE,
						(IntPtr)scene);
		}

		public bool SetHeadTrackingData(in QECommon.HEAD_TRACKING_DATA headTrackingData)
		{
			// the structure goes through the generic overload, so native code receives the address
			// of a temporary copy.
			return SetParam(
						QESoundEffectParam.QESEP_AE_SPK_DSP_HEAD_TRACKING_DATA,
						headTrackingData);
		}
	};

	public class AEMicDspEffect : BaseEffect
	{
		public AEMicDspEffect()
		{}

		public bool Create(SEService service)
		{
			QE.Verify(service.Handle != IntPtr.Zero);
			QE.Verify(m_hEffect == IntPtr.Zero);

			m_hEffect = API.QESECreateAEMicDSP(service.Handle);
			return m_hEffect != IntPtr.Zero;

		}

		/// <summary>
		/// these values are not cast to IntPtr, so they go through the generic overload and arrive
		/// as the address of a temporary copy.
		/// </summary>
		public bool SetMode( in AE_MIC_DSP_MODE mode )
		{
			return SetParam(
						QESoundEffectParam.QESEP_AE_MIC_DSP_FIRST,
						mode);
		}

		public bool SetThreshold( in AE_MIC_DSP_GATE_THRESHOLD threshold )
		{
			return SetParam(
						QESoundEffectParam.QESEP_AE_MIC_DSP_GATE_THRESHOLD,
						threshold);
		}

		public bool SetLevel( in AE_MIC_DSP_REDUCTION_LEVEL level )
		{
			return SetParam(
						QESoundEffectParam.QESEP_AE_MIC_DSP_REDUCTION_LEVEL,
						level);
		}

		public bool SetAINRLevel( in AE_MIC_DSP_AINR_LEVEL level )
		{
			return SetParam(
						QESoundEffectParam.QESEP_AE_MIC_DSP_AINR_LEVEL,
						level);
		}

		public bool SetSysVolume( in AE_MIC_DSP_SYS_VOL volume )
		{
			return SetParam(
						QESoundEffectParam.QESEP_AE_MIC_DSP_SYSTEM_VOLUME,
						volume);
		}
	};

	/// <summary>
	/// Create and SetSpatialSoundType are virtual so HX3DAndDTSEffect can create a different native
	/// effect and also accept DTS.
	/// </summary>
	public class Hx3DSpatialEffect : BaseEffect
	{
		public Hx3DSpatialEffect()
		{}

		public virtual bool Create(
				       SEService service,
				       in HX_SPATIAL_INFO info)
		{
			QE.Verify(service.Handle != IntPtr.Zero);
			QE.Verify(m_hEffect == IntPtr.Zero);

			m_hEffect = API.QESECreateHX3D(service.Handle, info);
			return m_hEffect != IntPtr.Zero;
		}

		/// <summary>
		/// all three accepted types write the same parameter ID with a different HXSpatialMode.
		/// SPATIAL_SOUND_DTS is not accepted here; it falls to default, which asserts and returns
		/// false without calling native code.
		/// </summary>
		public virtual bool SetSpatialSoundType(QECommon.SpatialSoundType type)
		{
			switch (type)
			{
				case SpatialSoundType.SPATIAL_SOUND_STATIC:
				{
					return SetParam(
								 QESoundEffectParam.QESEP_HX_SPK_DSP_FIRST,
								 (IntPtr)(
											 HXSpatialMode.MODE_STATIC_SURROUND )
									 );
				}
				case SpatialSoundType.SPATIAL_SOUND_DYNAMIC:
				{
					return SetParam(
								 QESoundEffectParam.QESEP_HX_SPK_DSP_FIRST,
								 (IntPtr)(
											 HXSpatialMode.MODE_DYNAMIC_SURROUND )
									 );
				}
				case SpatialSoundType.SPATIAL_SOUND_OFF:
				{
					return SetParam(
								 QESoundEffectParam.QESEP_HX_SPK_DSP_FIRST,
								 (IntPtr)(
											 HXSpatialMode.MODE_BYPASS )
									 );
				}
				default:
				{
					QE.Verify(false);
					return false;
				}
			}
		}

		/// <summary>
		/// maps all four types, including DTS; any other value asserts and falls back to
		/// MODE_BYPASS.
		/// </summary>
		public static HXSpatialMode ToEffectSpatialSoundType(SpatialSoundType type)
		{
			switch (type)
			{
				case SpatialSoundType.SPATIAL_SOUND_STATIC:
				{
					return HXSpatialMode.MODE_STATIC_SURROUND;
				}
				case SpatialSoundType.SPATIAL_SOUND_DYNAMIC:
				{
					return HXSpatialMode.MODE_DYNAMIC_SURROUND;
				}
				case SpatialSoundType.SPATIAL_SOUND_OFF:
				{
					return HXSpatialMode.MODE_BYPASS;
				}
				case SpatialSoundType.SPATIAL_SOUND_DTS:
				{
					return HXSpatialMode.MODE_DTS_SURROUND;
				}
				default:
				{
					QE.Verify(false);
					return HXSpatialMode.MODE_BYPASS;
				}
			}
		}

		/// <summary>
		/// identical except that DTS is not accepted: SPATIAL_SOUND_DTS reaches default, fails the
		/// verify and returns MODE_BYPASS, whereas ToEffectSpatialSoundType returns
		/// MODE_DTS_SURROUND.
		/// </summary>
		public static HXSpatialMode ToEffectSpatialSoundTypeNoDTS( SpatialSoundType type )
		{
			switch( type )
			{
				case SpatialSoundType.SPATIAL_SOUND_STATIC:
				{
					return HXSpatialMode.MODE_STATIC_SURROUND;
				}
				case SpatialSoundType.SPATIAL_SOUND_DYNAMIC:
				{
					return HXSpatialMode.MODE_DYNAMIC_SURROUND;
				}
				case SpatialSoundType.SPATIAL_SOUND_OFF:
				{
					return HXSpatialMode.MODE_BYPASS;
				}
				default:
				{
					QE.Verify( false );
					return HXSpatialMode.MODE_BYPASS;
				}
			}
		}

		public bool SetRoomType(in QECommon.RoomType roomType)
		{
			return SetParam(
						QESoundEffectParam.QESEP_HX_SPK_DSP_ROOM_TYPE,
						(IntPtr)roomType);
		}

		public bool SetHeadSizeData(in QECommon.HX_HEAD_SIZE_DATA headSizeData)
		{
			return SetParam(
						QESoundEffectParam.QESEP_HX_SPK_DSP_HEAD_SIZE,
						headSizeData);
		}
		public bool SetHeadTrackingData(in QECommon.HEAD_TRACKING_DATA headTrackingData)
		{
			return SetParam(
						QESoundEffectParam.QESEP_HX_SPK_DSP_HEAD_TRACKING_DATA,
						headTrackingData);
		}

		public bool SetCalibrationUsage(in QECommon.HXCalibrationUsage usage)
		{
			return SetParam( QESoundEffectParam.QESEP_HX_SPK_DSP_CALIBRATION_USAGE, (IntPtr)usage );
		}

		public bool SetCalibrationData(in HX_CALIBRATION_DATA data)
		{
			return SetParam( QESoundEffectParam.QESEP_HX_SPK_DSP_CALIBRATION_DATA, data );
		}
	};

	/// <summary>
	/// writes the same spatial-mode parameter as its base class, and also accepts SPATIAL_SOUND_DTS
	/// as MODE_DTS_SURROUND.
	/// </summary>
	public class HX3DAndDTSEffect : Hx3DSpatialEffect
	{
		public HX3DAndDTSEffect()
		{}

		public override bool Create(
				       SEService service,
				       in HX_SPATIAL_INFO info)
		{
			QE.Verify( service.Handle != IntPtr.Zero );
			QE.Verify( m_hEffect == IntPtr.Zero );

			// uses the combined native constructor in place of QESECreateHX3D.
			m_hEffect = API.QESECreateHX3DAndDTS( service.Handle, info );
			return m_hEffect != IntPtr.Zero;
		}

		public override bool SetSpatialSoundType(QECommon.SpatialSoundType type)
		{
			switch (type)
			{
				case SpatialSoundType.SPATIAL_SOUND_STATIC:
				{
					return SetParam(
								 QESoundEffectParam.QESEP_HX_SPK_DSP_FIRST,
								 (IntPtr)HXSpatialMode.MODE_STATIC_SURROUND
									 );
				}
				case SpatialSoundType.SPATIAL_SOUND_DYNAMIC:
				{
					return SetParam(
								 QESoundEffectParam.QESEP_HX_SPK_DSP_FIRST,
								 (IntPtr)HXSpatialMode.MODE_DYNAMIC_SURROUND
									 );
				}
				case SpatialSoundType.SPATIAL_SOUND_DTS:
				{
					return SetParam(
								 QESoundEffectParam.QESEP_HX_SPK_DSP_FIRST,
								 (IntPtr)HXSpatialMode.MODE_DTS_SURROUND
									 );
				}
				case SpatialSoundType.SPATIAL_SOUND_OFF:
				{
					return SetParam(
								 QESoundEffectParam.QESEP_HX_SPK_DSP_FIRST,
								 (IntPtr)HXSpatialMode.MODE_BYPASS
									 );
				}
				default:
				{
					QE.Verify(false);
					return false;
				}
			}
		}
	};

	class RenderEQEffect : BaseEffect
	{
		public RenderEQEffect()
		{}

		public bool Create(SEService service,
				       uint bandCount,
				       in float[] bands)
		{
			// the array may hold at most ALL_BAND_COUNT entries; bandCount is passed to native
			// code as given, separately from the array.
			QE.Verify(bands.Length <= (int)QESoundEffectParam.ALL_BAND_COUNT);
			QE.Verify(service.Handle != IntPtr.Zero);
			QE.Verify(m_hEffect == IntPtr.Zero);

			// the bands are packed into a QE_EQ_ALLBAND value that is passed to the native create
			// call.
			var data = new QE_EQ_ALLBAND( in bands );
			m_hEffect = API.QESECreateRenderEQ(
									service.Handle,
									bandCount,
									data
									);
			return m_hEffect != IntPtr.Zero;
		}

		public bool SetEqualizerGain( in QECommon.EQUALIZER_DATA data )
		{
			return SetParam(
						QESoundEffectParam.QESEP_EQ_FIRST,
						data);
		}
		public bool SetSpecialEq( in QECommon.SPECIAL_EQ data )
		{
			return SetParam(
						QESoundEffectParam.QESEP_EQ_SPECIAL,
						data);
		}
		public bool SetLowShelfFilter( in bool data )
		{
			// the flag travels as 1 or 0 in the pointer argument.
			return SetParam(
						QESoundEffectParam.QESEP_EQ_LOW_SHELF,
						(IntPtr)( data ? 1 : 0 ) );
		}
	};
	/// <summary>
	/// built like RenderEQEffect but with the capture create call, and it exposes only the
	/// equalizer gain setter.
	/// </summary>
	class CaptureEQEffect : BaseEffect
	{
		public CaptureEQEffect()
		{}

		public bool Create(SEService service,
				       uint bandCount,
				       in float[] bands)
		{
			QE.Verify(bands.Length <= (int)QESoundEffectParam.ALL_BAND_COUNT);
			QE.Verify(service.Handle != IntPtr.Zero);
			QE.Verify(m_hEffect == IntPtr.Zero);

			var data = new QE_EQ_ALLBAND( in bands );
			m_hEffect = API.QESECreateCaptureEQ(
										service.Handle,
										bandCount,
										data
										);
			return m_hEffect != IntPtr.Zero;
		}

		public bool SetEqualizerGain( in QECommon.EQUALIZER_DATA data )
		{
			return SetParam(
						QESoundEffectParam.QESEP_EQ_FIRST,
						data);
		}
	};

	/// <summary>
	/// the callback and interval are fixed at construction and used by Create; the native effect
	/// reports spectra through the static callback.
	/// </summary>
	class AESpectrumEffect : BaseEffect
	{
		public AESpectrumEffect(
						OnSpectrumChanged callback,
						uint interval)
		{
			m_Callback = callback;
			m_Interval = interval;
		}
		~AESpectrumEffect()
		{
			QE.Verify( !m_GCHandle.IsAllocated );
		}

		public bool Create(SEService service)
		{
			QE.Verify(service.Handle != IntPtr.Zero);
			QE.Verify(m_hEffect == IntPtr.Zero);
			QE.Verify(!m_GCHandle.IsAllocated);

			// the handle is allocated before the native call because its IntPtr is the callback
			// context, and it is freed again if creation fails, so a failed Create can be retried.
			m_GCHandle = GCHandle.Alloc(this);
			m_hEffect = API.QESECreateAESpectrum(
									service.Handle,
									GCHandle.ToIntPtr(m_GCHandle),
									SPECTRUM_CALLBACK,
									m_Interval
									);
			if (m_hEffect == IntPtr.Zero)
			{
				m_GCHandle.Free();
				return false;
			}

			return true;
		}

		/// <summary>
		/// does nothing unless Create succeeded; the native effect is destroyed before the GCHandle
		/// is freed, so the context it was given is not released while the effect still holds it.
		/// </summary>
		public new void Destory()
		{
			if (m_GCHandle.IsAllocated)
			{
				base.Destory();

				m_GCHandle.Free();
			}
		}

		/// <summary>
		/// context is the value from GCHandle.ToIntPtr in Create; it is turned back into the owning
		/// instance, and the spectrum is forwarded to that instance's callback.
		/// </summary>
		private static void SpectrumCallback(
						IntPtr context,
						AUDIO_SPECTRUM spectrum)
		{
			QE.Verify( context != System.IntPtr.Zero );

			AESpectrumEffect pThis = ClassConvert.IntPtrToClass<AESpectrumEffect>(context);
			pThis.m_Callback(spectrum);
		}

		/// <summary>
		/// static so the delegate, whose function pointer native code keeps, stays reachable and is
		/// not collected.
		/// </summary>
		private static readonly QESpectrum SPECTRUM_CALLBACK = new QESpectrum(SpectrumCallback);

		private GCHandle m_GCHandle;
		readonly private OnSpectrumChanged m_Callback;
		readonly private uint m_Interval;
	};
	/// <summary>
	/// created disabled; it is switched on and off by SetChannelTypes as the channel set goes from
	/// empty to non-empty and back.
	/// </summary>
	class FFTEffect : BaseEffect
	{
		public FFTEffect(
						OnFFTDataChanged callback,
						uint interval,
						uint bandCount = 32 )
		{
			m_Callback = callback;
			m_Interval = interval;
			// out-of-range counts are clamped, e.g. 64 becomes 32 and 0 becomes 1.
			m_BandCount = Math.Clamp( bandCount, 1u, 32u );
			m_Sensitivity = 1.0f;
		}
		~FFTEffect()
		{
			QE.Verify( !m_GCHandle.IsAllocated );
		}

		public bool Create( SEService service )
		{
			QE.Verify(service.Handle != IntPtr.Zero);
			QE.Verify(m_hEffect == IntPtr.Zero);
			QE.Verify(!m_GCHandle.IsAllocated);

			m_GCHandle = GCHandle.Alloc(this);
			// SetSensitivity may run before Create, and the sensitivity it stored is what is sent
			// here.
			m_hEffect = API.QESECreateFFT(
									service.Handle,
									GCHandle.ToIntPtr(m_GCHandle),
									FFT_CALLBACK,
									m_Interval,
									m_BandCount,
									(uint)m_ChannelTyps,
									m_Sensitivity
									);
			if (m_hEffect == IntPtr.Zero)
			{
				m_GCHandle.Free();
				return false;
			}

			// kept off until SetChannelTypes first sets a nonzero channel set.
			Enable( false );
			return true;
		}

		public new void Destory()
		{
			if (m_GCHandle.IsAllocated)
			{
				base.Destory();

				m_GCHandle.Free();
			}
		}

		/// <summary>
		/// the parameter is sent only when the value changes. For example, 0 to A sends A and
		/// enables; A to B, both nonzero, only sends B; B to 0 sends 0 and disables.
		/// </summary>
		public void SetChannelTypes( FFTChannelType channelTypes )
		{
			QE.Verify( m_hEffect != IntPtr.Zero );

			var oldChennelTypes = m_ChannelTyps;

			m_ChannelTyps = channelTypes;
			if( oldChennelTypes != m_ChannelTyps )
			{
				SetParam(
								QESoundEffectParam.QESEP_FFT_FIRST,
								(IntPtr)m_ChannelTyps );
			}
			if( oldChennelTypes == 0 && m_ChannelTyps != 0 )
			{
				Enable( true );
			}
			else if( oldChennelTypes != 0 && m_ChannelTyps == 0 )
			{
				Enable( false );
			}
		}
		public void SetSensitivity( float sensitivity )
		{
			// negative input is clamped, e.g. -2 becomes 0; the value is stored even before
			// Create, but it is sent to native code only once created and only when it differs
			// from the stored one.
			float cal = Math.Max( 0.0f, sensitivity );
			var old = m_Sensitivity;
			m_Sensitivity = cal;
			if( m_hEffect != IntPtr.Zero )
			{
				if( old != m_Sensitivity )
				{
					SetParam(
								QESoundEffectParam.QESEP_FFT_SENSITIVITY,
								m_Sensitivity );
				}
			}
		}
		private static void FFTCallback(
						IntPtr context,
						in QEFFT fft )
		{
			QE.Verify( context != System.IntPtr.Zero );

			// the context is the GCHandle value passed in Create; the FFT data is handed to the
			// owning instance's callback.
			FFTEffect pThis = ClassConvert.IntPtrToClass<FFTEffect>(context);
			pThis.m_Callback( fft );
		}

		/// <summary>
		/// static for the same reason as SPECTRUM_CALLBACK: native code keeps the function pointer.
		/// </summary>
		private static readonly QEFFTCallback FFT_CALLBACK = new QEFFTCallback(FFTCallback);

		private GCHandle m_GCHandle;
		readonly private OnFFTDataChanged m_Callback;
		readonly private uint m_Interval;
		readonly private uint m_BandCount;
		/// <summary>
		/// zero means no channels selected, which corresponds to the disabled state in
		/// SetChannelTypes.
		/// </summary>
		private FFTChannelType m_ChannelTyps;
		private float m_Sensitivity;
	};
}
