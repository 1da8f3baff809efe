/*
 * Draws the footstep booster content panel: a shared inner-circle background, a fixed header, and
 * either an ON/OFF icon with a coloured label or an UNAVAILABLE message. OnCreate must succeed
 * first so that m_pBackGround exists. SetEnable and Switch only store m_bReady and m_bState and
 * then re-enter SIdle, whose OnEnter rebuilds every element from those two flags. OnDestroy
 * releases the background and clears the field, so later calls return early.
 */
using QuantumControl.Controls;
using QECommon;

namespace QuantumControl.Features;

using QESUI;

public class SFootstepBoosterContent : SUIClass<SFootstepBoosterContent>
{
    /// <summary>
    /// Created in OnCreate and owned by this class. It is null before creation and after OnDestroy,
    /// so every user checks it first.
    /// </summary>
    private SInnerCircleBackGround? m_pBackGround;

    /// <summary>
    /// Picks the view shown when ready: true gives the on image and green ON text, false gives the
    /// off image and OFF text.
    /// </summary>
    private bool m_bState = false;
    /// <summary>
    /// Starts true, so the first SIdle build shows the ON/OFF view. SetEnable(false) switches the
    /// view to the UNAVAILABLE text.
    /// </summary>
    private bool m_bReady = true;

    protected override bool OnCreate()
    {
        m_pBackGround = Window.CreateObject<SInnerCircleBackGround>(SInnerCircleBackGround.ID);
        // Returning false makes OnCreate report failure when the background cannot be created.
        if (m_pBackGround == null)
        {
            QEDebug.Log.Error("Failed to create footstep booster background.");
            return false;
        }
        return true;
    }

    protected override void OnDestroy()
    {
        if (m_pBackGround != null)
        {
            Window.DestroyObject(m_pBackGround);
            // Clearing the field stops SetEnable, Opacity and SIdle from using a destroyed object.
            m_pBackGround = null;
        }
    }

    public void SetEnable(bool bEnable)
    {
        // Without a background this whole call is a no-op, so m_bReady also stays unchanged.
        if (m_pBackGround == null)
            return;

        m_pBackGround.SetEnable(bEnable);

        // The background transition is triggered only when disabling, not when enabling.
        if (bEnable == false)
        {
            m_pBackGround.TriggerTransition();
        }

        m_bReady = bEnable;
        // Re-entering SIdle rebuilds the layout so the new ready flag shows.
        Enter(SIdle.ID);
    }

    public void Opacity(byte opacity)
    {
        if (m_pBackGround == null)
            return;

        // Only the background receives the opacity; the header and value text keep their colours.
        m_pBackGround.Opacity(opacity);
    }

    public void Switch(bool bState)
    {
        // Unlike SetEnable, this stores the state even without a background, although SIdle then
        // fails to build.
        m_bState = bState;
        Enter(SIdle.ID);
    }

    /// <summary>
    /// Construct state that lays out the whole panel on each entry from the outer class's flags.
    /// Any failed element returns false.
    /// </summary>
    private class SIdle : SUIConstructState<SIdle, EmptyParam>
    {
        protected override bool OnEnter(in EmptyParam? pParam)
        {
            SUILocator? pIconBackGroundLocator = AddLocator();
            // A missing background fails the state, because the locator needs its graph resource.
            if (pIconBackGroundLocator == null || Class.m_pBackGround == null)
            {
                QEDebug.Log.Error("Failed to create footstep booster background locator or background is unavailable.");
                return false;
            }
            pIconBackGroundLocator.Resource = Class.m_pBackGround.GetGraphResource();

            SUITextBox? pHeader = AddTextBox();
            if (pHeader == null)
            {
                QEDebug.Log.Error("Failed to create footstep booster title text.");
                return false;
            }

            pHeader.DynamicText = "FOOTSTEP BOOSTER";
            pHeader.X = 60.0f;
            pHeader.Y = 104.0f;
            pHeader.Height = 60.0f;
            pHeader.Width = 240.0f;
            pHeader.VerticalTextAlignment = Layout.QESUI_L_CENTER;
            pHeader.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
            pHeader.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
            pHeader.TextColor = new SUICOLOR(255, 255, 255);
            pHeader.DynamicFont = new FONT("Bai Jamjuree", 24, true, false, false, false);

            // When ready, the panel shows the icon and the ON/OFF label. Otherwise it shows only
            // the UNAVAILABLE text under the same header.
            if (Class.m_bReady == true)
            {
                // The image name follows m_bState, so each Switch call reloads the matching file
                // from the res folder.
                SUIImage? pIconImage = LoadImage(System.IO.Path.Combine("res", Class.m_bState ? "footsetp_booster_on.png" : "footsetp_booster_off.png"));
                if (pIconImage == null)
                {
                    QEDebug.Log.Error("Failed to load footstep booster state image.");
                    return false;
                }

                SUILocator? pIconLocator = AddLocator();
                if (pIconLocator == null)
                {
                    QEDebug.Log.Error("Failed to create footstep booster image locator.");
                    return false;
                }
                pIconLocator.X = 138.0f;
                pIconLocator.Y = 206.0f;
                // Scales the icon to 100/300, about 0.333; for example, a 300-pixel-wide image is
                // drawn 100 wide.
                pIconLocator.Scale = 100.0f / 300.0f;
                pIconLocator.Resource = pIconImage;

                SUITextBox? pBootText = AddTextBox();
                if (pBootText == null)
                {
                    QEDebug.Log.Error("Failed to create footstep booster value text.");
                    return false;
                }

                // Defaults are the OFF text and colour, and they are replaced only when m_bState
                // is true.
                var color = new SUICOLOR(193, 56, 8);
                var sText = "OFF";
                if (Class.m_bState == true)
                {
                    color = new SUICOLOR(194, 255, 108);
                    sText = "ON";
                }

                pBootText.DynamicText = sText;
                pBootText.X = 161.0f;
                pBootText.Y = 165.0f;
                pBootText.Height = 84.0f;
                pBootText.Width = 100.0f;
                pBootText.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                pBootText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                pBootText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                pBootText.TextColor = color;
                pBootText.DynamicFont = new FONT("Bai Jamjuree", 40, true, false, false, false);
            }
            else
            {
                // Shown in place of both the icon and the ON/OFF label when SetEnable(false) has
                // cleared m_bReady.
                SUITextBox? pUnavailableText = AddTextBox();
                if (pUnavailableText == null)
                {
                    QEDebug.Log.Error("Failed to create footstep booster unavailable text.");
                    return false;
                }

                pUnavailableText.DynamicText = "UNAVAILABLE";
                pUnavailableText.X = 60.0f;
                pUnavailableText.Y = 165.0f;
                pUnavailableText.Height = 84.0f;
                pUnavailableText.Width = 240.0f;
                pUnavailableText.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                pUnavailableText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                pUnavailableText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                pUnavailableText.TextColor = new SUICOLOR(255, 0, 92);
                pUnavailableText.DynamicFont = new FONT("Bai Jamjuree", 24, true, false, false, false);
            }

            return true;
        }
    }
}
