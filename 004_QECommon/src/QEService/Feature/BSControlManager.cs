/*
 * BSControlManager connects the base-station control service and the feature controller to two
 * input modes and to the overlay listener. Actions passed to OnAction go to the classic or radial
 * mode according to m_CurMode, which OnControlModeChanged sets while moving listener registrations
 * to the active mode. Provider and product events are forwarded to the overlay, except product
 * status, which is buffered until OnProductReady and then flushed. Register registers service,
 * controller and both modes in that order, and Unregister undoes them in reverse.
 */
using FeatureRoute;
using static FeatureRoute.FRBSControlFeature;
using FeatureRoute;
using QECommon;
using QECommon.Feature;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Log = QEDebug.Log;

namespace QEService.Feature;

partial class BSControlManager : IBSFeatureRouteListened, IFeature, IFRBSProviderPropertyChanged
{
    #region 成员变量

    private readonly FRBSControlFeature.Service m_BSControlService;
    private readonly FRBSController m_Controler;
    private readonly Classic m_ClassicMode;
    private readonly Radial m_RadialMode;
    private readonly object m_Lock = new();

    // BCPV3 键鼠消息实际发送函数
    private Action<BSConrolType, BSControlFeature>? m_pHIDAction;
    private readonly IOverlayControlPropertyListened m_OverlayListener;

    private BSControlMode m_CurMode; // 默认为 CLASSIC 模式

    // 已接收的产品信息
    private volatile bool m_bNotifiedProductStatus = false;

    // 暂存Product状态消息缓存队列，产品和profile都就绪时再激活通知overlay
    private readonly List<PRODUCT_STATUS> m_ProductStatusList = new List<PRODUCT_STATUS>();
    private readonly string m_ProductType;
    /// <summary>
    /// Guarded by m_Lock; while false, product status changes are buffered in m_ProductStatusList
    /// instead of forwarded.
    /// </summary>
    private bool m_bReady;

    #endregion 成员变量

    #region 初始构造函数

    public BSControlManager(FeatureRouteManager manager, ServiceIPC ipc, IProfile profile,
        MessageOwner messageOwner, IOverlayControlPropertyListened overlayListener, string productType)
    {
        this.m_OverlayListener = overlayListener;

        this.m_BSControlService = new FRBSControlFeature.Service(profile, messageOwner, ipc, this);
        this.m_Controler = new FRBSController(manager, this);

        this.m_ClassicMode = new Classic(overlayListener);
        this.m_RadialMode = new Radial(overlayListener);

        this.m_CurMode = BSControlMode.CLASSIC;
        this.m_ProductType = productType;
    }

    #endregion 初始构造函数

    #region 对外接口实现

    /// <summary>
    /// If the controller fails to register, the already registered service is undone so a false
    /// result leaves nothing registered; the modes are registered only after both succeed.
    /// </summary>
    public bool Register()
    {
        if (!m_BSControlService.Register())
        {
            return false;
        }

        if (!m_Controler.Register())
        {
            m_BSControlService.Unregister();
            return false;
        }

        m_ClassicMode.Register();
        m_RadialMode.Register();
        return true;
    }

    public void Unregister()
    {
        m_RadialMode.Unregister();
        m_ClassicMode.Unregister();
        m_Controler.Unregister();
        m_BSControlService.Unregister();
    }
    #endregion 对外接口实现

    public void SetHIDAction(Action<BSConrolType, BSControlFeature> action) => m_pHIDAction = action;

    #region IBSFeatureRouteListened
    /// <summary>
    /// The cast assumes the controller returned for TYPE_MACRO is a MacroFeatureControler; any
    /// other type makes the cast throw.
    /// </summary>
    public void OnClassicMacroSelectionChanged(in STRING value) // 接收-界面配置的宏菜单使用哪一项
    {
        ((FRBSController.MacroFeatureControler)m_Controler.GetFeatureControler(BSControlProviderType.TYPE_MACRO, BSControlFeature.MACRO_CONTROL))
            .SetMacroSelection(value.Name);
    }

    public void OnControlModeChanged(in CONTROL_MODE value)
    {
        Log.Info($"OnControlModeChanged, Mode: {value.Mode}");

        // Both modes are detached first so the listener ends up attached only to the controllers
        // of the mode being enabled, and never twice.
        m_RadialMode.Disable();
        m_ClassicMode.Disable();

        switch (value.Mode)
        {
            case BSControlMode.CLASSIC:
                m_ClassicMode.Enable();
                break;

            case BSControlMode.RADIAL:
                m_RadialMode.Enable();
                // m_CurMode still holds the old mode here, so radial state is reset only on a real
                // switch into radial, not when the same mode is applied again.
                if (m_CurMode != value.Mode)
                {
                    m_RadialMode.ResetState();
                }
                break;
        }

        // The overlay hears only actual mode changes; a mode value other than CLASSIC or RADIAL
        // leaves both modes detached.
        if (m_CurMode != value.Mode)
        {
            m_OverlayListener.OnControlModeChanged(in value);
            m_CurMode = value.Mode;
        }
    }

    public void OnProductReady()
    {
        lock (m_Lock)
        {
            Log.Info(" OnProductReady ");
            // Set before the flush so OnPhysicalProductStatusChanged forwards each buffered entry
            // instead of adding it back into the list being iterated; the lock is re-entrant on
            // the same thread.
            m_bReady = true;

            if (m_ProductStatusList.Count > 0)
            {
                foreach (var status in m_ProductStatusList)
                {
                    OnPhysicalProductStatusChanged(status);
                }
                m_ProductStatusList.Clear();
            }

        }
    }

    public void OnProductNotReady()
    {
        lock (m_Lock)
        {
            Log.Info(" OnProductNotReady ");
            // Anything buffered is discarded; statuses arriving from now on are buffered afresh
            // until the next OnProductReady.
            m_ProductStatusList.Clear();
            m_bReady = false;
        }
    }
    #endregion IBSFeatureRouteListened

    #region IFRBSProviderPropertyChanged
    void IFRBSProviderPropertyChanged.OnProviderStatusChanged(in BS_PROVIDERS value) => OnProviderStatusChanged(in value);

    void IFRBSProviderPropertyChanged.OnPhysicalProductStatusChanged(in PRODUCT_STATUS value) => OnPhysicalProductStatusChanged(in value);

    void IFRBSProviderPropertyChanged.OnPhysicalProductVolumeChanged(in PRODUCT_VOLUME value) => OnPhysicalProductVolumeChanged(in value);

    void IFRBSProviderPropertyChanged.OnPhysicalProductColorChanged(in PRODUCT_COLOR value) => OnPhysicalProductColorChanged(in value);

    void IFRBSProviderPropertyChanged.OnFeatureAvailabilityChanged(in PRODUCT_FEATURE_STATE value)
    {
        m_OverlayListener.OnFeatureAvailabilityChanged(in value);
    }

    private void OnProviderStatusChanged(in BS_PROVIDERS value)
    {
        Log.Info(" OnProviderStatusChanged ");

        // Re-applies the current mode: both modes are detached and the current one re-attached,
        // while the unchanged mode means no radial reset and no overlay mode notification.
        var mode = new CONTROL_MODE() { Mode = m_CurMode };
        OnControlModeChanged(in mode);
        m_BSControlService.SetProviderStatus(in value);

        m_OverlayListener.OnBSProvidersChanged(in value);
    }

    private void OnPhysicalProductStatusChanged(in PRODUCT_STATUS value)
    {
        lock (m_Lock)
        {
            Log.Info($" OnPhysicalProductStatusChanged , Ready = {m_bReady} ProviderType: {value.ProviderType} Online: {value.Online.Convert()}");
            // When not ready, an online status is buffered, and an offline one is not buffered but
            // removes earlier buffered entries of its provider. Example: provider A online, then A
            // offline, then ready: nothing is sent for A.
            if (m_bReady)
            {
                m_OverlayListener.OnProductStatusChanged(in value);
                m_bNotifiedProductStatus = true;
            }
            else if (value.Online == 1)
            {
                m_ProductStatusList.Add(value);
            }
            else
            {
                var type = value.ProviderType;
                m_ProductStatusList.RemoveAll(s => s.ProviderType == type);
            }
        }
    }

    private void OnPhysicalProductVolumeChanged(in PRODUCT_VOLUME value)
    {
        m_OverlayListener.OnProductVolumeChanged(in value);
    }

    private void OnPhysicalProductColorChanged(in PRODUCT_COLOR value)
    {
        m_OverlayListener.OnProductColorChanged(in value);
    }
    #endregion IFRBSProviderPropertyChanged

    #region 键鼠熔断相关
    public void OnAction(BSConrolType actionType, Int32 value)
    {
        switch (m_CurMode)
        {
            case BSControlMode.CLASSIC:
                m_ClassicMode.OnAction(actionType, value);
                break;
            case BSControlMode.RADIAL:
                // In radial mode the first action after a forwarded product status re-sends the
                // overlay page before it is handled.
                if (m_bNotifiedProductStatus)
                {
                    m_RadialMode.Refresh();
                    m_bNotifiedProductStatus = false;  // Radial 只需要刷新一次就行
                }
                m_RadialMode.OnAction(actionType, value);
                break;
        }
    }
    #endregion 键鼠熔断相关

    #region New Feature

    /// <summary>
    /// Resetting radial state to NONE means the next qualifying action reopens the selection page.
    /// </summary>
    public void OnOverlayHide()
    {
        m_RadialMode.ResetState();
    }

    /// <summary>
    /// The overlay receives the new items before the radial menu is rebuilt; controllers get the
    /// listener only if radial is the current mode.
    /// </summary>
    public void OnRadialItemsChanged(in RADIAL_ITEMS value)
    {
        Log.Info($"OnRadialItemsChanged, Count: {value.Features.Count}");
        m_OverlayListener.OnRadialItemsChanged(in value);
        m_RadialMode.SetAction(m_Controler, value, m_CurMode == BSControlMode.RADIAL);
    }

    public void OnClassicItemChanged(in CLASSIC_ITEM value)
    {
        Log.Info($"OnClassicItemChanged, ControlType: {value.ControlType}, Enable: {value.Config.Enable.Convert()}, ProviderType: {value.Config.Feature.ProviderType}, FeatureID: {value.Config.Feature.FeatureID}");
        // Recomputed on every item from the product name given at construction.
        var currentProviderType = GetCurrentProductProviderType(m_ProductType);

        //处理启用且ProviderType为空的情况,置为空项
        if (value.Config.Feature.ProviderType == 0) 
        {
            if (value.Config.Enable.Convert())
            {
                m_pHIDAction?.Invoke(value.ControlType, BSControlFeature.NONE);
            }
        }
        else
        {
            // A feature reaches the HID action only when it is enabled and belongs to the current
            // product's provider; with product Q950BaseStation only TYPE_Q950 items are sent, and
            // a TYPE_Q950X item sends nothing here but is still bound below.
            if (value.Config.Feature.ProviderType == currentProviderType && value.Config.Enable.Convert())
            {
                m_pHIDAction?.Invoke(value.ControlType, value.Config.Feature.FeatureID);
            }
        }

        // Items whose ControlType is 0 are not bound in classic mode; the listener is attached to
        // the new controller only while classic is current.
        if (value.ControlType != 0)
        {
            m_ClassicMode.SetAction(m_Controler, value, m_CurMode == BSControlMode.CLASSIC);
        }
    }
    #endregion New Feature

    #region 静态
    public void OnProfileStarted()
    {
        m_BSControlService.OnProfileStarted();
    }

    /// <summary>
    /// Maps the product name to its provider type; any name other than the two listed logs a
    /// warning and yields TYPE_EMPTY.
    /// </summary>
    public BSControlProviderType GetCurrentProductProviderType(string currentProduct)
    {
        switch (currentProduct)
        {
            case "Q950BaseStation":
                return BSControlProviderType.TYPE_Q950;

            case "Q950XBaseStation":
                return BSControlProviderType.TYPE_Q950X;

            default:
                Log.Warning("Unsupport product type-" + currentProduct);
                return BSControlProviderType.TYPE_EMPTY;
        }
    }
    #endregion 静态
}
