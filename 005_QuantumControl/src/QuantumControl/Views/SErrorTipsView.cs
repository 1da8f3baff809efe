/*
 * Builds a disconnect error screen for a device: the view owns a background object, which owns a
 * content object, and each level draws through its own SIdle construct state. ConfigProduct must
 * be called to pick a headphone or microphone layout from the provider type before the top-level
 * state draws anything. It stores the provider and then enters SIdle, which stacks the background
 * resource, a product name icon, an offline device image, a title and an arc. SetOpacity is passed
 * down to the background, which keeps the percentage and re-enters its own state to wrap the
 * content's drawing in an opacity stylist. Nested states reach their owner's fields through Class.
 */
#pragma warning disable CS8625

using QESUI;
using System.IO;

namespace QuantumControl.Views
{
    /// <summary>
    /// 断线报错界面。
    /// </summary>
    public class SErrorTipsView : SUIClass<SErrorTipsView>
    {
        /// <summary>
        /// 设备产品类型（由 ConfigProduct 设置）。
        /// </summary>
        enum ProductType { NONE,HEADPHONE,MICROPHONE }

        /// <summary>
        /// Derived from the provider type in ConfigProduct. It is NONE until then, and the
        /// top-level SIdle draws nothing while it is NONE.
        /// </summary>
        private ProductType m_ProductType;
        /// <summary>
        /// The exact provider is kept alongside the product type because the product name icon is
        /// looked up per provider, not per product family.
        /// </summary>
        private FeatureRoute.FRBSControlFeature.BSControlProviderType m_ProviderType;

        /// <summary>
        /// Owned by this view: it is created in OnCreate and destroyed in OnDestroy, and its graph
        /// resource becomes the root layer of the top-level state.
        /// </summary>
        private SBackGround m_pBackGround;

        protected override bool OnCreate()
        {
            // Both fields are reset to their empty values so that a state entered before
            // ConfigProduct hits the early return instead of drawing a half-configured screen.
            m_ProductType=ProductType.NONE;
            m_ProviderType=FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_EMPTY;

            // If the background cannot be created, OnCreate reports failure and the field stays
            // null, which SetOpacity and SIdle both check for.
            m_pBackGround=Window.CreateObject<SBackGround>(SBackGround.ID);
            if(m_pBackGround==null)
            {
                QEDebug.Log.Error("Failed to create error tips background.");
                return false;
            }

            return true;
        }
        protected override void OnDestroy()
        {
            // The null check covers the case where OnCreate failed before the background existed.
            if(m_pBackGround!=null)
            {
                Window.DestroyObject(m_pBackGround);
            }
        }

        /// <summary>
        /// 将设备类型传入视图。
        /// </summary>
        public void ConfigProduct(FeatureRoute.FRBSControlFeature.BSControlProviderType providerType)
        {
            // Two direct providers map to HEADPHONE and three receiver providers map to
            // MICROPHONE. For example, TYPE_UBBRECEIVER_M102 gives MICROPHONE and later selects
            // microphone_offline.png.
            switch(providerType)
            {
                case FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_UBBDIRECT_H40:
                case FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_UBBDIRECT_K200:
                    m_ProductType=ProductType.HEADPHONE;
                    break;
                case FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_UBBRECEIVER_M101:
                case FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_UBBRECEIVER_M102:
                case FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_UBBRECEIVER_M103:
                    m_ProductType=ProductType.MICROPHONE;
                    break;
                default:
                    QEDebug.Log.Error($"Unsupported device:{providerType}");
                    // Unsupported providers return before either field is written, so the previous
                    // configuration and screen stay as they were.
                    return;
            }

            m_ProviderType=providerType;
            // Entering SIdle only after both fields are set rebuilds the screen for the new
            // device.
            Enter(SIdle.ID);
        }
        public void SetOpacity(in QECommon.OVERLAY_OPACITY value)
        {
            if(m_pBackGround==null)
            {
                // Without a background there is nothing to fade, so the value is dropped.
                return;
            }

            m_pBackGround.Opacity(value.Opacity);
        }

        private class SBackGround : SUIClass<SBackGround>
        {
            private SContent? m_pContent;
            /// <summary>
            /// Percentage read by SIdle and divided by 100, so 100 gives full opacity and 50 gives
            /// 0.5.
            /// </summary>
            private byte m_Opacity; //比例

            protected override bool OnCreate()
            {
                // The content owns the drawn circle and images; the background only adds opacity
                // on top of the content's graph resource.
                m_pContent=Window.CreateObject<SContent>(SContent.ID);
                if(m_pContent==null)
                {
                    QEDebug.Log.Error("Failed to create error tips content.");
                    return false;
                }

                return true;
            }
            protected override void OnDestroy()
            {
                if(m_pContent!=null)
                {
                    Window.DestroyObject(m_pContent);
                }
            }

            public void Opacity(byte opacity)
            {
                m_Opacity=opacity;
                // Re-entering SIdle is what applies the new value; storing it alone does not
                // change the screen.
                Enter(SIdle.ID);
            }

            private class SContent : SUIClass<SContent>
            {
                private class SIdle : SUIConstructState<SIdle>
                {
                    protected override bool OnEnter(in QESUI.EmptyParam? pParam)
                    {
                        SUIEllipse? ellipse=AddEllipse();
                        if(ellipse==null)
                        {
                            QEDebug.Log.Error("Failed to create error tips background ellipse.");
                            return false;
                        }

                        // A filled circle of radius 180, with border and fill in the same dark
                        // color, forms the base plate behind the two background images.
                        ellipse.X=0;
                        ellipse.Y=0;
                        ellipse.BorderWidth=1;
                        ellipse.Radius=180;
                        ellipse.BorderColor=new QESUI.SUICOLOR(32,31,43);
                        ellipse.FillColor=new QESUI.SUICOLOR(32,31,43);

                        SUIImage? pOuterImage=LoadImage(Path.Combine("res","outer_bg.png"),0.5f,0.5f);
                        if(pOuterImage==null)
                        {
                            QEDebug.Log.Error("Failed to load error tips outer background image.");
                            return false;
                        }

                        SUILocator? outerBottom=AddLocator();
                        if(outerBottom==null)
                        {
                            QEDebug.Log.Error("Failed to create error tips outer background locator.");
                            return false;
                        }

                        // Both images share the point 180,180 and one-third scale, so the inner
                        // image is layered on the outer one.
                        outerBottom.X=180;
                        outerBottom.Y=180;
                        outerBottom.Scale=1/3f;
                        outerBottom.Resource=pOuterImage;

                        SUIImage? pInnerImage=LoadImage(Path.Combine("res","inner_bg.png"),0.5f,0.5f);
                        if(pInnerImage==null)
                        {
                            QEDebug.Log.Error("Failed to load error tips inner background image.");
                            return false;
                        }

                        SUILocator? innerBottom=AddLocator();
                        if(innerBottom==null)
                        {
                            QEDebug.Log.Error("Failed to create error tips inner background locator.");
                            return false;
                        }

                        innerBottom.X=180;
                        innerBottom.Y=180;
                        innerBottom.Scale=1/3f;
                        innerBottom.Resource=pInnerImage;

                        return true;
                    }
                }
            }
            private class SIdle : SUIConstructState<SIdle>
            {
                protected override bool OnEnter(in QESUI.EmptyParam? pParam)
                {
                    // Class is the owning SBackGround; its content may be null if its OnCreate
                    // failed.
                    if(Class.m_pContent==null)
                    {
                        QEDebug.Log.Error("Failed to render error tips background because content is unavailable.");
                        return false;
                    }

                    SUIGraphRes? pResource=Class.m_pContent.GetGraphResource();
                    if(pResource==null)
                    {
                        QEDebug.Log.Error("Failed to get error tips background graph resource.");
                        return false;
                    }

                    SUIOpacityStylist? opacityStylist=AddOpacityStylist();
                    if(opacityStylist==null)
                    {
                        QEDebug.Log.Error("Failed to create error tips background opacity stylist.");
                        return false;
                    }

                    opacityStylist.Resource=pResource;
                    // Dividing as float keeps fractions: an m_Opacity of 75 becomes 0.75 rather
                    // than the integer result 0.
                    opacityStylist.Opacity=Class.m_Opacity/(float)100;
                    return true;
                }
            }
        }
        private class SIdle : SUIConstructState<SIdle>
        {
            protected override bool OnEnter(in QESUI.EmptyParam? pParam)
            {
                //异常，不可达
                if(Class.m_ProviderType==FeatureRoute.FRBSControlFeature.BSControlProviderType.TYPE_EMPTY||Class.m_ProductType==ProductType.NONE)
                {
                    // Returning true lets the state enter successfully with an empty screen rather
                    // than report an error.
                    return true;
                }

                SUILocator? root = AddLocator();
                if(root==null)
                {
                    QEDebug.Log.Error("Failed to create error tips root locator.");
                    return false;
                }

                if(Class.m_pBackGround==null)
                {
                    QEDebug.Log.Error("Failed to render error tips view because background is unavailable.");
                    return false;
                }

                // The background, already carrying its opacity stylist, is placed first as the
                // root layer.
                root.Resource=Class.m_pBackGround.GetGraphResource();

                // The icon file name is chosen per provider by the resources helper and loaded
                // from the res folder.
                SUIImage? pProductNameImage=LoadImage(Path.Combine("res",Extensions.Resources.GetProductNameIcon(Class.m_ProviderType)),0.5f,0.5f);
                if(pProductNameImage==null)
                {
                    QEDebug.Log.Error($"Failed to load error tips product name image for provider {Class.m_ProviderType}.");
                    return false;
                }

                SUILocator? productNameLocator =AddLocator();
                if(productNameLocator==null)
                {
                    QEDebug.Log.Error("Failed to create error tips product name locator.");
                    return false;
                }

                productNameLocator.X=180;
                productNameLocator.Y=180;
                productNameLocator.Scale=1/3f;
                productNameLocator.Resource=pProductNameImage;

                string offlineImageName=string.Empty;
                // The offline picture depends only on the product family, unlike the name icon,
                // which depends on the provider.
                if(Class.m_ProductType==ProductType.HEADPHONE)
                {
                    offlineImageName="headphone_offline.png";
                }
                else if(Class.m_ProductType==ProductType.MICROPHONE)
                {
                    offlineImageName="microphone_offline.png";
                }
                else
                {
                    QEDebug.Log.Error($"Unsupported device type:{Class.m_ProductType}");
                    return false;
                }

                SUIImage? pProductOfflineImage=LoadImage(Path.Combine("res",offlineImageName),0.5f,0.5f);
                if(pProductOfflineImage==null)
                {
                    QEDebug.Log.Error($"Failed to load error tips product image: {offlineImageName}");
                    return false;
                }

                SUILocator? productOfflineLocator =AddLocator();
                if(productOfflineLocator==null)
                {
                    QEDebug.Log.Error("Failed to create error tips product locator.");
                    return false;
                }

                productOfflineLocator.X=180;
                // The offline image is placed 36 units above the product name's point, so the
                // device picture sits above center and the title sits below it.
                productOfflineLocator.Y=144;
                productOfflineLocator.Scale=1/3f;
                productOfflineLocator.Resource=pProductOfflineImage;

                var txtBox=AddTextBox();
                if(txtBox==null)
                {
                    QEDebug.Log.Error("Failed to create error tips title text.");
                    return false;
                }
                // The title box spans x 60 to 300 and y 208 to 268, is centered both ways, and
                // wraps at word boundaries.
                txtBox.DynamicText="DEVICE OFFLINE";
                txtBox.X=60;
                txtBox.Y=208;
                txtBox.Height=60;
                txtBox.Width=240;
                txtBox.VerticalTextAlignment=QESUI.Layout.QESUI_L_CENTER;
                txtBox.HorizontalTextAlignment=QESUI.Layout.QESUI_L_CENTER;
                txtBox.LineBreakMode=QESUI.LineBreakMode.QESUI_LBM_WORD_WRAP;
                txtBox.TextColor=new QESUI.SUICOLOR(255,255,255);
                txtBox.DynamicFont=new QESUI.FONT("Bai Jamjuree",20,true);

                // Traced: (360 - 324) / 2 = 18 for both x and y, so width and height are 360 - 36
                // = 324, a square inset 18 units on each side.
                float x=(360*1-324)/(float)2;
                float y=(360*1-324)/(float)2;
                float width=360*1-2*x;
                float height=360*1-2*y;
                // The arc runs from 1.5 to 178.5 degrees, leaving 1.5 degrees at each end of the
                // half turn.
                float startAngle=1.5f;
                const float sweepAngle=177f;//垂直方向空出3度
                var arc=AddArc();
                if(arc==null)
                {
                    QEDebug.Log.Error("Failed to create error tips outer arc.");
                    return false;
                }
                arc.X=x;
                arc.Y=y;
                arc.Width=width;
                arc.Height=height;
                arc.StartAngle=startAngle;
                arc.SweepAngle=sweepAngle;
                // A 12-wide border with flat caps draws the arc as a thick band with square ends.
                arc.BorderWidth=12;
                arc.BorderColor=new QESUI.SUICOLOR(77,153,149,194);
                arc.LineCap=QESUI.LineCap.QESUI_LC_FLAT;

                return true;
            }
        }
    }
}
