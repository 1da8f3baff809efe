/*
 * Runs the server process. Initialize takes a single-instance lock, opens the main and
 * per-subsystem logs and hooks crash and exception handlers. Start then brings up config, IPC, the
 * service profile, the USB, raw USB and AUX product factories and the feature services in a fixed
 * order. Any failure in Start runs the full Stop teardown and returns a distinct exit code.
 * Power-state changes from the OSC power listener fan out through a lock-guarded multicast
 * delegate, and product online/offline callbacks are forwarded to the OSC feature. Initialize is
 * meant to run before Start and Uninitialize after Stop, because Uninitialize closes the log that
 * both write to.
 */
using QEACCOUNT;
using QEAD;
using QEAE;
using QEAUX;
using QECommon;
using QECommon.Feature;
using static QECommon.Feature.AppSettingFeature;
using static QECommon.Feature.CursorFeature;
using static QECommon.Feature.OSCFeature;
using static QECommon.Feature.OSCPowerStateListenFeature;
using static QECommon.Feature.SOTAManager;
using static QECommon.Feature.WindowFocusMonitorFeature;
using QECommon.GameCentricLighting;
using static QECommon.GameCentricLighting.ProductManagement;
using static QECommon.QEConfig;
using QEDebug;
using QEDUMP;
using QEIPC;
using ServiceIPC = QECommon.ServiceIPC;
using QEMISC;
using QERC;
using QESE;
using QESHM;
using Microsoft.AspNetCore.Builder;
using System.Diagnostics;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using FeatureRoute;
using QEService.Feature;
using static QEService.Feature.GameDetectionFeature;
using QEService.Feature.Nanoleaf;
using static QEService.Feature.RCConnectionFeature;
using QEService.Platform.Windows;
using QEService.ProxyProduct;
using static QEService.XboxSeries;
using QEUSB;

namespace QEService
{
    /// <summary>
    /// Owns every component as a field and wires them together. It receives product callbacks
    /// because Start passes this instance to the product manager and to every factory's Register.
    /// </summary>
    public class Service : IProductStatusListener, IProductListener
    {
        /// <summary>
        /// Only SUCCESS and UNKNOWN have explicit values, so the others count up from 0 in
        /// declaration order: DUAL_INSTANCE = 1, LOG_INIT_FAIL = 2, the SDK close timeout code =
        /// 20, CURSOR_SERVICE_START_FAIL = 22. Inserting a member in the middle renumbers every
        /// member after it.
        /// </summary>
        public enum ProgramExitCode
        {
            SUCCESS = 0,
            DUAL_INSTANCE,
            LOG_INIT_FAIL,
            CONFIG_INIT_FAIL,
            IPC_SERVICE_CREATE_FAIL,
            PROFILE_START_FAIL,
            USB_LISTENER_CREATE_FAIL,
            PRODUCT_MANAGER_START_FAIL,
            USB_PRODUCT_FACTORY_REGISTER_FAIL,
            RAW_USB_PRODUCT_FACTORY_REGISTER_FAIL,
            AUX_PRODUCT_FACTORY_REGISTER_FAIL,
            AUDIO_EFFECT_MONITOR_START_FAIL,
            ACCOUNT_SERVICE_START_FAIL,
            FIREBASE_LOCAL_WEB_SERVICE_START_FAIL,
            SERVICE_IPC_START_FAIL,
            DUMP_FILE_UPLOADER_START_FAIL,
            OSC_POWER_LISTEN_START_FAIL,
            OSC_FEATURE_START_FAIL,
            OSC_PROCESS_START_FAIL,
            SN_DEVICE_CREATE_FAIL,
            AIROHA_SDK_CLOSE_TIMEOUT,
            MACRO_SERVICE_START_FAIL,
            CURSOR_SERVICE_START_FAIL,
            UNKNOWN = -1
        }

        /// <summary>
        /// Subscriber signature for power-state changes; subscribers are combined into
        /// m_pOnPowerStateChangedHandle.
        /// </summary>
        public delegate void OnPowerStateChangedHandle(QEPowerState state);

        /// <summary>
        /// File name of the single-instance lock, which Initialize places in the service data
        /// folder.
        /// </summary>
        private const string QE_SERVER_LOCK_NAME = "QUANTUM_SERVER_LOCK";

        private const string IPC_AUDIO_SERVICE_PATH = "QE_AUDIO_SERVICE";

        private const string IPC_AUX_SERVICE_PATH = "QE_AUX_SERVICE";

        /// <summary>
        /// Becomes true only at the end of a fully successful Start and false again at the end of
        /// Stop.
        /// </summary>
        private bool m_bStarted = false;

        /// <summary>
        /// Attached in Initialize and held until Uninitialize, or released at once when log setup
        /// fails.
        /// </summary>
        private readonly QECommon.QESingleInstance m_QESingleInstance = new QECommon.QESingleInstance();

        private readonly QECrashDump m_QECrashDump = new QECrashDump();

        /// <summary>
        /// Shared with the dump uploader and the account service through their constructors; Start
        /// refreshes it after every other component is up.
        /// </summary>
        private readonly QERemoteConfig m_QERemoteConfig = new QERemoteConfig();

        private readonly DumpFileUploader m_DumpFileUploader;

        private readonly ProductManager m_ProductManager;

        private readonly UserAccountService m_AccountService;

        private readonly USBProductFactory[] m_USBProductFactories;

        private readonly RawUSBProductFactory[] m_RawUSBProductFactories;

        private readonly AUXProductFactory m_AUXProductFactory;

        /// <summary>
        /// Set by Start from the local web service launch; Stop shuts it down only when it is
        /// non-null.
        /// </summary>
        private WebApplication? m_pWebApplication;

        /// <summary>
        /// Initialized first in Start and uninitialized last in Stop. It supplies the IPC port and
        /// receives the port actually used and the local web service URL.
        /// </summary>
        private readonly QECommon.QEConfig.Service m_Config = new QECommon.QEConfig.Service();

        private readonly QECommon.Feature.OSCFeature.Service m_OSCFeature;
        /// <summary>
        /// Multicast list of power-state subscribers; all writes go through
        /// m_OnPowerStateChangedLock.
        /// </summary>
        private OnPowerStateChangedHandle? m_pOnPowerStateChangedHandle;

        private readonly Feature.RCConnectionFeature.Service m_RCConnectionFeature;

        private readonly Feature.GameDetectionFeature.Service m_GameDetectionFeature;

        /// <summary>
        /// Service-wide profile, registered with the profile, account, RC, SOTA and app-setting
        /// components before Start loads it from Service.ini.
        /// </summary>
        private readonly DeviceProfile m_Profile = new DeviceProfile("");

        /// <summary>
        /// Created in Start from the configured port. Nearly every feature starts against it, so
        /// Stop destroys it only after they have stopped.
        /// </summary>
        private readonly QEIPC.Service m_IPCService = new QEIPC.Service();

        /// <summary>
        /// Channel to the app, started under the name "QE_SERVICE_APP"; the feedback and
        /// app-setting features attach to it.
        /// </summary>
        private readonly ServiceIPC m_ServiceIPC = new ServiceIPC();

        private readonly ProfileManager m_ProfileManager = new ProfileManager();

        private readonly QEUSB.Listener m_USBListener = new QEUSB.Listener();

        private readonly QECommon.Feature.FeedbackFeature.Service m_FeedbackFeature = new QECommon.Feature.FeedbackFeature.Service();

        private readonly QuantumControlProcessFeature m_ControlProcessFeature = new();

        private readonly QECommon.Feature.AppSettingFeature.Service m_AppSettingFeature = new();

        private readonly QECommon.Feature.OSCPowerStateListenFeature.Service m_OSCPowerStateListenFeature = new();

        /// <summary>
        /// Guards subscribe and unsubscribe on the power-state delegate.
        /// </summary>
        private readonly object m_OnPowerStateChangedLock = new object();

        private readonly QECommon.Feature.SOTAManager.Service m_SOTAManager = new();

        /// <summary>
        /// Handed to the lighting product factory and exposed through CrossControlManager.
        /// </summary>
        private readonly FeatureRouteManager m_CrossControlManager = new FeatureRouteManager();

        private readonly MacroService m_MacroService = new();

        private readonly QECommon.Feature.CursorFeature.Service m_CursorFeature = new();
        
        private readonly AudioEffectMonitor m_AudioEffectMonitor = new();

        private readonly Feature.RCManager m_RCManager = new Feature.RCManager();

        private readonly QECommon.Feature.WindowFocusMonitorFeature.Service m_WindowFocusMonitorFeature = new();

        /// <summary>
        /// Started and stopped only by the always-show-lighting-card setting callback; Stop also
        /// stops it unconditionally.
        /// </summary>
        private readonly QECommon.GameCentricLighting.ProductManagement.Service m_LightingProductManagement = new();

        private readonly FootstepManager m_FootstepManager = new();

        /// <summary>
        /// Field initializers run before this body, so m_ProfileManager, m_RCManager and
        /// m_WindowFocusMonitorFeature already exist when they are passed here. Every factory
        /// shares the one m_ProductManager.
        /// </summary>
        public Service() 
        {
            m_ProductManager = new ProductManager(m_ProfileManager);
            m_DumpFileUploader = new DumpFileUploader(m_QERemoteConfig);
            m_AccountService = new UserAccountService(m_QERemoteConfig);

            m_RCConnectionFeature = new Feature.RCConnectionFeature.Service(m_RCManager);
            m_GameDetectionFeature = new Feature.GameDetectionFeature.Service(m_ProfileManager, m_WindowFocusMonitorFeature);

            // The OSC feature is built with a fixed list of two base station product names.
            m_OSCFeature = new QECommon.Feature.OSCFeature.Service(
                [
                    "Q950BaseStation",
                    "Q950XBaseStation"
                ]);

            // Array order is the order of Register, Start, Stop and Unregister. The audio effect
            // monitor is given this same array.
            m_USBProductFactories =
            [
                new Q910Series.Q910(m_ProductManager),
                new Q910Series.Q910P(m_ProductManager),
                new Q910Series.Q910X(m_ProductManager),
                new Q910Series.Q910XB(m_ProductManager),
                new Q360Series.Q360(m_ProductManager),
                new Q360Series.Q360P(m_ProductManager),
                new Q360Series.Q360X(m_ProductManager),
                new Q360Series.Q360XB(m_ProductManager),
                new Q350Series.Q350B(m_ProductManager),
                new Q350Series.Q350TV2(m_ProductManager),
                new Q350Series.Q350TV1(m_ProductManager),
                new ProductQStreamStudio(m_ProductManager),
                new ProductQStream(m_ProductManager),
                new ProductQStreamTalk(m_ProductManager),
                new ProductQ610(m_ProductManager),
                new ProductQ810(m_ProductManager),
                new ProductQStreamWireless(m_ProductManager),
                new XboxSeries.Q910X(m_ProductManager),
                new XboxSeries.Q910XB(m_ProductManager),
                new XboxSeries.Q360X(m_ProductManager),
                new XboxSeries.Q360XB(m_ProductManager),
                new XboxSeries.Q650X(m_ProductManager),
                new XboxSeries.Q950X(m_ProductManager),
                new XboxSeries.Q520X(m_ProductManager),
                new QTWSSeries.TWS(m_ProductManager),
                new QTWSSeries.TWSCN(m_ProductManager),
                new QTWSSeries.TWSAir(m_ProductManager),
                // QOneSeries.cs is a product of another layout and stays out of the build (see README):
                // new QOneSeries.QOne(m_ProductManager),
                // new QOneSeries.QOne_V2(m_ProductManager),
                // new QOneSeries.QOne_P1(m_ProductManager),
                new ProductQ50C(m_ProductManager),
                new ProductQ300(m_ProductManager),
                new Q400Series.Q400(m_ProductManager),
                new Q400Series.Q400_V2(m_ProductManager),
                new Q400Series.Q400B(m_ProductManager),
                new Q600Series.Q600(m_ProductManager),
                new Q600Series.Q600_V2(m_ProductManager),
                new Q800Series.Q800(m_ProductManager),
                new Q800Series.Q800_V2(m_ProductManager),
                new Q520(m_ProductManager),
                new ProxyProduct.Q520X(m_ProductManager),
                new Q520UAC(m_ProductManager),
                new Q520XUAC(m_ProductManager),
                new Q650(m_ProductManager),
                new Q650UAC(m_ProductManager),
                new ProxyProduct.Q650X(m_ProductManager),
                new Q650XUAC(m_ProductManager),
                new Q950UAC(m_ProductManager),
                new Q950XUAC(m_ProductManager),
                new Q850(m_ProductManager),
                new Q850UAC(m_ProductManager),
                new BaseStationSeries.Q950(m_ProductManager),
                new BaseStationSeries.Q950X(m_ProductManager),
                new BaseStationSeries.Q950HID(m_ProductManager),
                new BaseStationSeries.Q950XHID(m_ProductManager),
            ];

            // Started only after every USB factory has started. The first factory here that fails
            // aborts Start with RAW_USB_PRODUCT_FACTORY_REGISTER_FAIL.
            m_RawUSBProductFactories =
            [
                new Q910Series.Q910Headset(m_ProductManager),
                new Q910Series.Q910Calibration(m_ProductManager),
                new Q910Series.Q910PHeadset(m_ProductManager),
                new Q910Series.Q910PCalibration(m_ProductManager),
                new Q910Series.Q910XHeadset(m_ProductManager),
                new Q910Series.Q910XCalibration(m_ProductManager),
                new Q910Series.Q910XBHeadset(m_ProductManager),
                new Q910Series.Q910XBCalibration(m_ProductManager),
                new Q360Series.Q360Headset(m_ProductManager),
                new Q360Series.Q360PHeadset(m_ProductManager),
                new Q360Series.Q360XHeadset(m_ProductManager),
                new Q360Series.Q360XBHeadset(m_ProductManager),
                new Q350Series.Q350THeadset(m_ProductManager),
                new ProductQ610Headset(m_ProductManager),
                new ProductQ810Headset(m_ProductManager),
                new Q950Series.Q950Calibration(m_ProductManager),
                new Q950Series.Q950XCalibration(m_ProductManager),
                new Q850Series.Q850Calibration(m_ProductManager),
                new Q350Series.Q350TDFU(m_ProductManager),
                new Q350Series.Q350THeadsetDFU(m_ProductManager),
                new Q360Series.Q360DFU(m_ProductManager),
                new Q360Series.Q360HeadsetDFU(m_ProductManager),
                new Q360Series.Q360PDFU(m_ProductManager),
                new Q360Series.Q360PHeadsetDFU(m_ProductManager),
                new Q360Series.Q360XDFU(m_ProductManager),
                new Q360Series.Q360XHeadsetDFU(m_ProductManager),
                new Q360Series.Q360XBDFU(m_ProductManager),
                new Q360Series.Q360XBHeadsetDFU(m_ProductManager),
                new QStreamTalkDFU(m_ProductManager),
                new QStreamStudioDFU(m_ProductManager),
            ];

            // The single AUX factory is started on the IPC port rather than on the USB listener.
            m_AUXProductFactory = new ProductAUX(m_ProductManager);
        }

        /// <summary>
        /// Returns the first failing step's exit code. Failures in the subsystem logs are passed to
        /// QE.Verify and never produce an exit code. The exception hooks are attached last, after
        /// every global is set up.
        /// </summary>
        public ProgramExitCode Initialize()
        {
            // Certify only one quantum server exist.
            string sLockPath = Path.Combine(UtilPath.GetServiceDataFolder(), QE_SERVER_LOCK_NAME);
            // Attach fails when another process already holds the lock. OnLaunchingEvent is
            // registered here to receive the data of later launches.
            if (!m_QESingleInstance.Attach(sLockPath, OnLaunchingEvent))
            {
                return ProgramExitCode.DUAL_INSTANCE;
            }

            string sLogPath = UtilPath.GetLogFolder();
            // The size argument is 5 * 1024 * 1024 = 5,242,880 bytes, and output goes only to the
            // file.
            if (!Log.Initialize(Path.Combine(sLogPath, "QuantumServer.log"), "QuantumServer", Log.OutputType.ONLY_FILE, 5 * 1024 * 1024))
            {
                // Releases the lock before giving up, so a later launch is not refused as a
                // duplicate.
                m_QESingleInstance.Detach();
                return ProgramExitCode.LOG_INIT_FAIL;
            }

            // Joins the arguments one per line for the launch log entry.
            string[] args = Environment.GetCommandLineArgs();
            string argContent = string.Join(Environment.NewLine, args);
            Log.Info("[ServerLaunch] Args=" + argContent);
            // The null-forgiving operator assumes the file version attribute is present. If it is
            // missing, GetCustomAttribute returns null and reading Version throws.
            Log.Info("Version: " + typeof(Service).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()!.Version);

            // Each subsystem writes to its own file beside the main log.
            QE.Verify(QESHM.Global.Initialize(Path.Combine(sLogPath, "QuantumServerSHM.log")));
            m_QERemoteConfig.Initialize();
            QE.Verify(m_DumpFileUploader.Initialize());
            // OnProcessCrashed becomes the callback for the crash dump handler.
            QE.Verify(m_QECrashDump.Initialize("QuantumServer", OnProcessCrashed));
            QE.Verify(QEIPC.Global.Initialize(Path.Combine(sLogPath, "QuantumServerIPC.log")));
            QE.Verify(QEHID.Global.Initialize(Path.Combine(sLogPath, "QuantumServerHID.log")));
            QE.Verify(QESE.Global.Initialize(Path.Combine(sLogPath, "QuantumServerSE.log")));
            QE.Verify(QEUSB.Global.Initialize(Path.Combine(sLogPath, "QuantumServerUSB.log")));
            QE.Verify(QEAUX.Global.Initialize(Path.Combine(sLogPath, "QuantumServerAUX.log")));
            QE.Verify(QEAD.Global.Initialize(Path.Combine(sLogPath, "QuantumServerAudio.log")));
            QE.Verify(QEMISC.Global.Initialize(Path.Combine(sLogPath, "QuantumServerMisc.log")));
            QE.Verify(QERC.Global.Initialize(Path.Combine(sLogPath, "QuantumServerRC.log")));

            // Uninitialize detaches these hooks before it tears down anything else.
            AppDomain.CurrentDomain.UnhandledException += OnExceptionOccurred;
            AppDomain.CurrentDomain.FirstChanceException += FirstChanceExceptionHandler;

            return ProgramExitCode.SUCCESS;
        }

        /// <summary>
        /// Undoes Initialize in roughly reverse order.
        /// </summary>
        public void Uninitialize()
        {
            AppDomain.CurrentDomain.FirstChanceException -= FirstChanceExceptionHandler;
            AppDomain.CurrentDomain.UnhandledException -= OnExceptionOccurred;

            QERC.Global.Uninitialize();
            QEMISC.Global.Uninitialize();
            QEAD.Global.Uninitialize();
            QEAUX.Global.Uninitialize();
            QEUSB.Global.Uninitialize();
            QESE.Global.Uninitialize();
            QEHID.Global.Uninitialize();
            QEIPC.Global.Uninitialize();
            m_QECrashDump.Uninitialize();
            m_DumpFileUploader.Uninitialize();
            m_QERemoteConfig.Uninitialize();
            QESHM.Global.Uninitialize();
            // Runs before Log.Uninitialize so its error line still reaches the log.
            FocusQuitPrintInfo();
            Log.Uninitialize();
            m_QESingleInstance.Detach();
            // Runs last, after the lock is released, because Environment.Exit ends the process at
            // once.
            FocusQuitVerify();
        }
        /// <summary>
        /// Logs the SDK close timeout count only when it is non-zero.
        /// </summary>
        private static void FocusQuitPrintInfo()
        {
            if (AirohaEq.CloseSDKTimeoutCount() != 0)
            {
                Log.Error($"AirohaEq close sdk timeout count={AirohaEq.CloseSDKTimeoutCount()}");
            }
        }
        /// <summary>
        /// Exits with code 20 (the SDK close timeout value) whenever any close timeout was counted,
        /// replacing the normal exit.
        /// </summary>
        private static void FocusQuitVerify()
        {
            if (AirohaEq.CloseSDKTimeoutCount() != 0)
            {
                Environment.Exit((int)ProgramExitCode.AIROHA_SDK_CLOSE_TIMEOUT);
            }
        }

        /// <summary>
        /// Every failing step records its code and jumps to SKIP_IPC, which runs the whole Stop and
        /// returns that code. Stop does not track which steps ran, so it also calls Stop and
        /// Unregister on components that never started. Codes are shared: the RC connection, window
        /// focus, game detection and app IPC failures all return SERVICE_IPC_START_FAIL, and three
        /// profile failures return PROFILE_START_FAIL.
        /// </summary>
        public ProgramExitCode Start(IServicePowerEventListener listener)
        {
            // Returns before anything has started, so Stop is not run on this path.
            if (!m_Config.Initialize())
            {
                Log.Warning("QE server config initialize failed!");
                return ProgramExitCode.CONFIG_INIT_FAIL;
            }

            // Static profile setup, done before the profile manager is registered or started.
            ProfileManager.Setup();

            ProgramExitCode exitCode = ProgramExitCode.SUCCESS;

            if (!m_ControlProcessFeature.Start(listener))
            {
                Log.Error("QuantumControlProcessFeature start failed!");
                exitCode = ProgramExitCode.OSC_PROCESS_START_FAIL;
                goto SKIP_IPC;
            }

            ushort servicePort = m_Config.IPCPort;
            // The port is passed by ref, so Create can change it. The result is written back to
            // config and reused for the USB listener and the AUX factory.
            if (!m_IPCService.Create(ref servicePort))
            {
                Log.Error("IPC service create failed!");
                exitCode = ProgramExitCode.IPC_SERVICE_CREATE_FAIL;
                goto SKIP_IPC;
            }
            m_Config.IPCPort = servicePort;

            // These registrations, and those down to the app-setting feature, all come before
            // m_Profile.Start below.
            m_ProductManager.Register(m_IPCService, this, m_RCManager, m_FootstepManager);
            m_ProfileManager.Register(m_Profile, m_IPCService, m_AccountService);
            m_AccountService.Register(m_Profile, m_IPCService);

            // Looks up a standalone profile by name. If it is missing, Start fails with
            // PROFILE_START_FAIL before the service profile is loaded.
            DeviceProfile? macroItemProf = m_ProfileManager.GetStandaloneProfile("MacroItemListProf");
            if (macroItemProf == null)
            {
                Log.Error("MacroItems standalone profile not found!");
                exitCode = ProgramExitCode.PROFILE_START_FAIL;
                goto SKIP_IPC;
            }
            m_MacroService.Register(macroItemProf);

            m_RCConnectionFeature.Register(m_Profile);
            m_GameDetectionFeature.Register();
            m_SOTAManager.Register(m_Profile, m_IPCService);

            m_AppSettingFeature.Register(m_Profile, m_ServiceIPC,
                OnLanguageChanged,
                OnAlwaysShowLightingCardChanged);

            // Loads the service profile from Service.ini in the service data folder. On success,
            // the app-setting feature's OnProfileStart and the SOTA manager's Start follow.
            if (!m_Profile.Start(Path.Combine(UtilPath.GetServiceDataFolder(), "Service.ini"), false))
            {
                Log.Error("Profile start failed!");
                exitCode = ProgramExitCode.PROFILE_START_FAIL;
                goto SKIP_IPC;
            }
            m_AppSettingFeature.OnProfileStart();
            m_SOTAManager.Start();

            // Factories register with this listener now but are started only after the USB
            // listener, the features and both managers are up.
            foreach (USBProductFactory pFactory in m_USBProductFactories)
                pFactory.Register(this);
            foreach (RawUSBProductFactory pFactory in m_RawUSBProductFactories)
                pFactory.Register(this);
            m_AUXProductFactory.Register(this);

            // The USB listener is created on the same port the IPC service ended up using.
            if (!m_USBListener.Create(servicePort, 0))
            {
                Log.Error("IUSBDevice start IPC service failed.");
                exitCode = ProgramExitCode.USB_LISTENER_CREATE_FAIL;
                goto SKIP_IPC;
            }

            if (!m_OSCFeature.Start(m_IPCService))
            {
                Log.Error("OSCFeature start failed.");
                exitCode = ProgramExitCode.OSC_FEATURE_START_FAIL;
                goto SKIP_IPC;
            }

            if (!m_RCConnectionFeature.Start(m_IPCService))
            {
                Log.Error("RC connection feature start failed!");
                exitCode = ProgramExitCode.SERVICE_IPC_START_FAIL;
                goto SKIP_IPC;
            }

            if (!m_WindowFocusMonitorFeature.Start(m_IPCService))
            {
                Log.Error("WindowFocusMonitorFeature start failed!");
                exitCode = ProgramExitCode.SERVICE_IPC_START_FAIL;
                goto SKIP_IPC;
            }

            if (!m_GameDetectionFeature.Start(m_IPCService))
            {
                Log.Error("GameDetectionFeature start failed!");
                exitCode = ProgramExitCode.SERVICE_IPC_START_FAIL;
                goto SKIP_IPC;
            }

            // The product manager starts after the features, and the profile manager after the
            // product manager.
            if (!m_ProductManager.Start())
            {
                Log.Error("product manager start failed!");
                exitCode = ProgramExitCode.PRODUCT_MANAGER_START_FAIL;
                goto SKIP_IPC;
            }

            if (!m_ProfileManager.Start(m_IPCService))
            {
                Log.Error("Profile manager start failed!");
                exitCode = ProgramExitCode.PROFILE_START_FAIL;
                goto SKIP_IPC;
            }

            // The first failing factory ends the loop, and its ToString text goes into the log.
            foreach (USBProductFactory pFactory in m_USBProductFactories)
            {
                if (!pFactory.Start(m_USBListener))
                {
                    Log.Error($"usb product factory register failed! {pFactory}");
                    exitCode = ProgramExitCode.USB_PRODUCT_FACTORY_REGISTER_FAIL;
                    goto SKIP_IPC;
                }
            }
            foreach (RawUSBProductFactory pFactory in m_RawUSBProductFactories)
            {
                if (!pFactory.Start(m_USBListener))
                {
                    Log.Error($"raw usb product factory register failed! {pFactory}");
                    exitCode = ProgramExitCode.RAW_USB_PRODUCT_FACTORY_REGISTER_FAIL;
                    goto SKIP_IPC;
                }
            }
            if (!m_AUXProductFactory.Start(servicePort))
            {
                Log.Error("aux device start failed!");
                exitCode = ProgramExitCode.AUX_PRODUCT_FACTORY_REGISTER_FAIL;
                goto SKIP_IPC;
            }

            // The network is enabled, and RC subscribes to power changes, only after every factory
            // has started; Stop reverses both.
            m_RCConnectionFeature.EnableNetwork();
            SubscribePowerStateChanged(m_RCConnectionFeature.OnPowerStateChanged);

            if (!m_AudioEffectMonitor.Start(m_USBProductFactories))
            {
                Log.Error("Audio effect monitor start failed!");
                exitCode = ProgramExitCode.AUDIO_EFFECT_MONITOR_START_FAIL;
                goto SKIP_IPC;
            }

            if (!m_AccountService.Start(m_IPCService))
            {
                Log.Error("userAccount start failed");
                exitCode = ProgramExitCode.ACCOUNT_SERVICE_START_FAIL;
                goto SKIP_IPC;
            }

            if (!m_MacroService.Start(m_IPCService))
            {
                Log.Error("Macro service start failed");
                exitCode = ProgramExitCode.MACRO_SERVICE_START_FAIL;
                goto SKIP_IPC;
            }

            // The handle is expected to be null here, so Start does not replace a live web
            // application.
            QE.Verify(m_pWebApplication == null);
            m_pWebApplication = Firebase.RunLocalWebServiceAsync();
            if (m_pWebApplication == null)
            {
                Log.Error("Firebase local web service start failed!");
                exitCode = ProgramExitCode.FIREBASE_LOCAL_WEB_SERVICE_START_FAIL;
                goto SKIP_IPC;
            }

            // First takes the first listening URL and throws InvalidOperationException if the
            // collection is empty.
            m_Config.LocalWebServiceUrl = m_pWebApplication.Urls.First();
            Log.Info("Firebase local web service starts: " + m_Config.LocalWebServiceUrl);

            // Feedback is attached to the app channel before that channel starts.
            m_FeedbackFeature.Register(m_ServiceIPC);
            if (!m_ServiceIPC.Start(m_IPCService, "QE_SERVICE_APP"))
            {
                Log.Error("Service IPC ( Service <-> APP ) start failed!");
                exitCode = ProgramExitCode.SERVICE_IPC_START_FAIL;
                goto SKIP_IPC;
            }

            if (!m_DumpFileUploader.Start(m_IPCService))
            {
                Log.Error("Dump file uploader start failed!");
                exitCode = ProgramExitCode.DUMP_FILE_UPLOADER_START_FAIL;
                goto SKIP_IPC;
            }

            // The power listener calls OnPowerStateChanged, which fans out to every subscriber,
            // including the RC feature.
            if (!m_OSCPowerStateListenFeature.Start(m_IPCService, OnPowerStateChanged))
            {
                Log.Error("OSC power state listen start failed!");
                exitCode = ProgramExitCode.OSC_POWER_LISTEN_START_FAIL;
                goto SKIP_IPC;
            }

            if (!m_CursorFeature.Start(m_IPCService))
            {
                Log.Error("Cursor feature start failed!");
                exitCode = ProgramExitCode.CURSOR_SERVICE_START_FAIL;
                goto SKIP_IPC;
            }

            // The remote config is refreshed only after every component has started.
            m_QERemoteConfig.RefreshRemoteConfig();

            string[] commandLineArgs = Environment.GetCommandLineArgs();
            // On an install or upgrade launch, the app is launched with this process's arguments.
            // OnLaunchingEvent does the same for later launches that reach this instance.
            if (commandLineArgs.Contains("-Install") || commandLineArgs.Contains("-Upgrade"))
            {
                AppLauncher.LaunchApp(commandLineArgs);
            }

            // Reached only when every step succeeded, so exitCode is still SUCCESS.
            m_bStarted = true;
            return exitCode;

        // Failure path for every step after config initialization.
        SKIP_IPC:
            Stop();
            return exitCode;
        }

        /// <summary>
        /// Tears down roughly in reverse of Start. Features stop first, then factories and managers
        /// stop and the USB listener is destroyed. Next come the unregistrations and the profile
        /// stop, and finally the IPC service, the control process and the config. Start's failure
        /// path also runs this, so each call here may reach a component that was never started.
        /// </summary>
        public void Stop()
        {
            Log.Info("Service stop begin!");

            m_CursorFeature.Stop(m_IPCService);
            Log.Info("Cursor feature stop begin!");

            m_OSCPowerStateListenFeature.Stop();
            Log.Info("Power state listen stop begin!");

            m_DumpFileUploader.Stop();
            Log.Info("Dump file uploader stopped");

            Log.Info("Service IPC ( Service <-> APP ) stop begin!");
            m_ServiceIPC.Stop();
            Log.Info("Service IPC ( Service <-> APP ) stopped!");
            m_FeedbackFeature.Unregister(m_ServiceIPC);

            Log.Info("Quantum service stop begin!");
            m_AccountService.Stop(m_IPCService);
            Log.Info("Account service stopped!");

            m_MacroService.Stop(m_IPCService);
            Log.Info("Macro service stopped!");

            if (m_pWebApplication != null)
            {
                // Called without awaiting its result here.
                Firebase.StopLocalWebServiceAsync(m_pWebApplication);
                Log.Info("Firebase local web service stopped!");
            }

            m_AudioEffectMonitor.Stop();
            Log.Info("Audio effect monitor stopped!");

            // Removes the RC handler before RC's network is disabled.
            UnsubscribePowerStateChanged(m_RCConnectionFeature.OnPowerStateChanged);

            m_RCConnectionFeature.DisableNetwork();
            Log.Info("RC deactivated network!");

            Log.Info("SN device deactivated network!");
            m_AUXProductFactory.Stop();
            Log.Info("Aux product factory stopped!");

            // Raw factories stop before USB factories, each in array order; both are unregistered
            // only after the listener is destroyed.
            foreach (RawUSBProductFactory pFactory in m_RawUSBProductFactories)
                pFactory.Stop();
            Log.Info("Raw usb product factory stopped!");
            foreach (USBProductFactory pFactory in m_USBProductFactories)
                pFactory.Stop();
            Log.Info("Usb product factory stopped!");

            m_ProfileManager.Stop();
            Log.Info("Profile manager stopped!");

            m_ProductManager.Stop();
            Log.Info("Product manager stopped!");

            m_GameDetectionFeature.Stop();
            Log.Info("GameDetection stopped!");

            m_LightingProductManagement.Stop();
            Log.Info("LightingProductManagement stopped!");

            m_WindowFocusMonitorFeature.Stop();
            Log.Info("WindowFocusMonitorFeature stopped!");

            m_RCConnectionFeature.Stop();
            Log.Info("RC stopped!");

            m_OSCFeature.Stop();
            Log.Info("OSCFeature stopped");

            // Destroyed only after every factory using it has stopped.
            m_USBListener.Destroy();
            Log.Info("Usb listener destroied!");

            m_AUXProductFactory.Unregister();
            Log.Info("Aux product factory unregister done!");

            foreach (RawUSBProductFactory pFactory in m_RawUSBProductFactories)
                pFactory.Unregister();
            Log.Info("Raw usb product factory unregister done!");
            foreach (USBProductFactory pFactory in m_USBProductFactories)
                pFactory.Unregister();
            Log.Info("Usb product factory unregister done!");
            m_SOTAManager.Stop();
            Log.Info("SOTAManager stop done!");

            m_Profile.Stop();
            Log.Info("Profile stopped!");

            m_AppSettingFeature.Unregister(m_ServiceIPC);
            Log.Info("AppSettingFeature unregister done!");
            m_SOTAManager.Unregister();
            Log.Info("SOTAManager unregister done!");

            m_ProfileManager.Unregister(m_IPCService, m_AccountService);
            Log.Info("Profile manager unregister done!");

            m_ProductManager.Unregister();
            Log.Info("Product manager unregister done!");

            m_GameDetectionFeature.Unregister();
            Log.Info("GameDetection unregister done!");

            m_RCConnectionFeature.Unregister();
            Log.Info("SNDevice unregister done!");

            m_AccountService.Unregister(m_IPCService);
            Log.Info("userAccount service unregister done!");

            m_MacroService.Unregister();
            Log.Info("Macro service unregister done!");

            // Destroyed only after every feature that started on it has stopped or unregistered.
            m_IPCService.Destroy();
            Log.Info("Ipc service destroy done!");

            m_ControlProcessFeature.Stop();
            Log.Info("QuantumControlProcessFeature stop done!");

            // The config goes last because Start initialized it first.
            m_Config.Uninitialize();
            Log.Info("Config uninitialize done!");

            Log.Info("Service stop done!");

            m_bStarted = false;
        }

        /// <summary>
        /// Reports true only between a fully successful Start and the next Stop.
        /// </summary>
        public bool IsStarted()
        {
            return m_bStarted;
        }

        /// <summary>
        /// Adding the same handler twice makes it run twice per change, and one unsubscribe removes
        /// one occurrence.
        /// </summary>
        public void SubscribePowerStateChanged(OnPowerStateChangedHandle onPowerStateChangedHandle)
        {
            lock (m_OnPowerStateChangedLock)
            {
                m_pOnPowerStateChangedHandle += onPowerStateChangedHandle;
            }
        }

        /// <summary>
        /// Removes the last matching occurrence; removing a handler that is not in the list leaves
        /// the list unchanged.
        /// </summary>
        public void UnsubscribePowerStateChanged(OnPowerStateChangedHandle onPowerStateChangedHandle)
        {
            lock (m_OnPowerStateChangedLock)
            {
                if (m_pOnPowerStateChangedHandle != null)
                {
                    m_pOnPowerStateChangedHandle -= onPowerStateChangedHandle;
                }
            }
        }

        /// <summary>
        /// The ?. reads the field once, so nothing runs when there are no subscribers. It runs
        /// without the lock, on the caller's thread. Delegates are immutable, so a subscribe or
        /// unsubscribe during the invocation takes effect from the next change.
        /// </summary>
        private void OnPowerStateChanged(QEPowerState state)
        {
            m_pOnPowerStateChangedHandle?.Invoke(state);
        }

        /// <summary>
        /// Passes the new language code on to the OSC feature.
        /// </summary>
        private void OnLanguageChanged(in string languageCode)
        {
            m_OSCFeature.NotifyLanguageChanged(languageCode);
        }

        /// <summary>
        /// When true, starts lighting management with one product factory bound to the
        /// cross-control manager, unless it is already running, in which case it only logs a
        /// warning. When false, StopAsync is called without awaiting it here.
        /// </summary>
        private void OnAlwaysShowLightingCardChanged(bool bShow)
        {
            if (bShow)
            {
                if (!m_LightingProductManagement.IsRunning())
                {
                    m_LightingProductManagement.Start([new NanoleafProductFactory(m_CrossControlManager)], m_IPCService);
                }
                else
                {
                    Log.Warning("LightingProductManagement restarts repeatedly");
                }
            }
            else
            {
                m_LightingProductManagement.StopAsync();
            }
        }

        /// <summary>
        /// Receives the raw data of a later launch, decodes it as UTF-8 and splits it on newlines.
        /// Install or upgrade arguments launch the app with those arguments; any other arguments
        /// are only logged.
        /// </summary>
        private void OnLaunchingEvent(byte[] data)
        {
            string[] launchData = Encoding.UTF8.GetString(data).Split(Environment.NewLine);
            Log.Info("[ServerLaunch] args=" + string.Join(" ", launchData));

            //Server will be launched more than once when update, but the server only needs to be launched once.
            if (launchData.Contains("-Install") || launchData.Contains("-Upgrade"))
            {
                AppLauncher.LaunchApp(launchData);
                return;
            }
        }

        /// <summary>
        /// Opens an existing file for reading and writing, seeks to byte offset 20 and writes the
        /// value from UtilTime.GetLoaclTime in BinaryWriter's encoding for its type. Errors are
        /// logged and not rethrown.
        /// </summary>
        private void ModifyMiniDumpTimestamp(string dumpFilePath)
        {
            try
            {
                using (FileStream loFileStream = new FileStream(dumpFilePath, FileMode.Open, FileAccess.ReadWrite))
                using (BinaryWriter loBinaryWriter = new BinaryWriter(loFileStream))
                {
                    loFileStream.Seek(20, SeekOrigin.Begin);
                    loBinaryWriter.Write(QECommon.UtilTime.GetLoaclTime());
                }
            }
            catch (Exception exception)
            {
                Log.Error("ModifyMiniDumpTimestamp Error: " + exception.Message);
            }
        }

        /// <summary>
        /// Moves the dump into the dump folder under the same file name, replacing any file already
        /// there, and hands it to the uploader. For example, X\a.dmp moves to DumpFolder\a.dmp. The
        /// process is then killed whether or not the move succeeded.
        /// </summary>
        private void OnProcessCrashed(string crashInfo, string dumpFilePath)
        {
            string newFilePath = Path.Combine(UtilPath.GetDumpFolder(), Path.GetFileName(dumpFilePath));
            try
            {
                if (File.Exists(newFilePath))
                    File.Delete(newFilePath);

                File.Move(dumpFilePath, newFilePath);
                Log.Info($"Moved dump {dumpFilePath} to {newFilePath}");

                //Upload dump file
                m_DumpFileUploader.OnServerCrashed(newFilePath);
            }
            catch (Exception exception)
            {
                Log.Error($"Move dump {dumpFilePath} to {newFilePath} fail: {exception.Message}");
            }

            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Logs the full exception details and then kills the process. The cast throws
        /// InvalidCastException if the object is not an Exception.
        /// </summary>
        private void OnExceptionOccurred(object sender, UnhandledExceptionEventArgs args)
        {
            QE.Verify(args.ExceptionObject is Exception);
            Exception exception = (Exception)args.ExceptionObject;
            Log.Fatal(
                $"\r\n"
                + $"Fatal Exception Details:\r\n"
                + $"Sender: {sender}\r\n"
                + $"Message: {exception.Message}\r\n"
                + $"Source: {exception.Source}\r\n"
                + $"Inner Exception: {exception.InnerException}\r\n"
                + $"HResult: 0x{exception.HResult:X8}\r\n"
                + $"TargetSite: {exception.TargetSite}\r\n"
                + $"Data: {exception.Data}\r\n"
                + $"StackTrace: {exception.StackTrace}\r\n"
                );

            // Crash
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// First-chance events fire for every thrown exception, even ones caught later, so handled
        /// exceptions are logged too. Cancellations, including TaskCanceledException as a subclass,
        /// and socket errors are skipped.
        /// </summary>
        private void FirstChanceExceptionHandler(object sender, FirstChanceExceptionEventArgs e)
        {
            if (e.Exception is OperationCanceledException or SocketException)
            {
                return;
            }

            Log.Error(
                $"\r\n"
                + $"First Exception Details:\r\n"
                + $"Sender: {sender}\r\n"
                + $"Message: {e.Exception.Message}\r\n"
                + $"Source: {e.Exception.Source}\r\n"
                + $"Inner Exception: {e.Exception.InnerException}\r\n"
                + $"Inner Exception StackTrace: {e.Exception.InnerException?.StackTrace}\r\n"
                + $"Name: {e.Exception.GetType().FullName}\r\n"
                + $"HResult: 0x{e.Exception.HResult:X8}\r\n"
                + $"Data: {e.Exception.Data}\r\n"
                + $"StackTrace: {e.Exception.StackTrace}\r\n"
                );
        }

        /// <summary>
        /// Forwards the product's info to the OSC feature when it comes online.
        /// </summary>
        void IProductStatusListener.OnProductOnline(IProduct product)
        {
            m_OSCFeature.NotifyProductOnline(product.GetProductInfo());
        }

        /// <summary>
        /// Forwards the product's info to the OSC feature when it goes offline.
        /// </summary>
        void IProductStatusListener.OnProductOffline(IProduct product)
        {
            m_OSCFeature.NotifyProductOffline(product.GetProductInfo());
        }

        /// <summary>
        /// Readiness changes need no action here.
        /// </summary>
        void IProductListener.OnProductReady(IProduct product)
        {
        }

        void IProductListener.OnProductNotReady(IProduct product)
        {
        }

        /// <summary>
        /// Exposes the route manager that the lighting factory is bound to.
        /// </summary>
        public FeatureRouteManager CrossControlManager => m_CrossControlManager;

        /// <summary>
        /// Exposes the macro service that Start registers and starts.
        /// </summary>
        public MacroService MacroService => m_MacroService;
    }
}
