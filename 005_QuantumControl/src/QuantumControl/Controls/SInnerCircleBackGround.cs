/*
 * Shows a circular background in either an enabled or a disabled look and can play a short
 * transition on either one. OnCreate builds two content objects up front, one per look, and
 * OnDestroy releases them. The outer SIdle takes the graph resource of the content selected by
 * m_bEnable and wraps it in an opacity stylist at m_Opacity percent. SetEnable and Opacity store a
 * value and re-enter SIdle so the stylist is rebuilt. TriggerTransition forwards to the selected
 * content, whose own states animate and then return to their idle picture.
 */
using QESUI;
using QEDebug;
using System;
using System.IO;

namespace QuantumControl.Controls
{
    public class SInnerCircleBackGround : SUIClass<SInnerCircleBackGround>
    {
        /// <summary>
        /// Enabled look: inner_bg.png placed at (180, 180) at one-third scale, with a pop-in scale
        /// transition.
        /// </summary>
        private class SEnableContent : SUIClass<SEnableContent>
        {
            public void TriggerTransition()
            {
                Enter(STransition.ID);
            }

            private class SIdle : SUIConstructState<SIdle, EmptyParam>
            {
                protected override bool OnEnter(in Nullable<EmptyParam> pParam)
                {
                    var image = LoadImage(Path.Combine("res", "inner_bg.png"));
                    if (image == null)
                    {
                        Log.Error("Failed to load enabled inner circle background image.");
                        return false;
                    }

                    var locator = AddLocator();
                    if (locator == null)
                    {
                        Log.Error("Failed to create enabled inner circle background locator.");
                        return false;
                    }

                    locator.X = 180;
                    locator.Y = 180;
                    locator.Scale = 1.0f / 3;
                    locator.Resource = image;

                    return true;
                }
            }

            private class STransition : SUIState<STransition, EmptyParam>
            {
                protected override bool OnEnter(in Nullable<EmptyParam> pParam)
                {
                    var image = LoadImage(Path.Combine("res", "inner_bg.png"));
                    if (image == null)
                    {
                        Log.Error("Failed to load enabled inner circle transition image.");
                        return false;
                    }

                    var final = 1.0f / 3;
                    // The callback returns to the static idle picture once the 200 duration is
                    // over.
                    var locator = AddLocator(200, () =>
                    {
                        Enter(SIdle.ID);
                    });
                    if (locator == null)
                    {
                        Log.Error("Failed to create enabled inner circle transition locator.");
                        return false;
                    }
                    locator.X = 180;
                    locator.Y = 180;
                    locator.Scale = final;
                    locator.Resource = image;

                    // The scale rises from 0 to 1.05 × 1/3 ≈ 0.35 halfway through, then settles at
                    // 1/3. This is a slight overshoot that ends on the same scale as SIdle, so the
                    // switch back shows no jump.
                    var animation = new MULTI_ANIMATION_FLOAT(0, final, [new(1.05f * final, 0.5f), new(final, 1.0f)]);
                    locator.BindScaleM(animation);

                    return true;
                }
            }
        }

        /// <summary>
        /// Disabled look: central_circle.png drawn through an inner SContent object and dimmed to
        /// 0.6 opacity.
        /// </summary>
        private class SDisableContent : SUIClass<SDisableContent>
        {
            public void TriggerTransition()
            {
                Enter(STransition.ID);
            }

            private class SIdle : SUIConstructState<SIdle, EmptyParam>
            {
                protected override bool OnEnter(in Nullable<EmptyParam> pParam)
                {
                    // The picture lives in a child object so that an opacity stylist can wrap its
                    // graph resource. Here, SIdle and STransition mean SDisableContent's own
                    // states, not SContent's.
                    var pContent = AddObject<SContent>(SContent.ID);
                    if (pContent == null)
                    {
                        Log.Error("Failed to create disabled inner circle content.");
                        return false;
                    }

                    var stylist = AddOpacityStylist();
                    if (stylist == null)
                    {
                        Log.Error("Failed to create disabled inner circle opacity stylist.");
                        return false;
                    }
                    // Fixed dim level for the disabled look, kept separate from the outer
                    // m_Opacity, which the outer SIdle applies through its own stylist.
                    var opacity = 0.6f;
                    stylist.Resource = pContent.GetGraphResource();
                    stylist.Opacity = opacity;

                    return true;
                }
            }

            private class SContent : SUIClass<SContent>
            {
                private class SIdle : SUIConstructState<SIdle, EmptyParam>
                {
                    protected override bool OnEnter(in Nullable<EmptyParam> pParam)
                    {
                        var image = LoadImage(Path.Combine("res", "central_circle.png"));
                        if (image == null)
                        {
                            Log.Error("Failed to load disabled inner circle image.");
                            return false;
                        }

                        var locator = AddLocator();
                        if (locator == null)
                        {
                            Log.Error("Failed to create disabled inner circle locator.");
                            return false;
                        }


                        locator.X = 180;
                        locator.Y = 180;
                        locator.Scale = 1.0f / 3;
                        locator.Resource = image;

                        return true;
                    }
                }
            }

            private class STransition : SUIState<STransition, EmptyParam>
            {
                protected override bool OnEnter(in Nullable<EmptyParam> pParam)
                {
                    var pContent = AddObject<SContent>(SContent.ID);
                    if (pContent == null)
                    {
                        Log.Error("Failed to create disabled inner circle transition content.");
                        return false;
                    }

                    // The duration is 200 + 4 × 100 = 600, so the four keyframes below fall at
                    // 150, 300, 450 and 600 into the run.
                    var stylist = AddOpacityStylist(200 + (100 * 4), () =>
                    {
                        Enter(SIdle.ID);
                    });
                    if (stylist == null)
                    {
                        Log.Error("Failed to create disabled inner circle transition opacity stylist.");
                        return false;
                    }
                    var opacity = 0.6f;
                    stylist.Resource = pContent.GetGraphResource();
                    stylist.Opacity = opacity;

                    // Opacity goes 0 → 1 → 0.6 → 1 → 0.6: two flashes ending at the same 0.6 the
                    // idle state uses, so the return to SIdle shows no jump.
                    var animation = new MULTI_ANIMATION_FLOAT(0, opacity, [new(1, 0.25f), new(opacity, 0.5f), new(1, 0.75f), new(opacity, 1)]);
                    stylist.BindOpacityM(animation);

                    return true;
                }
            }
        }

        private SEnableContent? m_pEnableContent;
        private SDisableContent? m_pDisableContent;

        /// <summary>
        /// Not set in OnCreate, so it stays 0, which gives 0.0 opacity in SIdle, until Opacity is
        /// called.
        /// </summary>
        private byte m_Opacity;
        private bool m_bEnable;


        protected override bool OnCreate()
        {
            m_bEnable = true;

            // Both contents are created whichever look is active, so SetEnable only changes which
            // graph SIdle wraps and never builds a new content.
            m_pEnableContent = Window.CreateObject<SEnableContent>(SEnableContent.ID);
            if (m_pEnableContent == null)
            {
                Log.Error("Failed to create inner circle enabled content.");
                return false;
            }

            m_pDisableContent = Window.CreateObject<SDisableContent>(SDisableContent.ID);
            if (m_pDisableContent == null)
            {
                Log.Error("Failed to create inner circle disabled content.");
                return false;
            }

            return true;
        }

        protected override void OnDestroy()
        {
            if (m_pDisableContent != null)
            {
                Window.DestroyObject(m_pDisableContent);
            }
            if (m_pEnableContent != null)
            {
                Window.DestroyObject(m_pEnableContent);
            }
        }

        public void SetEnable(bool bEnable)
        {
            m_bEnable = bEnable;
            // Re-entering idle rebuilds the stylist over the graph of the newly selected content.
            Enter(SIdle.ID);
        }

        public void TriggerTransition()
        {
            // Without both contents nothing happens. Otherwise only the look chosen by m_bEnable
            // plays its transition, and the outer stylist is not rebuilt.
            if (m_pEnableContent == null || m_pDisableContent == null)
            {
                return;
            }

            if (m_bEnable)
            {
                m_pEnableContent.TriggerTransition();
            }
            else
            {
                m_pDisableContent.TriggerTransition();
            }
        }

        public void Opacity(byte opacity)
        {
            // Uses the same percentage scale as elsewhere: 100 maps to 1.0 in SIdle.
            m_Opacity = opacity;
            Enter(SIdle.ID);
        }

        private class SIdle : SUIConstructState<SIdle, EmptyParam>
        {
            protected override bool OnEnter(in Nullable<EmptyParam> pParam)
            {
                if (Class.m_pEnableContent == null || Class.m_pDisableContent == null)
                {
                    Log.Error("Failed to render inner circle background because content is unavailable.");
                    return false;
                }

                // Selects which prebuilt content is shown; the other content keeps existing and is
                // simply not wrapped.
                var graph = Class.m_bEnable ? Class.m_pEnableContent.GetGraphResource() : Class.m_pDisableContent.GetGraphResource();
                if (graph == null)
                {
                    Log.Error("Failed to get inner circle background graph resource.");
                    return false;
                }

                var stylist = AddOpacityStylist();
                if (stylist == null)
                {
                    Log.Error("Failed to create inner circle background opacity stylist.");
                    return false;
                }

                stylist.Resource = graph;
                // 100 gives full opacity and 50 gives 0.5.
                stylist.Opacity = Class.m_Opacity / 100.0f;

                return true;
            }
        }

    }
}
