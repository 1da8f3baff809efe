namespace QuantumControl.Views
{
#if QE_DEBUG_L1
    using QEDebug;
#endif
    using FeatureRoute;
    using QECommon;
    using QESUI;
    using System;
    using System.IO;

    public class SStatusView : SUIClass<SStatusView>
    {
        private FRBSControlFeature.BSControlProviderType m_ProviderType;
        private SBackGround? m_pBackGround;
        private int m_Volume;
        private bool m_bCharging;
        private byte m_BatteryValue;
        private byte m_ProductColor;

        protected override bool OnCreate()
        {
            m_Volume = -1;
            m_BatteryValue = 255;
            m_ProviderType = FRBSControlFeature.BSControlProviderType.TYPE_EMPTY;

            m_pBackGround = (SBackGround?)Window.CreateObject<SBackGround>(SBackGround.ID);
            if (m_pBackGround == null)
            {
#if QE_DEBUG_L1
                Log.Error("Failed to create status background.");
#endif
                return false;
            }
            return true;
        }

        protected override void OnDestroy()
        {
            if (m_pBackGround != null)
            {
                Window.DestroyObject<SBackGround>(m_pBackGround);
            }
        }

        public void ConfigProduct(FRBSControlFeature.BSControlProviderType providerType)
        {
            m_ProviderType = providerType;
            Enter(SIdle.ID);
        }

        public void SetOpacity(in OVERLAY_OPACITY value)
        {
            if (m_pBackGround == null)
            {
                return;
            }
            m_pBackGround.Opacity(value.Opacity);
        }

        public void SetBatteryStatus(FRBSControlFeature.BSControlProviderType type, in BATTERY_STATUS value)
        {
            if (m_ProviderType != type)
            {
                return;
            }
            m_bCharging = BYTE.Convert(value.IsCharging);
            m_BatteryValue = value.BatteryPercentage;
            Enter(SIdle.ID);
        }

        public void SetRenderVolume(FRBSControlFeature.BSControlProviderType type, int value)
        {
            if (m_ProviderType != type)
            {
                return;
            }
            m_Volume = value;
            Enter(SIdle.ID);
        }

        public void SetProductColor(FRBSControlFeature.BSControlProviderType type, byte value)
        {
            if (m_ProviderType != type)
            {
                return;
            }
            m_ProductColor = value;
            Enter(SIdle.ID);
        }

        private class SBackGround : SUIClass<SBackGround>
        {
            private SContent? m_pContent;
            private byte m_Opacity;

            protected override bool OnCreate()
            {
                m_pContent = (SContent?)Window.CreateObject<SContent>(SContent.ID);
                if (m_pContent == null)
                {
#if QE_DEBUG_L1
                    Log.Error("Failed to create status background content.");
#endif
                    return false;
                }
                return true;
            }

            protected override void OnDestroy()
            {
                if (m_pContent != null)
                {
                    Window.DestroyObject<SContent>(m_pContent);
                }
            }

            public void Opacity(byte opacity)
            {
                m_Opacity = opacity;
                Enter(SIdle.ID);
            }

            private class SContent : SUIClass<SContent>
            {
                private class SIdle : SUIConstructState<SIdle>
                {
                    protected override bool OnEnter(in QESUI.EmptyParam? pParam)
                    {
                        var pCircle = AddEllipse();
                        if (pCircle == null)
                        {
#if QE_DEBUG_L1
                            Log.Error("Failed to create status background ellipse.");
#endif
                            return false;
                        }
                        pCircle.X = 0;
                        pCircle.Y = 0;
                        pCircle.BorderWidth = 1;
                        pCircle.Radius = 180;
                        pCircle.BorderColor = new SUICOLOR(0x20, 0x1F, 0x2B);
                        pCircle.FillColor = new SUICOLOR(0x20, 0x1F, 0x2B);
                        var pOuterBg = LoadImage(Path.Combine("res", "outer_bg.png"));
                        if (pOuterBg == null)
                        {
#if QE_DEBUG_L1
                            Log.Error("Failed to load status outer background image.");
#endif
                            return false;
                        }
                        var pOuterLocator = AddLocator();
                        if (pOuterLocator == null)
                        {
#if QE_DEBUG_L1
                            Log.Error("Failed to create status outer background locator.");
#endif
                            return false;
                        }
                        pOuterLocator.X = 360 / 2;
                        pOuterLocator.Y = 360 / 2;
                        pOuterLocator.Scale = 1f / 3;
                        pOuterLocator.Resource = pOuterBg;
                        var pInnerBg = LoadImage(Path.Combine("res", "inner_bg.png"));
                        if (pInnerBg == null)
                        {
#if QE_DEBUG_L1
                            Log.Error("Failed to load status inner background image.");
#endif
                            return false;
                        }
                        var pInnerLocator = AddLocator();
                        if (pInnerLocator == null)
                        {
#if QE_DEBUG_L1
                            Log.Error("Failed to create status inner background locator.");
#endif
                            return false;
                        }
                        pInnerLocator.X = 360 / 2;
                        pInnerLocator.Y = 360 / 2;
                        pInnerLocator.Scale = 1f / 3;
                        pInnerLocator.Resource = pInnerBg;
                        return true;
                    }
                }
            }

            private class SIdle : SUIConstructState<SIdle>
            {
                protected override bool OnEnter(in QESUI.EmptyParam? pParam)
                {
                    if (Class.m_pContent == null)
                    {
#if QE_DEBUG_L1
                        Log.Error("Failed to render status background because content is unavailable.");
#endif
                        return false;
                    }
                    var pGraphRes = Class.m_pContent.GetGraphResource();
                    if (pGraphRes == null)
                    {
#if QE_DEBUG_L1
                        Log.Error("Failed to get status background graph resource.");
#endif
                        return false;
                    }
                    var pStylist = AddOpacityStylist();
                    if (pStylist == null)
                    {
#if QE_DEBUG_L1
                        Log.Error("Failed to create status background opacity stylist.");
#endif
                        return false;
                    }
                    pStylist.Resource = pGraphRes;
                    pStylist.Opacity = Class.m_Opacity / (float)100;
                    return true;
                }
            }
        }

        private class SIdle : SUIConstructState<SIdle>
        {
            protected override bool OnEnter(in QESUI.EmptyParam? pParam)
            {
                // do nothing if provider type is illegal
                if (Class.m_ProviderType == FRBSControlFeature.BSControlProviderType.TYPE_EMPTY)
                {
                    return true;
                }

                var pLocator = AddLocator();
                if (pLocator == null)
                {
#if QE_DEBUG_L1
                    Log.Error("Failed to create status root locator.");
#endif
                    return false;
                }
                if (Class.m_pBackGround == null)
                {
#if QE_DEBUG_L1
                    Log.Error("Failed to render status view because background is unavailable.");
#endif
                    return false;
                }
                pLocator.Resource = Class.m_pBackGround.GetGraphResource();
                // add icon image
                var pProductNameImage = LoadImage(Path.Combine("res", Extensions.Resources.GetProductNameIcon(Class.m_ProviderType)));
                if (pProductNameImage == null)
                {
#if QE_DEBUG_L1
                    Log.Error($"Failed to load status product name image for provider {Class.m_ProviderType}.");
#endif
                    return false;
                }
                var pIconLocator = AddLocator();
                if (pIconLocator == null)
                {
#if QE_DEBUG_L1
                    Log.Error("Failed to create status product name locator.");
#endif
                    return false;
                }
                pIconLocator.X = 360 / 2;
                pIconLocator.Y = 360 / 2;
                pIconLocator.Scale = 1f / 3;
                pIconLocator.Resource = pProductNameImage;

                var pProductImage = LoadImage(Path.Combine("res", Extensions.Resources.GetProductIcon(Class.m_ProviderType, Class.m_ProductColor)));
                if (pProductImage == null)
                {
#if QE_DEBUG_L1
                    Log.Error($"Failed to load status product image for provider {Class.m_ProviderType} and color {Class.m_ProductColor}.");
#endif
                    return false;
                }
                var pProductImageLocator = AddLocator();
                if (pProductImageLocator == null)
                {
#if QE_DEBUG_L1
                    Log.Error("Failed to create status product locator.");
#endif
                    return false;
                }
                pProductImageLocator.X = 360 / 2;
                pProductImageLocator.Y = 360 / 2 - 48;
                pProductImageLocator.Scale = 1f / 3;
                pProductImageLocator.Resource = pProductImage;
                // add volume icon and value text
                var pVolumeIcon = LoadImage(Path.Combine("res", "volume.png"));
                if (pVolumeIcon == null)
                {
#if QE_DEBUG_L1
                    Log.Error("Failed to load status volume image.");
#endif
                    return false;
                }
                var pVolumeIconLocator = AddLocator();
                if (pVolumeIconLocator == null)
                {
#if QE_DEBUG_L1
                    Log.Error("Failed to create status volume locator.");
#endif
                    return false;
                }

                pVolumeIconLocator.Scale = 1f / 3;
                pVolumeIconLocator.Resource = pVolumeIcon;

                var pVolumeText = AddTextBox();
                if (pVolumeText == null)
                {
#if QE_DEBUG_L1
                    Log.Error("Failed to create status volume text.");
#endif
                    return false;
                }
                pVolumeText.DynamicText = Class.m_Volume < 0 ? "--" : (Class.m_Volume.ToString() + "%");
                pVolumeText.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                pVolumeText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                pVolumeText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                pVolumeText.TextColor = new SUICOLOR(0xFF, 0xFF, 0xFF);
                pVolumeText.DynamicFont = new FONT("Bai Jamjuree", 24);

                if (Class.m_ProviderType == FRBSControlFeature.BSControlProviderType.TYPE_Q950
                    || Class.m_ProviderType == FRBSControlFeature.BSControlProviderType.TYPE_Q950X)
                {
                    var sBatteryIconName = string.Empty;
                    if (Class.m_BatteryValue == 0xFF)
                    {
                        sBatteryIconName = "battery_unknown.png";
                    }
                    else
                    {
                        sBatteryIconName = Class.m_bCharging ? "charging_" : "";
                        if (Class.m_BatteryValue == 100)
                        {
                            sBatteryIconName += "battery_100.png";
                        }
                        else if (Class.m_BatteryValue >= 90)
                        {
                            sBatteryIconName += "battery_90.png";
                        }
                        else if (Class.m_BatteryValue >= 80)
                        {
                            sBatteryIconName += "battery_80.png";
                        }
                        else if (Class.m_BatteryValue >= 70)
                        {
                            sBatteryIconName += "battery_70.png";
                        }
                        else if (Class.m_BatteryValue >= 60)
                        {
                            sBatteryIconName += "battery_60.png";
                        }
                        else if (Class.m_BatteryValue >= 50)
                        {
                            sBatteryIconName += "battery_50.png";
                        }
                        else if (Class.m_BatteryValue >= 40)
                        {
                            sBatteryIconName += "battery_40.png";
                        }
                        else if (Class.m_BatteryValue >= 30)
                        {
                            sBatteryIconName += "battery_30.png";
                        }
                        else if (Class.m_BatteryValue > 10)
                        {
                            sBatteryIconName += "battery_20.png";
                        }
                        else
                        {
                            sBatteryIconName += "battery_low.png";
                        }
                    }
                    var pBatteryIcon = LoadImage(
                        Path.Combine("res", Path.Combine("battery", sBatteryIconName))
                        );
                    if (pBatteryIcon == null)
                    {
#if QE_DEBUG_L1
                        Log.Error("Failed to load status battery image: " + sBatteryIconName);
#endif
                        return false;
                    }
                    var pBatteryIconLocator = AddLocator();
                    if (pBatteryIconLocator == null)
                    {
#if QE_DEBUG_L1
                        Log.Error("Failed to create status battery locator.");
#endif
                        return false;
                    }
                    pBatteryIconLocator.X = 140;
                    pBatteryIconLocator.Y = 360 / 2 + 34;
                    pBatteryIconLocator.Scale = 1f / 3;
                    pBatteryIconLocator.Resource = pBatteryIcon;
                    var pBatteryValueText = AddTextBox();
                    if (pBatteryValueText == null)
                    {
#if QE_DEBUG_L1
                        Log.Error("Failed to create status battery text.");
#endif
                        return false;
                    }
                    pBatteryValueText.DynamicText = Class.m_BatteryValue == 0xFF ? "--" : (Class.m_BatteryValue.ToString() + "%"); ;
                    pBatteryValueText.X = 93.5f;
                    pBatteryValueText.Y = 360 / 2 + 53.5f;
                    pBatteryValueText.Height = 30;
                    pBatteryValueText.Width = 93;
                    pBatteryValueText.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                    pBatteryValueText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                    pBatteryValueText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                    pBatteryValueText.TextColor = new SUICOLOR(0xFF, 0xFF, 0xFF);
                    pBatteryValueText.DynamicFont = new FONT("Bai Jamjuree", 24);
                    // move volume icon text to the right
                    pVolumeIconLocator.X = 220;
                    pVolumeIconLocator.Y = 360 / 2 + 34;
                    pVolumeText.X = 173.5f;
                    pVolumeText.Y = 360 / 2 + 53.5f;
                    pVolumeText.Height = 30;
                    pVolumeText.Width = 93;
                }
                else
                {
                    pVolumeIconLocator.X = 360 / 2;
                    pVolumeIconLocator.Y = 360 / 2 + 34;
                    pVolumeText.X = 130f;
                    pVolumeText.Y = 360 / 2 + 53.5f;
                    pVolumeText.Height = 30;
                    pVolumeText.Width = 100;
                }
                // Create the outer arc around the main circle
                float fCenterX = 360 / 2;
                float fCenterY = 360 / 2;
                float fArcRadius = 162;
                float fArcDiameter = (fArcRadius * 2);
                float fArcStartAngle = 1.5f;
                float fArcSweepAngle = 177f;

                var pOuterArc = AddArc();
                if (pOuterArc == null)
                {
#if QE_DEBUG_L1
                    Log.Error("Failed to create status outer arc.");
#endif
                    return false;
                }
                pOuterArc.X = fCenterX - fArcRadius;
                pOuterArc.Y = fCenterY - fArcRadius;
                pOuterArc.Width = fArcDiameter;
                pOuterArc.Height = fArcDiameter;
                pOuterArc.StartAngle = fArcStartAngle;
                pOuterArc.SweepAngle = fArcSweepAngle;
                pOuterArc.BorderWidth = 12; // Thicker border for better visibility
                pOuterArc.BorderColor = new SUICOLOR(0x4d, 0x8e, 0x48, 0xFF); // Green arc with full opacity
                pOuterArc.LineCap = LineCap.QESUI_LC_FLAT;

                return true;
            }
        }
    }
}
