/*
 * Displays one image through a separately created content object and controls its opacity. The
 * outer SImage owns that content: its SIdle creates it once from the first parameters it receives.
 * After that, ChangeResources only forwards a new image path to it, and each opacity change
 * rebuilds an opacity stylist over the content's graph resource. m_ImagePath and m_Opacity are the
 * shared state: AdjustOpacity and the animation state read them to build the next idle parameters,
 * and SExcessiveMState stores the end opacity in m_Opacity as soon as the animation starts.
 */
using QESUI;
using QEDebug;
using System;

namespace QuantumControl.Controls
{
    public class SImage : SUIClass<SImage>
    {
        /// <summary>
        /// Parameters for both idle states. Opacity is a percentage where 100 maps to 1.0. A
        /// BaseWidth of 0 makes the content fall back to a fixed one-third scale and leaves X and Y
        /// unapplied.
        /// </summary>
        public struct ImageValueParam
        {
            public string Image;
            public byte Opacity;
            public float BaseWidth;
            public float X;
            public float Y;

            /// <summary>
            /// An explicit parameterless struct constructor, so new ImageValueParam() yields full
            /// opacity and an empty path rather than all-zero fields.
            /// </summary>
            public ImageValueParam()
            {
                Image = string.Empty;
                Opacity = 100;
                BaseWidth = 0;
                X = 0;
                Y = 0;
            }
        }

        /// <summary>
        /// Child object that draws the image through a locator; inside it, Enter(SIdle.ID) refers
        /// to its own nested SIdle, not to SImage.SIdle.
        /// </summary>
        private class SContent : SUIClass<SContent>
        {
            // 切换资源
            public void ChangeResources(string img)
            {
                // Only the path is set, so BaseWidth is 0 and the new image is drawn at one-third
                // scale with X and Y unset, whatever BaseWidth the content was first created with.
                ImageValueParam param = new ImageValueParam();
                param.Image = img;
                Enter(SIdle.ID, param);
            }


            private class SIdle : SUIConstructState<SIdle, ImageValueParam>
            {
                protected override bool OnEnter(in Nullable<ImageValueParam> pParam)
                {
                    if (!pParam.HasValue)
                    {
                        Log.Error("Failed to enter idle state because parameters are unavailable.");
                        return false;
                    }

                    var imageResource = LoadImage(pParam.Value.Image);
                    if (imageResource == null)
                    {
                        Log.Error($"Failed to load image resource: {pParam.Value.Image}");
                        return false;
                    }

                    var locator = AddLocator();
                    if (locator == null)
                    {
                        Log.Error("Failed to create image locator.");
                        return false;
                    }

                    // Scales the image so its shorter side equals BaseWidth: a 300 × 600 image
                    // with BaseWidth 100 gives standard 300 and Scale 1/3.
                    var standard = MathF.Min(imageResource.Width, imageResource.Height);
                    if (pParam.Value.BaseWidth > 0)
                    {
                        locator.Scale = pParam.Value.BaseWidth / standard;
                        locator.X = pParam.Value.X;
                        locator.Y = pParam.Value.Y;
                    }
                    else
                    {
                        locator.Scale = 1.0f / 3;
                    }

                    locator.Resource = imageResource;

                    return true;
                }
            }
        }

        private SContent? m_pContent;
        private string m_ImagePath = string.Empty;
        /// <summary>
        /// Starts at 0 but OnCreate raises it to 100; it uses the same percentage scale as
        /// ImageValueParam.Opacity.
        /// </summary>
        private byte m_Opacity = 0;

        protected override bool OnCreate()
        {
            m_Opacity = 100;
            return true;
        }

        protected override void OnDestroy()
        {
            if(m_pContent != null)
            {
                Window.DestroyObject(m_pContent);
            }
        }

        // 切换资源
        public void ChangeResources(string sources)
        {
            // The content exists only after SIdle has run once, so a call before that is dropped
            // and m_ImagePath stays unchanged.
            if (m_pContent == null)
            {
                return;
            }

            m_ImagePath = sources;
            m_pContent.ChangeResources(sources);
        }

        // 调整不透明度
        public void AdjustOpacity(byte opacity)
        {
            // Equal values skip re-entering idle. A call with the end opacity of a just-started
            // animation therefore does nothing, because SExcessiveMState has already stored that
            // value.
            if (m_Opacity != opacity)
            {
                m_Opacity = opacity;
                ImageValueParam param = new ImageValueParam();
                param.Image = m_ImagePath;
                param.Opacity = m_Opacity;
                Enter(SIdle.ID, param);
            }
        }

        // 触发透明度动画
        public void TriggerTransparencyAnimation(MULTI_ANIMATION_FLOAT animation, byte endOpacity, uint animationTime)
        {
            var param = new ExcessiveMParam();
            param.Animation = animation;
            param.EndOpacity = endOpacity;
            param.AnimationTime = animationTime;
            param.Image = m_ImagePath;
            Enter(SExcessiveMState.ID, param);
        }

        private class SIdle : SUIConstructState<SIdle, ImageValueParam>
        {
            protected override bool OnEnter(in Nullable<ImageValueParam> pParam)
            {
                if (!pParam.HasValue)
                {
                    Log.Error("Failed to enter idle state because parameters are unavailable.");
                    return false;
                }

                // The content is built only on the first entry, taking BaseWidth, X and Y from
                // these parameters; later entries only restyle the existing content.
                if (Class.m_pContent == null)
                {
                    Class.m_ImagePath = pParam.Value.Image;
                    Class.m_pContent = Window.CreateObject<SContent, ImageValueParam>(SContent.ID, pParam.Value);
                    if (Class.m_pContent == null)
                    {
                        Log.Error("Failed to create image content.");
                        return false;
                    }
                }

                var stylist = AddOpacityStylist();
                if (stylist == null)
                {
                    Log.Error("Failed to create image opacity stylist.");
                    return false;
                }
                stylist.Resource = Class.m_pContent.GetGraphResource();
                // Converts the byte percentage to a fraction: 100 gives 1.0 and 40 gives 0.4.
                stylist.Opacity = pParam.Value.Opacity / 100.0f;

                return true;
            }
        }

        private struct ExcessiveMParam
        {
            public MULTI_ANIMATION_FLOAT Animation;
            public byte EndOpacity;
            public uint AnimationTime;
            public string Image;
        }

        private class SExcessiveMState : SUIState<SExcessiveMState, ExcessiveMParam>
        {
            protected override bool OnEnter(in Nullable<ExcessiveMParam> pParam)
            {
                if (Class.m_pContent == null || !pParam.HasValue)
                {
                    Log.Error($"Failed to start image multi-step transparency animation because content or parameters are unavailable.");
                    return false;
                }

                // A lambda cannot capture the in parameter pParam, so the path is copied into a
                // local before the callback is built.
                var curImage = pParam.Value.Image;
                // The callback given with the animation time returns to idle at Class.m_Opacity,
                // which by then holds EndOpacity because of the assignment below.
                var stylist = AddOpacityStylist(pParam.Value.AnimationTime, () =>
                {
                    var param = new ImageValueParam();
                    param.Image = curImage;
                    param.Opacity = Class.m_Opacity;
                    Enter(SIdle.ID, param);
                });
                if (stylist == null)
                {
                    Log.Error($"Failed to create image multi-step transparency animation stylist.");
                    return false;
                }
                stylist.Resource = Class.m_pContent.GetGraphResource();
                // The animation starts from the previous opacity. EndOpacity is written only after
                // this line, so swapping the two would make the stylist start from the end value.
                stylist.Opacity = Class.m_Opacity / 100.0f;
                stylist.BindOpacityM(pParam.Value.Animation);
                Class.m_Opacity = pParam.Value.EndOpacity;

                return true;
            }
        }
    }
}
