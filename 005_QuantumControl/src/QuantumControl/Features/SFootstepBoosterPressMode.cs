using System.IO;
using QESUI;

namespace QuantumControl.Features;

public class SFootstepBoosterPressModeContent : SUIClass<SFootstepBoosterPressModeContent>
{
    private struct ExcessiveParam
    {
        public bool bOldState;
        public bool bNewState;
        public bool bReady;
    }

    private struct StateParam
    {
        public bool bState;
        public bool bReady;
    }

    private Controls.SInnerCircleBackGround m_pBackGround;
    bool m_bReady = true;
    bool m_bLastState;
    bool m_bState;

    protected override bool OnCreate()
    {
        m_pBackGround = Window.CreateObject<Controls.SInnerCircleBackGround>(Controls.SInnerCircleBackGround.ID);
        if (m_pBackGround == null)
        {
#if QE_DEBUG_L1
            QEDebug.Log.Error("Failed to create footstep booster press mode background.");
#endif
            return false;
        }

        return true;
    }

    protected override void OnDestroy()
    {
        if (m_pBackGround != null)
        {
            Window.DestroyObject(m_pBackGround);
            m_pBackGround = null;
        }
    }

    /// <summary>
    /// Sets whether footstep booster press mode is available.
    /// 设置足步助推按压模式是否可用.
    /// </summary>
    public void SetEnable(bool bEnable)
    {
        if (m_pBackGround == null)
            return;

        m_pBackGround.SetEnable(bEnable);
        if (!bEnable)
            m_pBackGround.TriggerTransition();
        m_bReady = bEnable;
        Enter(SIdle.ID);
    }
    
    /// <summary>
    /// Sets the footstep booster press mode background opacity.
    /// 设置足步助推按压模式背景不透明度.
    /// </summary>
    public void Opacity(byte opacity)
    {
        if (m_pBackGround == null)
            return;
        m_pBackGround.Opacity(opacity);
    }

    /// <summary>
    /// Switches footstep booster press mode state.
    /// 切换足步助推按压模式状态.
    /// </summary>
    public void Switch(bool bState)
    {
        m_bLastState = m_bState;
        m_bState = bState;
        if (m_pBackGround != null)
            m_pBackGround.TriggerTransition();
        ExcessiveParam param = new ExcessiveParam();
        param.bOldState = m_bLastState;
        param.bNewState = m_bState;
        param.bReady = m_bReady;
        Enter(STransition.ID, param);
    }

    /// <summary>
    /// Footstep booster press mode idle state.
    /// 足步助推按压模式待机状态.
    /// </summary>
    private class SIdle : SUIConstructState<SIdle, EmptyParam>
    {
        protected override bool OnEnter(in EmptyParam? pParam)
        {
            SUILocator pLocator = AddLocator();
            if (pLocator == null || Class.m_pBackGround == null)
            {
#if QE_DEBUG_L1
                QEDebug.Log.Error("Failed to create footstep booster press mode background locator or background is unavailable.");
#endif
                return false;
            }
            pLocator.Resource = Class.m_pBackGround.GetGraphResource();

            SUITextBox pTitle = AddTextBox();
            if (pTitle == null)
            {
#if QE_DEBUG_L1
                QEDebug.Log.Error("Failed to create footstep booster press mode title text.");
#endif
                return false;
            }
            pTitle.DynamicText = "FOOTSTEP BOOSTER";
            pTitle.X = 60.0f;
            pTitle.Y = 104.0f;
            pTitle.Height = 60.0f;
            pTitle.Width = 240.0f;
            pTitle.VerticalTextAlignment = Layout.QESUI_L_CENTER;
            pTitle.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
            pTitle.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
            pTitle.TextColor = new SUICOLOR(255, 255, 255);
            pTitle.DynamicFont = new FONT("Bai Jamjuree", 24, true, false, false, false);

            if (Class.m_bReady)
            {
                SUIImage pImage = LoadImage(Path.Combine("res", Class.m_bState ? "footsetp_booster_on.png" : "footsetp_booster_off.png"),
                    0.5f, 0.5f);
                if (pImage == null)
                {
#if QE_DEBUG_L1
                    QEDebug.Log.Error("Failed to load footstep booster press mode image.");
#endif
                    return false;
                }

                SUILocator pImageLocator = AddLocator();
                if (pImageLocator == null)
                {
#if QE_DEBUG_L1
                    QEDebug.Log.Error("Failed to create footstep booster press mode image locator.");
#endif
                    return false;
                }
                pImageLocator.X = 138.0f;
                pImageLocator.Y = 206.0f;
                pImageLocator.Scale = 1.0f / 3.0f;
                pImageLocator.Resource = pImage;

                SUITextBox pValue = AddTextBox();
                if (pValue == null)
                {
#if QE_DEBUG_L1
                    QEDebug.Log.Error("Failed to create footstep booster press mode value text.");
#endif
                    return false;
                }
                SUICOLOR color = new SUICOLOR(193, 56, 8);
                string strText = "OFF";
                if (Class.m_bState)
                {
                    color = new SUICOLOR(194, 255, 108);
                    strText = "ON";
                }
                pValue.DynamicText = strText;
                pValue.X = 161.0f;
                pValue.Y = 165.0f;
                pValue.Height = 84.0f;
                pValue.Width = 100.0f;
                pValue.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                pValue.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                pValue.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                pValue.TextColor = color;
                pValue.DynamicFont = new FONT("Bai Jamjuree", 40, true, false, false, false);
            }
            else
            {
                SUITextBox unavailableText = AddTextBox();
                if (unavailableText == null)
                {
#if QE_DEBUG_L1
                    QEDebug.Log.Error("Failed to create footstep booster press mode unavailable text.");
#endif
                    return false;
                }
                unavailableText.DynamicText = "UNAVAILABLE";
                unavailableText.X = 60.0f;
                unavailableText.Y = 165.0f;
                unavailableText.Height = 84.0f;
                unavailableText.Width = 240.0f;
                unavailableText.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                unavailableText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                unavailableText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                unavailableText.TextColor = new SUICOLOR(255, 0, 92);
                unavailableText.DynamicFont = new FONT("Bai Jamjuree", 24, true, false, false, false);
            }
            return true;
        }
    }

    /// <summary>
    /// Footstep booster press mode transition state.
    /// 足步助推按压模式转场状态.
    /// </summary>
    private class STransition : SUIState<STransition, ExcessiveParam>
    {
        private class SContent : SUIClass<SContent>
        {
            private class SOldContent : SUIClass<SOldContent>
            {
                private class SIdle : SUIConstructState<SIdle, StateParam>
                {
                    protected override bool OnEnter(in StateParam? pParam)
                    {
                        if (pParam == null)
                        {
#if QE_DEBUG_L1
                            QEDebug.Log.Error("Footstep booster old transition state parameter is missing.");
#endif
                            return false;
                        }

                        SUITextBox pTitle = AddTextBox();
                        if (pTitle == null)
                        {
#if QE_DEBUG_L1
                            QEDebug.Log.Error("Failed to create footstep booster old transition title text.");
#endif
                            return false;
                        }
                        pTitle.DynamicText = "FOOTSTEP BOOSTER";
                        pTitle.X = -120.0f;
                        pTitle.Y = -76.0f;
                        pTitle.Height = 60.0f;
                        pTitle.Width = 240.0f;
                        pTitle.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                        pTitle.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                        pTitle.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                        pTitle.TextColor = new SUICOLOR(255, 255, 255);
                        pTitle.DynamicFont = new FONT("Bai Jamjuree", 24, true, false, false, false);

                        if (pParam.Value.bReady)
                        {
                            SUIImage pImage = LoadImage(Path.Combine("res", pParam.Value.bState ? "footsetp_booster_on.png" : "footsetp_booster_off.png"),
                                0.5f, 0.5f);
                            if (pImage == null)
                            {
#if QE_DEBUG_L1
                                QEDebug.Log.Error("Failed to load footstep booster old transition image.");
#endif
                                return false;
                            }

                            SUILocator pImageLocator = AddLocator();
                            if (pImageLocator == null)
                            {
#if QE_DEBUG_L1
                                QEDebug.Log.Error("Failed to create footstep booster old transition image locator.");
#endif
                                return false;
                            }
                            pImageLocator.X = -42.0f;
                            pImageLocator.Y = 26.0f;
                            pImageLocator.Scale = 1.0f / 3.0f;
                            pImageLocator.Resource = pImage;

                            SUITextBox pValue = AddTextBox();
                            if (pValue == null)
                            {
#if QE_DEBUG_L1
                                QEDebug.Log.Error("Failed to create footstep booster old transition value text.");
#endif
                                return false;
                            }
                            SUICOLOR color = new SUICOLOR(193, 56, 8);
                            string strText = "OFF";
                            if (pParam.Value.bState)
                            {
                                color = new SUICOLOR(194, 255, 108);
                                strText = "ON";
                            }
                            pValue.DynamicText = strText;
                            pValue.X = -19.0f;
                            pValue.Y = -15.0f;
                            pValue.Height = 84.0f;
                            pValue.Width = 100.0f;
                            pValue.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                            pValue.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                            pValue.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                            pValue.TextColor = color;
                            pValue.DynamicFont = new FONT("Bai Jamjuree", 40, true, false, false, false);
                        }
                        else
                        {
                            SUITextBox unavailableText = AddTextBox();
                            if (unavailableText == null)
                            {
#if QE_DEBUG_L1
                                QEDebug.Log.Error("Failed to create footstep booster old transition unavailable text.");
#endif
                                return false;
                            }
                            unavailableText.DynamicText = "UNAVAILABLE";
                            unavailableText.X = -120.0f;
                            unavailableText.Y = -15.0f;
                            unavailableText.Height = 84.0f;
                            unavailableText.Width = 240.0f;
                            unavailableText.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                            unavailableText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                            unavailableText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                            unavailableText.TextColor = new SUICOLOR(255, 0, 92);
                            unavailableText.DynamicFont = new FONT("Bai Jamjuree", 24, true, false, false, false);
                        }
                        return true;
                    }
                }
            }

            private class SNewContent : SUIClass<SNewContent>
            {
                private class SIdle : SUIConstructState<SIdle, StateParam>
                {
                    protected override bool OnEnter(in StateParam? pParam)
                    {
                        if (pParam == null)
                        {
#if QE_DEBUG_L1
                            QEDebug.Log.Error("Footstep booster new transition state parameter is missing.");
#endif
                            return false;
                        }

                        SUITextBox pTitle = AddTextBox();
                        if (pTitle == null)
                        {
#if QE_DEBUG_L1
                            QEDebug.Log.Error("Failed to create footstep booster new transition title text.");
#endif
                            return false;
                        }
                        pTitle.DynamicText = "FOOTSTEP BOOSTER";
                        pTitle.X = -120.0f;
                        pTitle.Y = -76.0f;
                        pTitle.Height = 60.0f;
                        pTitle.Width = 240.0f;
                        pTitle.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                        pTitle.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                        pTitle.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                        pTitle.TextColor = new SUICOLOR(255, 255, 255);
                        pTitle.DynamicFont = new FONT("Bai Jamjuree", 24, true, false, false, false);

                        if (pParam.Value.bReady)
                        {
                            SUIImage pImage = LoadImage(Path.Combine("res", pParam.Value.bState ? "footsetp_booster_on.png" : "footsetp_booster_off.png"),
                                0.5f, 0.5f);
                            if (pImage == null)
                            {
#if QE_DEBUG_L1
                                QEDebug.Log.Error("Failed to load footstep booster new transition image.");
#endif
                                return false;
                            }

                            SUILocator pImageLocator = AddLocator();
                            if (pImageLocator == null)
                            {
#if QE_DEBUG_L1
                                QEDebug.Log.Error("Failed to create footstep booster new transition image locator.");
#endif
                                return false;
                            }
                            pImageLocator.X = -42.0f;
                            pImageLocator.Y = 26.0f;
                            pImageLocator.Scale = 1.0f / 3.0f;
                            pImageLocator.Resource = pImage;

                            SUITextBox pValue = AddTextBox();
                            if (pValue == null)
                            {
#if QE_DEBUG_L1
                                QEDebug.Log.Error("Failed to create footstep booster new transition value text.");
#endif
                                return false;
                            }
                            SUICOLOR color = new SUICOLOR(193, 56, 8);
                            string strText = "OFF";
                            if (pParam.Value.bState)
                            {
                                color = new SUICOLOR(194, 255, 108);
                                strText = "ON";
                            }
                            pValue.DynamicText = strText;
                            pValue.X = -19.0f;
                            pValue.Y = -15.0f;
                            pValue.Height = 84.0f;
                            pValue.Width = 100.0f;
                            pValue.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                            pValue.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                            pValue.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                            pValue.TextColor = color;
                            pValue.DynamicFont = new FONT("Bai Jamjuree", 40, true, false, false, false);
                        }
                        else
                        {
                            SUITextBox unavailableText = AddTextBox();
                            if (unavailableText == null)
                            {
#if QE_DEBUG_L1
                                QEDebug.Log.Error("Failed to create footstep booster new transition unavailable text.");
#endif
                                return false;
                            }
                            unavailableText.DynamicText = "UNAVAILABLE";
                            unavailableText.X = -120.0f;
                            unavailableText.Y = -15.0f;
                            unavailableText.Height = 84.0f;
                            unavailableText.Width = 240.0f;
                            unavailableText.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                            unavailableText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                            unavailableText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                            unavailableText.TextColor = new SUICOLOR(255, 0, 92);
                            unavailableText.DynamicFont = new FONT("Bai Jamjuree", 24, true, false, false, false);
                        }
                        return true;
                    }
                }
            }

            /// <summary>
            /// Footstep booster mode transition content idle state.
            /// 足步助推模式转场内容待机状态.
            /// </summary>
            private class SIdle : SUIConstructState<SIdle, ExcessiveParam>
            {
                protected override bool OnEnter(in ExcessiveParam? pParam)
                {
                    if (pParam == null)
                    {
#if QE_DEBUG_L1
                        QEDebug.Log.Error("Footstep booster transition parameter is missing.");
#endif
                        return false;
                    }

                    SUIOpacityStylist pOldOpacityStylist = AddOpacityStylist(200, () => { });
                    if (pOldOpacityStylist == null)
                    {
#if QE_DEBUG_L1
                        QEDebug.Log.Error("Failed to create footstep booster old transition opacity stylist.");
#endif
                        return false;
                    }
                    SOldContent pOldContent = AddObject<SOldContent, StateParam>(SOldContent.ID, new StateParam() { bState = pParam.Value.bOldState, bReady = pParam.Value.bReady });
                    if (pOldContent == null)
                    {
#if QE_DEBUG_L1
                        QEDebug.Log.Error("Failed to create footstep booster old transition content.");
#endif
                        return false;
                    }
                    pOldOpacityStylist.Resource = pOldContent.GetGraphResource();
                    pOldOpacityStylist.BindOpacity(new ANIMATION_FLOAT(1.0f, 0.0f));

                    SUIOpacityStylist pNewOpacityStylist = AddOpacityStylist(200, () => { });
                    if (pNewOpacityStylist == null)
                    {
#if QE_DEBUG_L1
                        QEDebug.Log.Error("Failed to create footstep booster new transition opacity stylist.");
#endif
                        return false;
                    }
                    SNewContent pNewContent = AddObject<SNewContent, StateParam>(SNewContent.ID, new StateParam() { bState = pParam.Value.bNewState, bReady = pParam.Value.bReady });
                    if (pNewContent == null)
                    {
#if QE_DEBUG_L1
                        QEDebug.Log.Error("Failed to create footstep booster new transition content.");
#endif
                        return false;
                    }
                    pNewOpacityStylist.Resource = pNewContent.GetGraphResource();
                    pNewOpacityStylist.BindOpacity(new ANIMATION_FLOAT(0.0f, 1.0f));

                    return true;
                }
            }
        }

        protected override bool OnEnter(in ExcessiveParam? pParam)
        {
            if (pParam == null)
            {
#if QE_DEBUG_L1
                QEDebug.Log.Error("Footstep booster press mode transition parameter is missing.");
#endif
                return false;
            }

            SUILocator pLocator = AddLocator();
            if (pLocator == null || Class.m_pBackGround == null)
            {
#if QE_DEBUG_L1
                QEDebug.Log.Error("Failed to create footstep booster press mode transition background locator or background is unavailable.");
#endif
                return false;
            }
            pLocator.Resource = Class.m_pBackGround.GetGraphResource();

            ExcessiveParam param = pParam.Value;
            SContent pContent = AddObject<SContent, ExcessiveParam>(SContent.ID, param);
            if (pContent == null)
            {
#if QE_DEBUG_L1
                QEDebug.Log.Error("Failed to create footstep booster press mode transition content.");
#endif
                return false;
            }

            SUILocator pContentLocator = AddLocator(200, () =>
            {
                Enter(SIdle.ID);
            });
            if (pContentLocator == null)
            {
#if QE_DEBUG_L1
                QEDebug.Log.Error("Failed to create footstep booster press mode transition locator.");
#endif
                return false;
            }
            pContentLocator.X = 180;
            pContentLocator.Y = 180;
            pContentLocator.Resource = pContent.GetGraphResource();
            pContentLocator.BindScaleM(new MULTI_ANIMATION_FLOAT(0.0f, 1.0f,
                new System.Collections.Generic.List<ANIMATION_ITEM_FLOAT>()
            {
                new ANIMATION_ITEM_FLOAT(0.95f, 0.5f),
                new ANIMATION_ITEM_FLOAT(1.0f, 1.0f)
            }));

            return true;
        }
    }
}

/// <summary>
/// Footstep booster press mode value class.
/// 足步助推按压模式值类.
/// </summary>
public class SFootstepBoosterPressModeValue : SUIClass<SFootstepBoosterPressModeValue>
{
    bool m_bReady = true;
    bool m_bState;

    /// <summary>
    /// Sets whether footstep booster press mode is available.
    /// 设置足步助推按压模式是否可用.
    /// </summary>
    public void SetEnable(bool bEnable)
    {
        m_bReady = bEnable;
        Enter(SIdle.ID);
    }

    /// <summary>
    /// Switches footstep booster press mode state.
    /// 切换足步助推按压模式状态.
    /// </summary>
    public void Switch(bool bState)
    {
        m_bState = bState;
        Enter(SIdle.ID);
    }

    private class SIdle : SUIConstructState<SIdle, EmptyParam>
    {
        protected override bool OnEnter(in EmptyParam? pParam)
        {
            float fX = 18.0f;
            float fY = 18.0f;
            float fWidth = 324.0f;
            float fHeight = 324.0f;

            SUIArc pArc = AddArc();
            if (pArc == null)
            {
#if QE_DEBUG_L1
                QEDebug.Log.Error("Failed to create footstep booster press mode arc.");
#endif
                return false;
            }

            pArc.X = fX;
            pArc.Y = fY;
            pArc.Width = fWidth;
            pArc.Height = fHeight;
            pArc.StartAngle = 2.0f;
            pArc.SweepAngle = 176.0f;
            pArc.BorderWidth = 12;
            pArc.BorderColor = Class.m_bReady ? 
                (Class.m_bState ? new SUICOLOR(194, 255, 108) : new SUICOLOR(193, 56, 8)) : new SUICOLOR(102, 193, 56, 8);
            pArc.LineCap = LineCap.QESUI_LC_FLAT;

            return true;
        }
    }
}
