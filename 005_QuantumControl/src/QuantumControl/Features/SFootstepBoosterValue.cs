/*
 * Draws the footstep booster value gauge: two coloured arc segments when ready, or one full arc
 * when unavailable, plus a pointer graphic. OnCreate builds the SPointer; Switch and
 * FeaturePointer forward to it, and SIdle places it through a locator. SetEnable and Switch store
 * m_bReady and m_bState and re-enter SIdle, which redraws the arcs from them. OnDestroy releases
 * the pointer.
 */
using System;
using QuantumControl.Controls;
using QECommon;

namespace QuantumControl.Features;

using QESUI;

public class SFootstepBoosterValue : SUIClass<SFootstepBoosterValue>
{
    /// <summary>
    /// Number of arc segments. The layout check and the sweep formula in SIdle both scale with it.
    /// </summary>
    private const int ITEM_COUNT = 2;

    /// <summary>
    /// When false, SIdle draws the single disabled arc and FeaturePointer ignores selections.
    /// </summary>
    private bool m_bReady = true;
    private bool m_bState = false;

    private SPointer? m_pPointer = null;

    protected override bool OnCreate()
    {
        m_pPointer = Window.CreateObject<SPointer>(SPointer.ID);
        if (m_pPointer == null)
        {
            QEDebug.Log.Error("Failed to create footstep booster pointer.");
            return false;
        }
        return true;
    }

    protected override void OnDestroy()
    {
        if (m_pPointer != null)
        {
            Window.DestroyObject(m_pPointer);
            m_pPointer = null;
        }
    }

    public void SetEnable(bool bEnable)
    {
        m_bReady = bEnable;
        Enter(SIdle.ID);
    }

    public void Switch(bool bState)
    {
        if (m_pPointer != null)
        {
            // Passes 1 for on and 0 for off, with 2 passed as is, so the pointer moves before the
            // arcs are redrawn.
            m_pPointer.SwitchValue(2, bState ? 1 : 0);
        }
        m_bState = bState;
        Enter(SIdle.ID);
    }

    public void FeaturePointer(in FEATURE_SELECTION value)
    {
        // Selections are dropped while disabled rather than kept for later.
        if ((m_pPointer != null) && (m_bReady == true))
        {
           m_pPointer.OnPointerSelectionChanged(value); 
        }
    }

    private class SIdle : SUIConstructState<SIdle, EmptyParam>
    {
        protected override bool OnEnter(in EmptyParam? pParam)
        {
            if (Class.m_bReady == true)
            {
                // Gap angle in degrees: 2 × asin(1/81) × 180/π ≈ 1.415°.
                var angle = 2.0f * (float)Math.Asin(1.0f / 81.0f) * 180.0f / MathF.PI;
                // Rejects layouts whose gaps would use the whole 177.6° span and leave no positive
                // sweep; with two items the gaps use only about 2.83°.
                if (((ITEM_COUNT - 1) * 2.0f * angle) >= 177.6f)
                {
                    QEDebug.Log.Error("Footstep booster arc layout is invalid.");
                    return false;
                }

                // Each segment's sweep: (177.6 − 2 × 1.415 × 1) / 2 ≈ 87.39°.
                var sweepAngle = (177.6f - (2.0f * angle * (ITEM_COUNT - 1))) / 2.0f;

                var nx = 18.0f;
                var ny = 18.0f;
                var nWidth = 324.0f;
                var nHeight = 324.0f;

                for (int i = 0; i < ITEM_COUNT; i++)
                {
                    // Segments start at 2° and step by sweep plus gap: the first runs about
                    // 2°–89.39°, the second about 90.80°–178.19°.
                    var startAngle = 2.0f + (((float)i) * (sweepAngle + angle));
                    var itemSweep = sweepAngle;

                    var fcolor = new SUICOLOR(56, 55, 77);
                    // The first segment lights in the OFF colour and the second in the ON colour,
                    // matching the content panel's labels. The unlit segment stays at the base
                    // colour.
                    if (i == 0)
                    {
                        fcolor = Class.m_bState ? new SUICOLOR(56, 55, 77) : new SUICOLOR(193, 56, 8);
                    }
                    else
                    {
                        fcolor = Class.m_bState ? new SUICOLOR(194, 255, 108) : new SUICOLOR(56, 55, 77);
                    }

                    SUIArc? pArc = AddArc();
                    if (pArc == null)
                    {
                        QEDebug.Log.Error("Failed to create footstep booster outer arc.");
                        return false;
                    }
                    pArc.X = nx;
                    pArc.Y = ny;
                    pArc.Width = nWidth;
                    pArc.Height = nHeight;
                    pArc.StartAngle = startAngle;
                    pArc.SweepAngle = itemSweep;
                    pArc.BorderWidth = 12;
                    pArc.BorderColor = fcolor;
                    pArc.LineCap = LineCap.QESUI_LC_FLAT;
                }

                // The pointer locator is added only when the pointer exists; its absence skips it
                // without failing the state.
                if (Class.m_pPointer != null)
                {
                    SUILocator? pPointer = AddLocator();
                    if (pPointer == null)
                    {
                        QEDebug.Log.Error("Failed to create footstep booster pointer locator.");
                        return false;
                    }

                    pPointer.Resource = Class.m_pPointer.GetGraphResource();
                }
            }
            else
            {
                var nx = 18.0f;
                var ny = 18.0f;
                var nWidth = 324.0f;
                var nHeight = 324.0f;

                // Disabled view: one arc from 2° sweeping 176° in a four-component colour, with no
                // segments and no pointer.
                SUIArc? pArc = AddArc();
                if (pArc == null)
                {
                    QEDebug.Log.Error("Failed to create disabled footstep booster arc.");
                    return false;
                }
                pArc.X = nx;
                pArc.Y = ny;
                pArc.Width = nWidth;
                pArc.Height = nHeight;
                pArc.StartAngle = 2;
                pArc.SweepAngle = 176;
                pArc.BorderWidth = 12;
                pArc.BorderColor = new SUICOLOR(102, 193, 56, 8);
                pArc.LineCap = LineCap.QESUI_LC_FLAT;
            }
            return true;
        }
    }
}
