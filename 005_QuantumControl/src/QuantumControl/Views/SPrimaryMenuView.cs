/*
 * Draws a circular menu centred at (180,180) in three layers: a dark disc, a ring cut into one
 * sector and one icon per menu feature, and an inner disc that shows the selected feature's icon,
 * text and an SIndicator. SPrimaryMenuView creates the three layer objects in OnCreate. Its public
 * methods pass every menu, selection, readiness, alert and execution update down to those layers,
 * and each layer passes it on to its own background and content objects. The ring's sector
 * background, the ring's icon layer and the inner content each keep their own readiness table, and
 * the three agree only because every readiness update is sent to all of them. Each object redraws
 * by entering a state whose OnEnter builds its graphics from stored fields. Timed states for
 * transitions, alerts, fades and the execution bounce hand over to an idle or empty state when
 * their timer or animation finishes.
 */
using FeatureRoute;
using QECommon;
using QESUI;
using QuantumControl.Controls;
using static QuantumControl.Extensions.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using static QuantumControl.Controls.SIndicator;

namespace QuantumControl.Views
{
    /// <summary>
    /// Owns the three layer objects and is the entry point callers use. Most public methods first
    /// check that the children they need exist and silently do nothing if one is missing, for
    /// example after OnCreate stopped part-way. The two Trigger methods instead enter root states,
    /// which do their own checks and fail with a log message.
    /// </summary>
    public class SPrimaryMenuView : SUIClass<SPrimaryMenuView>
    {
        /// <summary>
        /// The three layers, created in this order by OnCreate and destroyed in reverse by
        /// OnDestroy. A field stays null if creation stops before reaching it, which is why every
        /// method tests these fields before use.
        /// </summary>
        SBackGround? m_pBackGround = null;
        SOuterRing? m_pOuterRing = null;
        SInnerCircle? m_pInnerCircle = null;
        /// <summary>
        /// Last menu given to UpdateMenuInfo. UpdateItemIndex resolves selection events against its
        /// feature list and writes the resolved position back into its SelectedIndex, so this copy
        /// tracks the current selection between calls. While its Features is null, UpdateItemIndex
        /// returns early.
        /// </summary>
        MENU_INFO m_MenuInfo;
        /// <summary>
        /// Readiness of one provider. bReady is the product's online flag from the provider
        /// updates, and Features holds the latest FEATURE_STATE per feature. Because this is a
        /// struct, TryGetValue hands out a copy, so every method that changes an entry must store
        /// it back into the dictionary or the change is lost.
        /// </summary>
        struct PRODUCT_STATE_INFO
        {
            public bool bReady;
            public List<FEATURE_STATE> Features;
        }

        /// <summary>
        /// Creates the layers one at a time. The first creation that returns null logs which layer
        /// failed and makes OnCreate return false, leaving that field and all later ones null. The
        /// root states later add their locators in the same order: disc, outer ring, inner circle.
        /// </summary>
        protected override bool OnCreate()
        {
            base.OnCreate();

            m_pBackGround = Window.CreateObject<SBackGround>(SBackGround.ID);
            if (m_pBackGround == null)
            {
                QEDebug.Log.Error("Failed to create primary menu background.");
                return false;
            }

            m_pOuterRing = Window.CreateObject<SOuterRing>(SOuterRing.ID);
            if (m_pOuterRing == null)
            {
                QEDebug.Log.Error("Failed to create primary menu outer ring.");
                return false;
            }

            m_pInnerCircle = Window.CreateObject<SInnerCircle>(SInnerCircle.ID);
            if (m_pInnerCircle == null)
            {
                QEDebug.Log.Error("Failed to create primary menu inner circle.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Destroys the layers in reverse creation order and skips any that were never created, so
        /// it is also correct after a partial OnCreate.
        /// </summary>
        protected override void OnDestroy()
        {
            if (m_pInnerCircle != null)
            {
                Window.DestroyObject(m_pInnerCircle);
            }

            if (m_pOuterRing != null)
            {
                Window.DestroyObject(m_pOuterRing);
            }

            if (m_pBackGround != null)
            {
                Window.DestroyObject(m_pBackGround);
            }
        }

        /// <summary>
        /// Applies one percentage to the dark disc and to the background part of both rings. The
        /// value is divided by 100 further down, so 100 means full strength. Icons, text,
        /// highlights and the indicator are not affected, because each ring forwards opacity only
        /// to its background object. Nothing happens unless all three layers exist.
        /// </summary>
        public void Opacity(byte opacity)
        {
            if (m_pInnerCircle == null || m_pOuterRing == null || m_pBackGround == null)
            {
                return;
            }

            m_pBackGround.Opacity(opacity);
            m_pOuterRing.Opacity(opacity);
            m_pInnerCircle.Opacity(opacity);
        }

        /// <summary>
        /// Starts both rings' 200 ms fade-in in the same call and leaves this object's own state
        /// alone, so the two fades overlap. TriggerLoadingAnimation instead goes through SLoading,
        /// which staggers them by 100 ms. The dark disc is faded by neither path.
        /// </summary>
        public void EnterShowState()
        {
            if (m_pInnerCircle != null &&
                m_pOuterRing != null)
            {
                m_pOuterRing.TriggerLoadingAnimation();
                m_pInnerCircle.TriggerLoadingAnimation();
            }
        }

        /// <summary>
        /// Fades both rings out together. When each 200 ms fade ends, that ring enters SNone and
        /// draws nothing, while the dark disc stays visible.
        /// </summary>
        public void EnterHideState()
        {
            if (m_pInnerCircle != null &&
                m_pOuterRing != null)
            {
                m_pOuterRing.TriggerUnloadingAnimation();
                m_pInnerCircle.TriggerUnloadingAnimation();
            }
        }

        /// <summary>
        /// Enters SLoading, which shows the disc and inner circle at once and brings the outer ring
        /// in 100 ms later.
        /// </summary>
        public void TriggerLoadingAnimation()
        {
            Enter(SLoading.ID);
        }

        /// <summary>
        /// Enters SUnloading, which fades the outer ring first and the inner circle 100 ms after
        /// it.
        /// </summary>
        public void TriggerUnloadingAnimation()
        {
            Enter(SUnloading.ID);
        }

        /// <summary>
        /// Precondition: info.Features must be non-null and info.SelectedIndex must be a valid
        /// position in it, because the selected entry is read directly by list index. The outer
        /// ring receives the whole menu so it can lay out every sector. The inner circle only needs
        /// the selected feature, the feature count and the selected position.
        /// </summary>
        public void UpdateMenuInfo(in MENU_INFO info)
        {
            if (m_pOuterRing == null ||
               m_pInnerCircle == null)
            {
                return;
            }
            // Kept so that later UpdateItemIndex calls can resolve a selection against this list
            // and move its SelectedIndex.
            m_MenuInfo = info;
            // This redraws the ring with no transition animation, even when the selection differs
            // from the one shown before.
            m_pOuterRing.UpdateMenuInfo(info);
            m_pInnerCircle.UpdateMenuInfo(info.Features[info.SelectedIndex],
                                          info.Features.Count,
                                          info.SelectedIndex);
        }

        /// <summary>
        /// Resolves which feature a selection event refers to, records that position, and forwards
        /// it. Example with five features and SelectedIndex 1: Index 3 selects position 3. Index -1
        /// or 7 triggers a search for the entry whose Feature and ProviderType match, say position
        /// 4. If nothing matches, the selection stays at 1.
        /// </summary>
        public void UpdateItemIndex(in FEATURE_SELECTION value)
        {
            if (m_pOuterRing == null ||
                m_pInnerCircle == null ||
                m_MenuInfo.Features == null)
            {
                return;
            }

            // 优先使用 FEATURE_SELECTION.Index；Index 非法时再按 Feature + ProviderType 匹配。
            int sumCount = m_MenuInfo.Features.Count;
            // An empty list has no valid position to select, so nothing is updated or forwarded.
            if (sumCount == 0)
            {
                return;
            }

            // Fallback used when Index is out of range and no entry matches: the current selection
            // is kept.
            int index = m_MenuInfo.SelectedIndex;

            // Index is used only when it lies in 0..Count-1. With five features, Index 4 is taken
            // directly and Index 5 triggers the search.
            if (value.Index >= 0 && value.Index < sumCount)
            {
                index = value.Index;
            }
            else
            {
                foreach (FEATURE_INFO info in m_MenuInfo.Features)
                {
                    if (info.Feature == value.Feature &&
                        info.ProviderType == value.ProviderType)
                    {
                        // Looks the matched entry up again by position. The loop stops at its
                        // first match, so if Feature/ProviderType pairs repeat, the earliest one
                        // wins.
                        index = m_MenuInfo.Features.IndexOf(info);
                        break;
                    }
                }
            }

            // Recorded even when Value is non-zero. A later event with an out-of-range Index and
            // no match then falls back to this position.
            m_MenuInfo.SelectedIndex = index;

            // Value 为 0 时同步外环选中项与内圈显示信息。
            if (value.Value == 0)
            {
                // The outer ring starts its 250 ms transition only if this position differs from
                // the selection it has stored itself. The inner circle redraws for the newly
                // selected feature.
                m_pOuterRing.UpdateItemIndex(index);
                m_pInnerCircle.UpdateMenuInfo(m_MenuInfo.Features[index],
                                              sumCount,
                                              index);
            }

            // Called for every event, whether Value is zero or not, to pass the position and the
            // step on to the inner circle's indicator.
            m_pInnerCircle.UpdateItemStep(index, value.Value);
        }

        /// <summary>
        /// Resets the SIndicator inside the inner circle content. TriggerAlert and OnFeatureExcute
        /// call this after their own updates.
        /// </summary>
        public void ResetIndicator()
        {
            if (m_pInnerCircle == null)
            {
                return;
            }
            m_pInnerCircle.ResetIndicator();
        }

        /// <summary>
        /// Replaces the whole readiness table in all three copies, which drops every feature state
        /// recorded earlier. Each copy then redraws its sectors, icons or centre text from the new
        /// table.
        /// </summary>
        public void UpdateProductsState(in BS_PROVIDERS value)
        {
            if (m_pOuterRing == null ||
                m_pInnerCircle == null)
            {
                return;
            }
            // Forwarding to both layers keeps the three readiness tables identical, which the
            // sector colours, icon choices and centre text rely on to agree.
            m_pOuterRing.UpdateProductsState(value);
            m_pInnerCircle.UpdateProductsState(value);
        }

        /// <summary>
        /// Sets one provider's online flag in all three copies. An unseen provider is added, and a
        /// known provider keeps its recorded feature states.
        /// </summary>
        public void UpdateProductState(FRBSControlFeature.BSControlProviderType type,
                                       bool bReady)
        {
            if (m_pOuterRing == null ||
                m_pInnerCircle == null)
            {
                return;
            }
            m_pOuterRing.UpdateProductState(type, bReady);
            m_pInnerCircle.UpdateProductState(type, bReady);
        }

        /// <summary>
        /// Records one feature state for a provider in all three copies. A provider not yet known
        /// is added as offline, so its items show red until a readiness update marks it ready.
        /// </summary>
        public void UpdateFeatureState(FRBSControlFeature.BSControlProviderType type,
                                       in FEATURE_STATE value)
        {
            if (m_pOuterRing == null ||
                m_pInnerCircle == null)
            {
                return;
            }
            m_pOuterRing.UpdateFeatureState(type, value);
            m_pInnerCircle.UpdateFeatureState(type, value);
        }

        /// <summary>
        /// Flashes the selected sector red in the outer ring and the status text and border in the
        /// inner circle. Both animations last 600 ms, and the indicator reset follows the two alert
        /// calls.
        /// </summary>
        public void TriggerAlert()
        {
            if (m_pOuterRing == null ||
                m_pInnerCircle == null)
            {
                return;
            }
            m_pOuterRing.TriggerAlert();
            m_pInnerCircle.TriggerAlert();
            ResetIndicator();
        }

        /// <summary>
        /// Only the inner circle reacts. It updates its running macro key and redraws, its
        /// container plays the 200 ms shrink-and-return bounce, and the indicator is reset
        /// afterwards.
        /// </summary>
        public void OnFeatureExcute(in FEATURE_EXCUTE value)
        {
            if (m_pInnerCircle == null)
            {
                return;
            }
            m_pInnerCircle.OnFeatureExcute(value);
            ResetIndicator();
        }

        /// <summary>
        /// Bottom layer. SContent draws a static dark disc, and this class shows it through an
        /// opacity stylist so the view's Opacity can dim it.
        /// </summary>
        class SBackGround : SUIClass<SBackGround>
        {
            class SContent : SUIClass<SContent>
            {

                /// <summary>
                /// Builds the disc whenever this construct state is entered. Nothing in it depends
                /// on stored data.
                /// </summary>
                class SIdle : SUIConstructState<SIdle, EmptyParam>
                {
                    protected override bool OnEnter(in EmptyParam? pParam)
                    {
                        SUIEllipse? pEnsureEllipse = AddEllipse();
                        if (pEnsureEllipse == null)
                        {
                            QEDebug.Log.Error("Failed to create primary menu background ellipse.");
                            return false;
                        }
                        // The bounding box starts at (1,1) and the radius is 179, so the centre is
                        // 1 + 179 = 180. That is the same (180,180) centre the ring arcs and icons
                        // use.
                        pEnsureEllipse.X = 1;
                        pEnsureEllipse.Y = 1;
                        pEnsureEllipse.BorderWidth = 1;
                        pEnsureEllipse.Radius = 179;
                        // Border and fill share one colour, so the 1-pixel border adds no visible
                        // outline.
                        pEnsureEllipse.BorderColor = new SUICOLOR((byte)32, (byte)31, (byte)43);
                        pEnsureEllipse.FillColor = new SUICOLOR((byte)32, (byte)31, (byte)43);
                        return true;
                    }
                }
            }

            SContent? m_pContent = null;
            /// <summary>
            /// Opacity percentage last passed to Opacity. It stays 0 until that call, which SIdle
            /// would render as 0.0.
            /// </summary>
            byte m_Opacity = 0;

            protected override bool OnCreate()
            {

                m_pContent = Window.CreateObject<SContent>(SContent.ID);
                if (m_pContent == null)
                {
                    QEDebug.Log.Error("Failed to create primary menu background content.");
                    return false;
                }
                return true;
            }

            protected override void OnDestroy()
            {
                if (m_pContent != null)
                {
                    Window.DestroyObject(m_pContent);
                }
            }

            /// <summary>
            /// Stores the percentage and re-enters SIdle, which rebuilds the stylist with the new
            /// value.
            /// </summary>
            public void Opacity(byte opacity)
            {
                m_Opacity = opacity;
                Enter(SIdle.ID);
            }

            /// <summary>
            /// Shows the disc content through an opacity stylist. For example, Opacity(40) gives 40
            /// / 100 = 0.4.
            /// </summary>
            class SIdle : SUIConstructState<SIdle, EmptyParam>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_pContent == null)
                    {
                        QEDebug.Log.Error("Failed to render primary menu background because content is unavailable.");
                        return false;
                    }
                    // The stylist needs the content's graph resource. If it is missing, the redraw
                    // fails and logs.
                    SUIGraphRes? pResource = Class.m_pContent.GetGraphResource();
                    if (pResource == null)
                    {
                        QEDebug.Log.Error("Failed to get primary menu background graph resource.");
                        return false;
                    }
                    var pOpacityStylist = AddOpacityStylist();
                    if (pOpacityStylist == null)
                    {
                        QEDebug.Log.Error("Failed to create primary menu background opacity stylist.");
                        return false;
                    }
                    pOpacityStylist.Resource = pResource;
                    pOpacityStylist.Opacity = (float)Class.m_Opacity / 100;
                    return true;
                }
            }
        }

        /// <summary>
        /// The sector ring. SContent combines a background of readiness-coloured sectors with an
        /// icon layer that also draws the selection outline. This class wraps that content with the
        /// 200 ms fade-in and fade-out and the empty SNone state.
        /// </summary>
        class SOuterRing : SUIClass<SOuterRing>
        {            
            /// <summary>
            /// Owns the ring's two sub-layers and routes each update to the ones that draw from it.
            /// Selection changes and alerts reach only the icon layer, while menu and readiness
            /// updates reach both.
            /// </summary>
            class SContent : SUIClass<SContent>
            {
                SOuterRingBackGround? m_pOuterRingBackGround = null;
                SOuterRingContent? m_pOuterRingContent = null;

                /// <summary>
                /// Creates the background before the icon layer. The SIdle below stacks their
                /// locators in the same order.
                /// </summary>
                protected override bool OnCreate()
                {
                    m_pOuterRingBackGround = Window.CreateObject<SOuterRingBackGround>(SOuterRingBackGround.ID);
                    if (m_pOuterRingBackGround == null)
                    {
                        QEDebug.Log.Error("Failed to create primary menu outer ring background.");
                        return false;
                    }
                    m_pOuterRingContent = Window.CreateObject<SOuterRingContent>(SOuterRingContent.ID);
                    if (m_pOuterRingContent == null)
                    {
                        QEDebug.Log.Error("Failed to create primary menu outer ring content.");
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Destroys the icon layer first and the background second, the reverse of
                /// creation.
                /// </summary>
                protected override void OnDestroy()
                {
                    if (m_pOuterRingContent != null)
                    {
                        Window.DestroyObject(m_pOuterRingContent);
                    }

                    if (m_pOuterRingBackGround != null)
                    {
                        Window.DestroyObject(m_pOuterRingBackGround);
                    }
                }

                /// <summary>
                /// Only the sector background is dimmed; icons and the selection outline keep their
                /// own opacity.
                /// </summary>
                public void Opacity(byte opacity)
                {
                    if (m_pOuterRingBackGround == null)
                    {
                        return;
                    }
                    m_pOuterRingBackGround.Opacity(opacity);
                }

                public void UpdateMenuInfo(in MENU_INFO menuInfo)
                {
                    // Both sub-layers must exist, or neither receives the menu. This keeps the
                    // sector positions and icon positions built from the same list.
                    if (m_pOuterRingBackGround != null &&
                        m_pOuterRingContent != null)
                    {
                        m_pOuterRingBackGround.UpdateMenuInfo(menuInfo);
                        m_pOuterRingContent.UpdateMenuInfo(menuInfo);
                    }
                }

                /// <summary>
                /// The background sectors depend only on readiness, not on selection, so a
                /// selection change goes to the icon layer alone.
                /// </summary>
                public void UpdateItemIndex(int index)
                {
                    if (m_pOuterRingContent == null)
                    {
                        return;
                    }
                    m_pOuterRingContent.UpdateItemIndex(index);
                }

                public void UpdateProductsState(in BS_PROVIDERS value)
                {
                    if (m_pOuterRingBackGround != null &&
                       m_pOuterRingContent != null)
                    {
                        m_pOuterRingBackGround.UpdateProductsState(value);
                        m_pOuterRingContent.UpdateProductsState(value);
                    }
                }

                public void UpdateProductState(FRBSControlFeature.BSControlProviderType type, bool bReady)
                {
                    if (m_pOuterRingBackGround != null &&
                       m_pOuterRingContent != null)
                    {
                        m_pOuterRingBackGround.UpdateProductState(type, bReady);
                        m_pOuterRingContent.UpdateProductState(type, bReady);
                    }
                }

                public void UpdateFeatureState(FRBSControlFeature.BSControlProviderType type, in FEATURE_STATE value)
                {
                    if (m_pOuterRingBackGround != null &&
                       m_pOuterRingContent != null)
                    {
                        m_pOuterRingBackGround.UpdateFeatureState(type, value);
                        m_pOuterRingContent.UpdateFeatureState(type, value);
                    }
                }

                /// <summary>
                /// Alerts are drawn only by the icon layer; the sector background is left as it is.
                /// </summary>
                public void TriggerAlert()
                {
                    if (m_pOuterRingContent == null)
                    {
                        return;
                    }

                    m_pOuterRingContent.TriggerAlert();
                }

                /// <summary>
                /// Draws one black annular sector per feature between radii 104 and 178. A sector
                /// is outlined in red when its provider or its feature state is not ready and in a
                /// dark tone otherwise. The result is shown through an opacity stylist.
                /// </summary>
                class SOuterRingBackGround : SUIClass<SOuterRingBackGround>
                {
                    class SContent : SUIClass<SContent>
                    {
                        /// <summary>
                        /// This layer's own readiness table, filled by the three update methods
                        /// below. Every change re-enters SIdle, which rebuilds all sectors.
                        /// </summary>
                        readonly Dictionary<FRBSControlFeature.BSControlProviderType, PRODUCT_STATE_INFO> m_ProductStates = new();
                        /// <summary>
                        /// Menu whose feature order decides where each sector sits. SIdle draws
                        /// nothing while its Features is null or empty.
                        /// </summary>
                        MENU_INFO m_MenuInfo;

                        /// <summary>
                        /// Replaces the menu and redraws. The SelectedIndex inside it is not used
                        /// by this layer.
                        /// </summary>
                        public void UpdateMenuInfo(in MENU_INFO menuInfo)
                        {
                            m_MenuInfo = menuInfo;
                            Enter(SIdle.ID);
                        }

                        /// <summary>
                        /// Rebuilds the table from scratch with an empty feature list per provider,
                        /// so feature states recorded before this call are dropped until they are
                        /// sent again.
                        /// </summary>
                        public void UpdateProductsState(in BS_PROVIDERS value)
                        {
                            m_ProductStates.Clear();
                            for (int i = 0; i < value.Providers.Count; i++)
                            {
                                // Reads Providers pair by pair by position; each pair is a
                                // provider type and its online flag.
                                KeyValuePair<FRBSControlFeature.BSControlProviderType, bool> pair = value.Providers.ElementAt(i);
                                m_ProductStates.Add(pair.Key, new PRODUCT_STATE_INFO
                                {
                                    bReady = pair.Value,
                                    Features = new(),
                                });
                                QEDebug.Log.Info($"ProviderType: {pair.Key}, IsReady: {pair.Value}");
                            }
                            Enter(SIdle.ID);
                        }

                        /// <summary>
                        /// Upserts the online flag. An existing entry keeps its feature list and
                        /// only bReady changes; a new entry starts with an empty list.
                        /// </summary>
                        public void UpdateProductState(FRBSControlFeature.BSControlProviderType type, bool bReady)
                        {
                            if (m_ProductStates.TryGetValue(type, out var value))
                            {
                                value.bReady = bReady;
                                // Written back because value is a copy of the stored struct.
                                m_ProductStates[type] = value;
                            }
                            else
                            {
                                m_ProductStates.Add(type, new PRODUCT_STATE_INFO
                                {
                                    bReady = bReady,
                                    Features = new(),
                                });
                            }
                            QEDebug.Log.Info($"ProviderType: {type}, IsReady: {bReady}");
                            Enter(SIdle.ID);
                        }

                        /// <summary>
                        /// Upserts one FEATURE_STATE under its provider, keyed by the Feature
                        /// field, so a feature appears at most once in a provider's list. An
                        /// unknown provider is first added with bReady false, so its sectors stay
                        /// red until a readiness update arrives.
                        /// </summary>
                        public void UpdateFeatureState(FRBSControlFeature.BSControlProviderType type, in FEATURE_STATE value)
                        {
                            if (!m_ProductStates.TryGetValue(type, out var productState))
                            {
                                QEDebug.Log.Warning($"ProviderType: {type} is not found when updating feature state!");

                                productState = new PRODUCT_STATE_INFO
                                {
                                    bReady = false,
                                    Features = new(),
                                };
                                m_ProductStates.Add(type, productState);
                            }
                            // Makes sure there is a list before it is searched.
                            productState.Features ??= new();
                            int index = -1;
                            // Linear search on Feature only; the provider is already fixed by the
                            // dictionary key.
                            for (int i = 0; i < productState.Features.Count; i++)
                            {
                                if (productState.Features[i].Feature == value.Feature)
                                {
                                    index = i;
                                    break;
                                }
                            }
                            if (index >= 0)
                            {
                                // An existing state for this feature is overwritten, and a new
                                // feature is appended below.
                                productState.Features[index] = value;
                            }
                            else
                            {
                                productState.Features.Add(value);
                            }
                            // productState is a copy of the stored struct, so a list assigned by
                            // ??= above reaches the dictionary only through this write.
                            m_ProductStates[type] = productState;
                            QEDebug.Log.Info($"ProviderType: {type}, Feature: {value.Feature}, IsReady: {value.Ready}");
                            Enter(SIdle.ID);
                        }

                        /// <summary>
                        /// Lays out n sectors evenly around (180,180). Each takes 360/n degrees
                        /// minus a gap whose chord is 9 pixels at that radius. Sector i is centred
                        /// on 270 + i*360/n degrees, because each step adds width plus gap, which
                        /// is exactly 360/n.
                        /// </summary>
                        class SIdle : SUIConstructState<SIdle, EmptyParam>
                        {
                            protected override bool OnEnter(in EmptyParam? pParam)
                            {
                                // Returning true with nothing added leaves this layer empty
                                // instead of failing when no menu is set.
                                if (Class.m_MenuInfo.Features == null)
                                {
                                    return true;
                                }
                                int sumCount = Class.m_MenuInfo.Features.Count();
                                if (sumCount <= 0)
                                {
                                    return true;
                                }

                                // Radii of the ring's outer and inner edges. The arcs below use X
                                // = 180 - radius and a square of side 2*radius, so they share the
                                // (180,180) centre.
                                float outerRadius = 178.0f;
                                float innerRadius = 104.0f;
                                // 间隔弦长 9px 对应的扇角：2*arcsin(弦长/(2*R))
                                float innerGapAngle = 2f * (float)Math.Asin(9f / (2f * innerRadius)) * 180f / MathF.PI;
                                // Worked values: the inner gap is 2*asin(9/208) ≈ 4.96 degrees and
                                // the outer gap is 2*asin(9/356) ≈ 2.90 degrees. A larger angle at
                                // the smaller radius keeps the gap the same 9 pixels wide at both
                                // edges.
                                float outerGapAngle = 2f * (float)Math.Asin(9f / (2f * outerRadius)) * 180f / MathF.PI;
                                // The larger gap decides the limit. With 4.96 degrees, 72 features
                                // use about 357 degrees of gaps and pass, while 73 need about 362
                                // degrees and the whole layer fails to draw.
                                if (sumCount * Math.Max(innerGapAngle, outerGapAngle) >= 360f)
                                {
                                    QEDebug.Log.Error("Primary menu outer ring background arc layout is invalid.");
                                    return false;
                                }

                                // 计算每个扇形的实际角度宽度
                                float outerArcWidth = (360.0f - sumCount * outerGapAngle) / sumCount;
                                // Example with 4 features: the outer width is (360 - 4*2.90)/4 ≈
                                // 87.10 degrees and the inner width is (360 - 4*4.96)/4 ≈ 85.04
                                // degrees. At both radii, width plus gap is 90 degrees.
                                float innerArcWidth = (360.0f - sumCount * innerGapAngle) / sumCount;

                                float outerArcAngleOffset = 270 - outerArcWidth / 2;
                                // Starting half a width before 270 centres sector 0 on 270
                                // degrees. With 4 features, the inner start is about 227.48
                                // degrees and the outer about 226.45 degrees.
                                float innerArcAngleOffset = 270 - innerArcWidth / 2;

                                int index = 0;
                                // Sectors follow the order of Features, and index advances once
                                // per feature, so sector i belongs to list entry i.
                                foreach (var info in Class.m_MenuInfo.Features)
                                {
                                    bool bReady = false;
                                    bool bCommunicationReady = false;
                                    // A provider missing from the table leaves both flags false,
                                    // so its sector is outlined red and a warning is logged.
                                    if (Class.m_ProductStates.TryGetValue(info.ProviderType, out var value))
                                    {
                                        bReady = value.bReady;
                                        // 未找到对应功能状态时视为通信正常，避免误判为 red。
                                        int featureIndex = value.Features?.FindIndex(feature => feature.Feature == info.Feature) ?? -1;
                                        // Ready is turned into a flag through BYTE.Convert. A null
                                        // feature list gives -1 here and so counts as
                                        // communication ready, the same as a missing entry.
                                        bCommunicationReady = featureIndex < 0 || BYTE.Convert(value.Features[featureIndex].Ready);
                                    }
                                    else
                                    {
                                        QEDebug.Log.Warning($"ProviderType: {info.ProviderType} is not supported!");
                                    }

                                    // Start of sector i on the inner edge. Since width plus gap is
                                    // 360/n, sector 1 of 4 starts at 227.48 + 90 = 317.48 degrees.
                                    float innerStartAngle = innerArcAngleOffset + index * (innerArcWidth + innerGapAngle);
                                    SUIArc? pInnerArc = AddArc();
                                    if (pInnerArc == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu outer ring background inner arc.");
                                        return false;
                                    }
                                    pInnerArc.Enable = false;
                                    // X and Y are the top-left of the circle's bounding square:
                                    // 180 - 104 = 76, with a 208-pixel square.
                                    pInnerArc.X = 180 - innerRadius;
                                    pInnerArc.Y = 180 - innerRadius;
                                    pInnerArc.Width = innerRadius * 2;
                                    pInnerArc.Height = innerRadius * 2;
                                    pInnerArc.StartAngle = innerStartAngle;
                                    pInnerArc.SweepAngle = innerArcWidth;

                                    // The outer arc starts at the sector's far end and sweeps
                                    // backwards, using the negative sweep set below. The outer arc
                                    // and then the inner arc therefore trace the sector outline in
                                    // one direction instead of crossing.
                                    float outerStartAngle = outerArcAngleOffset + index * (outerArcWidth + outerGapAngle) + outerArcWidth;
                                    SUIArc? pOuterArc = AddArc();
                                    if (pOuterArc == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu outer ring background outer arc.");
                                        return false;
                                    }
                                    pOuterArc.Enable = false;
                                    // The outer edge's square starts at 180 - 178 = 2 and is 356
                                    // pixels across.
                                    pOuterArc.X = 180 - outerRadius;
                                    pOuterArc.Y = 180 - outerRadius;
                                    pOuterArc.Width = outerRadius * 2;
                                    pOuterArc.Height = outerRadius * 2;
                                    pOuterArc.StartAngle = outerStartAngle;
                                    pOuterArc.SweepAngle = -outerArcWidth;

                                    SUIPath? pPath = AddPath();
                                    if (pPath == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu outer ring background path.");
                                        return false;
                                    }
                                    // Outer arc first, then inner arc, matching the reversed sweep
                                    // described above.
                                    pPath.AddElement(pOuterArc);
                                    pPath.AddElement(pInnerArc);
                                    // Miter joins keep sharp corners where the path turns from one
                                    // arc to the other.
                                    pPath.LineJoin = LineJoin.QESUI_LJ_MITER;
                                    pPath.BorderWidth = 2;
                                    // Red (136,0,49) when either the product or this feature is
                                    // not ready, otherwise (39,38,53). The black fill makes each
                                    // sector a dark tile.
                                    pPath.BorderColor = (!bReady || !bCommunicationReady)
                                        ? new SUICOLOR(136, 0, 49)
                                        : new SUICOLOR(39, 38, 53);
                                    pPath.FillColor = new SUICOLOR(0, 0, 0);

                                    index++;
                                }
                                return true;
                            }
                        }
                    }

                    SContent? m_pContent = null;
                    /// <summary>
                    /// Percentage used by the stylist in SIdle; it is 0 until Opacity is called.
                    /// </summary>
                    byte m_Opacity = 0;

                    protected override bool OnCreate()
                    {
                        m_pContent = Window.CreateObject<SContent>(SContent.ID);
                        if (m_pContent == null)
                        {
                            QEDebug.Log.Error("Failed to create primary menu outer ring background content.");
                            return false;
                        }
                        return true;
                    }

                    protected override void OnDestroy()
                    {
                        if (m_pContent != null)
                        {
                            Window.DestroyObject(m_pContent);
                        }
                    }

                    /// <summary>
                    /// Stores the percentage and rebuilds the stylist by re-entering SIdle.
                    /// </summary>
                    public void Opacity(byte opacity)
                    {   
                        m_Opacity = opacity;
                        Enter(SIdle.ID);
                    }

                    /// <summary>
                    /// This and the next three methods forward to the sector content and do nothing
                    /// if it was not created.
                    /// </summary>
                    public void UpdateMenuInfo(in MENU_INFO menuInfo)
                    {
                        if (m_pContent == null)
                        {
                            return;
                        }
                        m_pContent.UpdateMenuInfo(menuInfo);
                    }

                    public void UpdateProductsState(in BS_PROVIDERS value)
                    {
                        if (m_pContent == null)
                        {
                            return;
                        }
                        m_pContent.UpdateProductsState(value);
                    }

                    public void UpdateProductState(FRBSControlFeature.BSControlProviderType type, bool bReady)
                    {
                        if (m_pContent == null)
                        {
                            return;
                        }
                        m_pContent.UpdateProductState(type, bReady);
                    }

                    public void UpdateFeatureState(FRBSControlFeature.BSControlProviderType type, in FEATURE_STATE value)
                    {
                        if (m_pContent == null)
                        {
                            return;
                        }
                        m_pContent.UpdateFeatureState(type, value);
                    }

                    /// <summary>
                    /// Shows the sector content through an opacity stylist. Opacity(75) becomes
                    /// 0.75.
                    /// </summary>
                    class SIdle : SUIConstructState<SIdle, EmptyParam>
                    {
                        protected override bool OnEnter(in EmptyParam? pParam)
                        {
                            if (Class.m_pContent == null)
                            {
                                QEDebug.Log.Error("Failed to render primary menu outer ring background because content is unavailable.");
                                return false;
                            }
                            SUIGraphRes? pResource = Class.m_pContent.GetGraphResource();
                            if (pResource == null)
                            {
                                QEDebug.Log.Error("Failed to get primary menu outer ring background graph resource.");
                                return false;
                            }
                            var pOpacityStylist = AddOpacityStylist();
                            if (pOpacityStylist == null)
                            {
                                QEDebug.Log.Error("Failed to create primary menu outer ring background opacity stylist.");
                                return false;
                            }
                            pOpacityStylist.Resource = pResource;
                            pOpacityStylist.Opacity = (float)Class.m_Opacity / 100;
                            return true;
                        }
                    }
                }

                /// <summary>
                /// Top layer of the ring: one icon per feature around the ring, plus a purple
                /// outline on the selected sector. SIdle draws the steady picture. SExcessiveState
                /// cross-fades the outline from the old selection to the new one over 250 ms, and
                /// SAlertState flashes the selected sector red for 600 ms. Both timed states
                /// re-enter SIdle when their timer or path animation completes.
                /// </summary>
                class SOuterRingContent : SUIClass<SOuterRingContent>
                {
                    /// <summary>
                    /// Separate readiness table, kept in step with the other layers by the same
                    /// update calls.
                    /// </summary>
                    readonly Dictionary<FRBSControlFeature.BSControlProviderType, PRODUCT_STATE_INFO> m_ProductStates = new();
                    /// <summary>
                    /// Stored menu. Its SelectedIndex marks the outlined sector and is moved to a
                    /// new position by SExcessiveState, not by UpdateItemIndex.
                    /// </summary>
                    MENU_INFO m_MenuInfo;

                    /// <summary>
                    /// Carries the target position into SExcessiveState, which still reads the old
                    /// position from m_MenuInfo so it can fade that outline out.
                    /// </summary>
                    struct ExcessiveParam
                    {
                        public int SelectedIndex; // 要切换的图标位置索引
                    }

                    /// <summary>
                    /// Replaces the menu, including its selection, and redraws without a
                    /// transition. The Trace line reports the selection and the feature count,
                    /// using 0 for a null list.
                    /// </summary>
                    public void UpdateMenuInfo(in MENU_INFO menuInfo)
                    {
                        m_MenuInfo = menuInfo;
                        System.Diagnostics.Trace.WriteLine($"[PrimaryMenu] UpdateMenuInfo: SelectedIndex={menuInfo.SelectedIndex}, FeaturesCount={menuInfo.Features?.Count ?? 0}");
                        Enter(SIdle.ID);
                    }

                    /// <summary>
                    /// Starts the 250 ms transition only when the position changes; an equal
                    /// position leaves the picture as it is. A second call during a transition
                    /// compares against the already-updated selection, because SExcessiveState
                    /// writes it when it is entered.
                    /// </summary>
                    public void UpdateItemIndex(int index)
                    {
                        if (m_MenuInfo.SelectedIndex != index)
                        {
                            Enter(SExcessiveState.ID, new ExcessiveParam()
                            {
                                SelectedIndex = index,
                            });
                        }
                    }

                    /// <summary>
                    /// Same rebuild as in the sector background: all providers are replaced,
                    /// earlier feature states are dropped, and the icons are redrawn.
                    /// </summary>
                    public void UpdateProductsState(in BS_PROVIDERS value)
                    {
                        m_ProductStates.Clear();
                        for (int i = 0; i < value.Providers.Count; i++)
                        {
                            KeyValuePair<FRBSControlFeature.BSControlProviderType, bool> pair = value.Providers.ElementAt(i);
                            m_ProductStates.Add(pair.Key, new PRODUCT_STATE_INFO
                            {
                                bReady = pair.Value,
                                Features = new(),
                            });
                            QEDebug.Log.Info($"ProviderType: {pair.Key}, IsReady: {pair.Value}");
                        }
                        Enter(SIdle.ID);
                    }

                    /// <summary>
                    /// Upserts the provider's online flag, keeping its recorded feature states, and
                    /// redraws the icons.
                    /// </summary>
                    public void UpdateProductState(FRBSControlFeature.BSControlProviderType type, bool bReady)
                    {
                        if (m_ProductStates.TryGetValue(type, out var value))
                        {
                            value.bReady = bReady;
                            // Written back because value is a copy of the stored struct.
                            m_ProductStates[type] = value;
                        }
                        else
                        {
                            m_ProductStates.Add(type, new PRODUCT_STATE_INFO
                            {
                                bReady = bReady,
                                Features = new(),
                            });
                        }
                        QEDebug.Log.Info($"ProviderType: {type}, IsReady: {bReady}");
                        Enter(SIdle.ID);
                    }

                    /// <summary>
                    /// Same upsert-by-Feature as in the sector background. An unseen provider is
                    /// added as offline, so its icons show red.
                    /// </summary>
                    public void UpdateFeatureState(FRBSControlFeature.BSControlProviderType type, in FEATURE_STATE value)
                    {
                        if (!m_ProductStates.TryGetValue(type, out var productState))
                        {
                            QEDebug.Log.Warning($"ProviderType: {type} is not found when updating feature state!");

                            productState = new PRODUCT_STATE_INFO
                            {
                                bReady = false,
                                Features = new(),
                            };
                            m_ProductStates.Add(type, productState);
                        }
                        productState.Features ??= new();
                        int index = -1;
                        for (int i = 0; i < productState.Features.Count; i++)
                        {
                            if (productState.Features[i].Feature == value.Feature)
                            {
                                index = i;
                                break;
                            }
                        }
                        if (index >= 0)
                        {
                            productState.Features[index] = value;
                        }
                        else
                        {
                            productState.Features.Add(value);
                        }
                        // Writes the copy back so a list assigned by ??= is kept.
                        m_ProductStates[type] = productState;
                        QEDebug.Log.Info($"ProviderType: {type}, Feature: {value.Feature}, IsReady: {value.Ready}");
                        Enter(SIdle.ID);
                    }

                    /// <summary>
                    /// Enters SAlertState, which flashes the selected sector and then re-enters
                    /// SIdle.
                    /// </summary>
                    public void TriggerAlert()
                    {
                        Enter(SAlertState.ID);
                    }

                    /// <summary>
                    /// Redraws every icon, plus the outline of the selected sector, from the stored
                    /// menu and readiness table. The sector geometry repeats the background
                    /// layer's, so the outline lines up with the sector underneath.
                    /// </summary>
                    class SIdle : SUIConstructState<SIdle, EmptyParam>
                    {
                        protected override bool OnEnter(in EmptyParam? pParam)
                        {
                            if (Class.m_MenuInfo.Features == null)
                            {
                                return true;
                            }
                            int sumCount = Class.m_MenuInfo.Features.Count();
                            if (sumCount <= 0)
                            {
                                return true;
                            }

                            float outerRadius = 178.0f;
                            float innerRadius = 104.0f;
                            // 间隔弦长 9px 对应的扇角：2*arcsin(弦长/(2*R))
                            float innerGapAngle = 2f * (float)Math.Asin(9f / (2f * innerRadius)) * 180f / MathF.PI;
                            float outerGapAngle = 2f * (float)Math.Asin(9f / (2f * outerRadius)) * 180f / MathF.PI;
                            if (sumCount * Math.Max(innerGapAngle, outerGapAngle) >= 360f)
                            {
                                QEDebug.Log.Error("Primary menu outer ring content arc layout is invalid.");
                                return false;
                            }

                            // 计算每个扇形的实际角度宽度
                            float outerArcWidth = (360.0f - sumCount * outerGapAngle) / sumCount;
                            float innerArcWidth = (360.0f - sumCount * innerGapAngle) / sumCount;

                            float outerArcAngleOffset = 270 - outerArcWidth / 2;
                            float innerArcAngleOffset = 270 - innerArcWidth / 2;

                            int index = 0;
                            // 图标中心位于内外环之间
                            float iconTop = 180 - outerRadius + (outerRadius - innerRadius) / 2;
                            // Icons sit on a circle between the two edges: iconTop = 180 - 178 +
                            // 74/2 = 39, so each icon is 141 pixels from the centre, midway
                            // between radii 104 and 178.
                            foreach (var info in Class.m_MenuInfo.Features)
                            {
                                bool bReady = false;
                                bool bCommunicationReady = false;
                                if (Class.m_ProductStates.TryGetValue(info.ProviderType, out var value))
                                {
                                    bReady = value.bReady;
                                    // 未找到对应功能状态时视为通信正常，避免误判为 red。
                                    int featureIndex = value.Features?.FindIndex(feature => feature.Feature == info.Feature) ?? -1;
                                    bCommunicationReady = featureIndex < 0 || BYTE.Convert(value.Features[featureIndex].Ready);
                                }
                                else
                                {
                                    QEDebug.Log.Warning($"ProviderType: {info.ProviderType} is not supported!");
                                }

                                // A non-empty CustomIcon decides the layout even when the red icon
                                // replaces the custom image: the image still gets the 48-pixel
                                // base width and the rounded frame.
                                bool hasCustomIcon = info.CustomIcon != null && info.CustomIcon != "";
                                bool isSelected = index == Class.m_MenuInfo.SelectedIndex;
                                string icon = string.Empty;
                                byte opacity = 100;
                                // Icon rules. An unselected ready item shows its custom icon at
                                // 50% or the gray icon at 100%. A selected ready item shows its
                                // custom icon or the white icon at 100%. Any item whose product or
                                // feature is not ready shows the red icon, at 60% when unselected
                                // and 100% when selected.
                                if (!isSelected)
                                {
                                    if (bReady && bCommunicationReady)
                                    {
                                        if (hasCustomIcon && info.CustomIcon != null)
                                        {
                                            icon = info.CustomIcon;
                                            opacity = 50;
                                        }
                                        else
                                        {
                                            // Built-in icons are file names combined under the res
                                            // folder, while custom icons are used as the path
                                            // given.
                                            icon = System.IO.Path.Combine("res", info.FeatureGrayIcon);
                                        }
                                    }
                                    else
                                    {
                                        icon = System.IO.Path.Combine("res", info.FeatureRedIcon);
                                        opacity = 60;
                                    }
                                }
                                else
                                {
                                    if (bReady && bCommunicationReady)
                                    {
                                        if (hasCustomIcon && info.CustomIcon != null)
                                        {
                                            icon = info.CustomIcon;
                                            opacity = 100;
                                        }
                                        else
                                        {
                                            icon = System.IO.Path.Combine("res", info.FeatureWhiteIcon);
                                        }
                                    }
                                    else
                                    {
                                        icon = System.IO.Path.Combine("res", info.FeatureRedIcon);
                                        opacity = 100;
                                    }

                                    // Only the selected sector gets an outline. It is built from
                                    // the same arcs as the background sector at this index.
                                    float innerStartAngle = innerArcAngleOffset + index * (innerArcWidth + innerGapAngle);
                                    SUIArc? pInnerArc = AddArc();
                                    if (pInnerArc == null)
                                    {
                                        QEDebug.Log.Error("Failed to create selected primary menu outer ring inner arc.");
                                        return false;
                                    }
                                    pInnerArc.Enable = false;
                                    pInnerArc.X = 180 - innerRadius;
                                    pInnerArc.Y = 180 - innerRadius;
                                    pInnerArc.Width = innerRadius * 2;
                                    pInnerArc.Height = innerRadius * 2;
                                    pInnerArc.StartAngle = innerStartAngle;
                                    pInnerArc.SweepAngle = innerArcWidth;

                                    float outerStartAngle = outerArcAngleOffset + index * (outerArcWidth + outerGapAngle) + outerArcWidth;
                                    SUIArc? pOuterArc = AddArc();
                                    if (pOuterArc == null)
                                    {
                                        QEDebug.Log.Error("Failed to create selected primary menu outer ring outer arc.");
                                        return false;
                                    }
                                    pOuterArc.Enable = false;
                                    pOuterArc.X = 180 - outerRadius;
                                    pOuterArc.Y = 180 - outerRadius;
                                    pOuterArc.Width = outerRadius * 2;
                                    pOuterArc.Height = outerRadius * 2;
                                    pOuterArc.StartAngle = outerStartAngle;
                                    pOuterArc.SweepAngle = -outerArcWidth;

                                    SUIPath? pPath = AddPath();
                                    if (pPath == null)
                                    {
                                        QEDebug.Log.Error("Failed to create selected primary menu outer ring path.");
                                        return false;
                                    }
                                    pPath.AddElement(pOuterArc);
                                    pPath.AddElement(pInnerArc);
                                    pPath.LineJoin = LineJoin.QESUI_LJ_MITER;
                                    pPath.BorderWidth = 2;
                                    // The purple border marks the selection. The all-zero
                                    // four-value fill is the transparent colour the alert flash
                                    // also returns to, so the dark sector below stays visible.
                                    pPath.BorderColor = new SUICOLOR(136, 98, 255);
                                    pPath.FillColor = new SUICOLOR(0, 0, 0, 0);
                                }

                                // Icon i sits i*360/n degrees round from icon 0. With offset -141,
                                // icon 0 lands at (180, 39), directly above the centre, and with 4
                                // items icon 1 lands at (321, 180).
                                float angle = index * (360.0f / sumCount) * MathF.PI / 180;
                                float cos = (float)Math.Cos(angle);
                                float sin = (float)Math.Sin(angle);
                                float offset = iconTop - 180;
                                float iconX = 180 - offset * sin;
                                float iconY = 180 + offset * cos;

                                QEDebug.QE.Verify(icon != null);
                                SImage.ImageValueParam imageParam = new SImage.ImageValueParam();
                                imageParam.Image = icon;
                                imageParam.Opacity = opacity;
                                // Custom images are positioned by their own X and Y and a 48-pixel
                                // base width. Built-in images are placed by the locator further
                                // down.
                                if (hasCustomIcon)
                                {
                                    imageParam.BaseWidth = 48;
                                    imageParam.X = iconX;
                                    imageParam.Y = iconY;
                                }
                                // The image is created as a child object so that its graph
                                // resource can be handed to a path view or a locator below.
                                SImage? pImage = this.AddObject<SImage, SImage.ImageValueParam>(SImage.ID, imageParam);
                                if (pImage == null)
                                {
                                    QEDebug.Log.Error("Failed to create primary menu outer ring feature image object.");
                                    return false;
                                }

                                if (hasCustomIcon)
                                {
                                    // A custom icon is shown through a path view over a 48x48
                                    // rounded rectangle. The rectangle's border is purple when the
                                    // item is selected and gray otherwise.
                                    SUIPathView? pPathView = AddPathView();
                                    if (pPathView == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu custom icon path view.");
                                        return false;
                                    }
                                    SUIRoundRect? pRoundRect = AddRoundRect();
                                    if (pRoundRect == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu custom icon border.");
                                        return false;
                                    }
                                    // Centres the 48x48 frame on the icon point: its top-left
                                    // corner is 24 pixels left of and above that point, and its
                                    // corners have radius 8.
                                    pRoundRect.X = iconX - 24;
                                    pRoundRect.Y = iconY - 24;
                                    pRoundRect.Width = 48;
                                    pRoundRect.Height = 48;
                                    pRoundRect.FillColor = new SUICOLOR(0, 0, 0, 0);
                                    pRoundRect.Enable = false;
                                    pRoundRect.BorderWidth = 2;
                                    pRoundRect.CornerRadius = 8;
                                    pRoundRect.BorderColor = isSelected
                                        ? new SUICOLOR(136, 98, 255)
                                        : new SUICOLOR(56, 55, 77);
                                    // The path view pairs the image's graph resource with the
                                    // rounded rectangle as its path element.
                                    pPathView.Resource = pImage.GetGraphResource();
                                    pPathView.PathElement = pRoundRect;
                                }
                                else
                                {
                                    // Built-in icons are placed at the computed point by a plain
                                    // locator.
                                    SUILocator? pIconLocator = AddLocator();
                                    if (pIconLocator == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu outer ring icon locator.");
                                        return false;
                                    }
                                    pIconLocator.X = iconX;
                                    pIconLocator.Y = iconY;
                                    pIconLocator.Resource = pImage.GetGraphResource();
                                }

                                // Advances with each feature, so icon positions follow list order
                                // like the sectors.
                                index++;
                            }
                            return true;
                        }
                    }

                    /// <summary>
                    /// Transition state shown for 250 ms. Both the old and the new selected sector
                    /// get an outline: the purple border fades out on the old one and in on the new
                    /// one. Icons switch at once to their final unselected or selected look. A
                    /// timer then re-enters SIdle.
                    /// </summary>
                    class SExcessiveState : SUIState<SExcessiveState, ExcessiveParam>
                    {
                        const int DURATION = 250;

                        protected override bool OnEnter(in ExcessiveParam? pParam)
                        {
                            // Without a menu or a target position there is nothing to animate, so
                            // the state returns without drawing or binding a timer.
                            if (Class.m_MenuInfo.Features == null || !pParam.HasValue)
                            {
                                return true;
                            }
                            int sumCount = Class.m_MenuInfo.Features.Count();
                            if (sumCount <= 0)
                            {
                                return true;
                            }
                            // Returns to SIdle after the same 250 ms the outline animations run
                            // for.
                            BindTimer(DURATION, () =>
                            {
                                Enter(SIdle.ID);
                            }, false);

                            // Same geometry as SIdle, so the fading outlines match the steady ones
                            // exactly.
                            float outerRadius = 178.0f;
                            float innerRadius = 104.0f;
                            // 间隔弦长 9px 对应的扇角：2*arcsin(弦长/(2*R))
                            float innerGapAngle = 2f * (float)Math.Asin(9f / (2f * innerRadius)) * 180f / MathF.PI;
                            float outerGapAngle = 2f * (float)Math.Asin(9f / (2f * outerRadius)) * 180f / MathF.PI;
                            if (sumCount * Math.Max(innerGapAngle, outerGapAngle) >= 360f)
                            {
                                QEDebug.Log.Error("Primary menu outer ring transition arc layout is invalid.");
                                return false;
                            }

                            // 计算每个扇形的实际角度宽度
                            float outerArcWidth = (360.0f - sumCount * outerGapAngle) / sumCount;
                            float innerArcWidth = (360.0f - sumCount * innerGapAngle) / sumCount;

                            float outerArcAngleOffset = 270 - outerArcWidth / 2;
                            float innerArcAngleOffset = 270 - innerArcWidth / 2;

                            int index = 0;
                            // 图标中心位于内外环之间
                            float iconTop = 180 - outerRadius + (outerRadius - innerRadius) / 2;
                            foreach (var info in Class.m_MenuInfo.Features)
                            {
                                bool hasCustomIcon = info.CustomIcon != null && info.CustomIcon != "";
                                string icon = string.Empty;
                                byte opacity = 100;
                                bool bReady = false;
                                bool bCommunicationReady = false;
                                if (Class.m_ProductStates.TryGetValue(info.ProviderType, out var value))
                                {
                                    bReady = value.bReady;
                                    // 未找到对应功能状态时视为通信正常，避免误判为 red。
                                    int featureIndex = value.Features?.FindIndex(feature => feature.Feature == info.Feature) ?? -1;
                                    bCommunicationReady = featureIndex < 0 || BYTE.Convert(value.Features[featureIndex].Ready);
                                }
                                else
                                {
                                    QEDebug.Log.Warning($"ProviderType: {info.ProviderType} is not supported!");
                                }

                                float angle = index * (360.0f / sumCount) * MathF.PI / 180;
                                float cos = (float)Math.Cos(angle);
                                float sin = (float)Math.Sin(angle);
                                float offset = iconTop - 180;
                                float iconX = 180 - offset * sin;
                                float iconY = 180 + offset * cos;

                                SUIPathView? pPathView = null;
                                SUIRoundRect? pRoundRect = null;
                                // For a custom icon, the frame is created before the selection
                                // branch so that branch can choose its border colour.
                                if (hasCustomIcon)
                                {
                                    pPathView = AddPathView();
                                    if (pPathView == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu transition custom icon path view.");
                                        return false;
                                    }
                                    pRoundRect = AddRoundRect();
                                    if (pRoundRect == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu transition custom icon border.");
                                        return false;
                                    }
                                    pRoundRect.X = iconX - 24;
                                    pRoundRect.Y = iconY - 24;
                                    pRoundRect.Width = 48;
                                    pRoundRect.Height = 48;
                                    pRoundRect.FillColor = new SUICOLOR(0, 0, 0, 0);
                                    pRoundRect.Enable = false;
                                    pRoundRect.BorderWidth = 2;
                                    pRoundRect.CornerRadius = 8;
                                }

                                // Outlines are drawn for the old position, still held in
                                // m_MenuInfo.SelectedIndex, and for the new position from the
                                // parameter. Other sectors get no outline.
                                if (index == Class.m_MenuInfo.SelectedIndex || index == pParam.Value.SelectedIndex)
                                {
                                    float innerStartAngle = innerArcAngleOffset + index * (innerArcWidth + innerGapAngle);
                                    SUIArc? pInnerArc = AddArc();
                                    if (pInnerArc == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu transition inner arc.");
                                        return false;
                                    }
                                    pInnerArc.Enable = false;
                                    pInnerArc.X = 180 - innerRadius;
                                    pInnerArc.Y = 180 - innerRadius;
                                    pInnerArc.Width = innerRadius * 2;
                                    pInnerArc.Height = innerRadius * 2;
                                    pInnerArc.StartAngle = innerStartAngle;
                                    pInnerArc.SweepAngle = innerArcWidth;

                                    float outerStartAngle = outerArcAngleOffset + index * (outerArcWidth + outerGapAngle) + outerArcWidth;
                                    SUIArc? pOuterArc = AddArc();
                                    if (pOuterArc == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu transition outer arc.");
                                        return false;
                                    }
                                    pOuterArc.Enable = false;
                                    pOuterArc.X = 180 - outerRadius;
                                    pOuterArc.Y = 180 - outerRadius;
                                    pOuterArc.Width = outerRadius * 2;
                                    pOuterArc.Height = outerRadius * 2;
                                    pOuterArc.StartAngle = outerStartAngle;
                                    pOuterArc.SweepAngle = -outerArcWidth;

                                    // This path is animated over DURATION. Its border colour
                                    // binding is set below, depending on whether this is the old
                                    // or the new selection.
                                    SUIPath? pPath = AddPath(DURATION);
                                    if (pPath == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu transition highlight path.");
                                        return false;
                                    }
                                    pPath.AddElement(pOuterArc);
                                    pPath.AddElement(pInnerArc);
                                    pPath.LineJoin = LineJoin.QESUI_LJ_MITER;
                                    pPath.BorderWidth = 2;
                                    pPath.FillColor = new SUICOLOR(0, 0, 0, 0);

                                    if (index == Class.m_MenuInfo.SelectedIndex)
                                    {
                                        // 原选中项：高亮淡出
                                        if (bReady && bCommunicationReady)
                                        {
                                            // The old selection's icon takes the unselected look
                                            // at once. Only its outline animates, from purple to
                                            // the zero-led four-value form of the same colour,
                                            // with CubicInOut easing.
                                            if (hasCustomIcon)
                                            {
                                                QEDebug.QE.Verify(info.CustomIcon != null && info.CustomIcon != "" && pRoundRect != null);
                                                icon = info.CustomIcon;
                                                pRoundRect.BorderColor = new SUICOLOR(56, 55, 77);
                                                opacity = 50;
                                            }
                                            else
                                            {
                                                icon = System.IO.Path.Combine("res", info.FeatureGrayIcon);
                                            }
                                        }
                                        else
                                        {
                                            icon = System.IO.Path.Combine("res", info.FeatureRedIcon);
                                            opacity = 60;
                                        }
                                        pPath.BindBorderColor(new ANIMATION_COLOR(new SUICOLOR(136, 98, 255),
                                                                                  new SUICOLOR(0, 136, 98, 255),
                                                                                  SUIEasing.CubicInOut));
                                    }
                                    else
                                    {
                                        // 新选中项：高亮淡入
                                        if (bReady && bCommunicationReady)
                                        {
                                            if (hasCustomIcon)
                                            {
                                                QEDebug.QE.Verify(info.CustomIcon != null && info.CustomIcon != "" && pRoundRect != null);
                                                icon = info.CustomIcon;
                                                pRoundRect.BorderColor = new SUICOLOR(136, 98, 255);
                                                opacity = 100;
                                            }
                                            else
                                            {
                                                icon = System.IO.Path.Combine("res", info.FeatureWhiteIcon);
                                            }
                                        }
                                        else
                                        {
                                            icon = System.IO.Path.Combine("res", info.FeatureRedIcon);
                                            opacity = 100;
                                        }
                                        // Reverse of the old selection's animation. The new
                                        // selection's icon already shows the selected look, with a
                                        // purple frame for a custom icon.
                                        pPath.BindBorderColor(new ANIMATION_COLOR(new SUICOLOR(0, 136, 98, 255),
                                                                                  new SUICOLOR(136, 98, 255),
                                                                                  SUIEasing.CubicInOut));
                                    }
                                }
                                else if (bReady && bCommunicationReady)
                                {
                                    // Sectors not involved in the transition are drawn as in
                                    // SIdle's unselected case.
                                    if (hasCustomIcon)
                                    {
                                        QEDebug.QE.Verify(info.CustomIcon != null && info.CustomIcon != "" && pRoundRect != null);
                                        icon = info.CustomIcon;
                                        pRoundRect.BorderColor = new SUICOLOR(56, 55, 77);
                                        opacity = 50;
                                    }
                                    else
                                    {
                                        icon = System.IO.Path.Combine("res", info.FeatureGrayIcon);
                                    }
                                }
                                else
                                {
                                    icon = System.IO.Path.Combine("res", info.FeatureRedIcon);
                                    opacity = 60;
                                }

                                // Image, frame and locator handling from here on repeats SIdle,
                                // using the icon and opacity chosen above.
                                SImage.ImageValueParam imageParam = new SImage.ImageValueParam();
                                imageParam.Opacity = opacity;
                                imageParam.Image = icon;
                                if (hasCustomIcon)
                                {
                                    QEDebug.QE.Verify(info.CustomIcon != null && info.CustomIcon != "");
                                    imageParam.BaseWidth = 48;
                                    imageParam.X = iconX;
                                    imageParam.Y = iconY;
                                }
                                SImage? pImage = this.AddObject<SImage, SImage.ImageValueParam>(SImage.ID, imageParam);
                                if (pImage == null)
                                {
                                    QEDebug.Log.Error("Failed to create primary menu transition feature image object.");
                                    return false;
                                }

                                if (hasCustomIcon)
                                {
                                    QEDebug.QE.Verify(pRoundRect != null && pPathView != null);
                                    pPathView.Resource = pImage.GetGraphResource();
                                    pPathView.PathElement = pRoundRect;
                                }
                                else
                                {
                                    SUILocator? pIconLocator = AddLocator();
                                    if (pIconLocator == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu transition icon locator.");
                                        return false;
                                    }
                                    pIconLocator.X = iconX;
                                    pIconLocator.Y = iconY;
                                    pIconLocator.Resource = pImage.GetGraphResource();
                                }

                                index++;
                            }
                            // The new position becomes the stored selection as soon as the
                            // transition is built. The SIdle entered by the timer then outlines
                            // it, and the next UpdateItemIndex compares against it.
                            Class.m_MenuInfo.SelectedIndex = pParam.Value.SelectedIndex;
                            return true;
                        }
                    }

                    /// <summary>
                    /// Alert state. It redraws the ring like SIdle, and for the selected sector it
                    /// adds a purple outline plus a second outline of identical geometry whose
                    /// border flashes red twice over 600 ms. When these paths finish, they re-enter
                    /// SIdle.
                    /// </summary>
                    class SAlertState : SUIState<SAlertState, EmptyParam>
                    {
                        const int DURATION = 600;

                        protected override bool OnEnter(in EmptyParam? pParam)
                        {
                            if (Class.m_MenuInfo.Features == null)
                            {
                                return true;
                            }
                            int sumCount = Class.m_MenuInfo.Features.Count();
                            if (sumCount <= 0)
                            {
                                return true;
                            }

                            float outerRadius = 178.0f;
                            float innerRadius = 104.0f;
                            // 间隔弦长 9px 对应的扇角：2*arcsin(弦长/(2*R))
                            float innerGapAngle = 2f * (float)Math.Asin(9f / (2f * innerRadius)) * 180f / MathF.PI;
                            float outerGapAngle = 2f * (float)Math.Asin(9f / (2f * outerRadius)) * 180f / MathF.PI;
                            if (sumCount * Math.Max(innerGapAngle, outerGapAngle) >= 360f)
                            {
                                QEDebug.Log.Error("Primary menu alert arc layout is invalid.");
                                return false;
                            }

                            // 计算每个扇形的实际角度宽度
                            float outerArcWidth = (360.0f - sumCount * outerGapAngle) / sumCount;
                            float innerArcWidth = (360.0f - sumCount * innerGapAngle) / sumCount;

                            float outerArcAngleOffset = 270 - outerArcWidth / 2;
                            float innerArcAngleOffset = 270 - innerArcWidth / 2;

                            // Same icon placement as SIdle: 141 pixels from the centre, one step
                            // of 360/n degrees per feature.
                            int index = 0;
                            // 图标中心位于内外环之间
                            float iconTop = 180 - outerRadius + (outerRadius - innerRadius) / 2;
                            foreach (var info in Class.m_MenuInfo.Features)
                            {
                                bool hasCustomIcon = info.CustomIcon != null && info.CustomIcon != "";
                                string icon = string.Empty;
                                byte opacity = 100;
                                bool bReady = false;
                                bool bCommunicationReady = false;
                                if (Class.m_ProductStates.TryGetValue(info.ProviderType, out var value))
                                {
                                    bReady = value.bReady;
                                    // 未找到对应功能状态时视为通信正常，避免误判为 red。
                                    int featureIndex = value.Features?.FindIndex(feature => feature.Feature == info.Feature) ?? -1;
                                    bCommunicationReady = featureIndex < 0 || BYTE.Convert(value.Features[featureIndex].Ready);
                                }
                                else
                                {
                                    QEDebug.Log.Warning($"ProviderType: {info.ProviderType} is not supported!");
                                }

                                float angle = index * (360.0f / sumCount) * MathF.PI / 180;
                                float cos = (float)Math.Cos(angle);
                                float sin = (float)Math.Sin(angle);
                                float offset = iconTop - 180;
                                float iconX = 180 - offset * sin;
                                float iconY = 180 + offset * cos;

                                SUIPathView? pPathView = null;
                                SUIRoundRect? pRoundRect = null;
                                // Frames for custom icons are created before the selection test so
                                // both branches can set their border colour.
                                if (hasCustomIcon)
                                {
                                    pPathView = AddPathView();
                                    if (pPathView == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu alert custom icon path view.");
                                        return false;
                                    }
                                    pRoundRect = AddRoundRect();
                                    if (pRoundRect == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu alert custom icon border.");
                                        return false;
                                    }
                                    pRoundRect.X = iconX - 24;
                                    pRoundRect.Y = iconY - 24;
                                    pRoundRect.Width = 48;
                                    pRoundRect.Height = 48;
                                    pRoundRect.FillColor = new SUICOLOR(0, 0, 0, 0);
                                    pRoundRect.Enable = false;
                                    pRoundRect.BorderWidth = 2;
                                    pRoundRect.CornerRadius = 8;
                                }

                                // Icon choice matches SIdle. The rounded frame's colour is set
                                // only in the ready custom-icon branches.
                                if (index != Class.m_MenuInfo.SelectedIndex)
                                {
                                    if (bReady && bCommunicationReady)
                                    {
                                        if (hasCustomIcon && pRoundRect != null && info.CustomIcon != null)
                                        {
                                            icon = info.CustomIcon;
                                            pRoundRect.BorderColor = new SUICOLOR(56, 55, 77);
                                            opacity = 50;
                                        }
                                        else
                                        {
                                            icon = System.IO.Path.Combine("res", info.FeatureGrayIcon);
                                        }
                                    }
                                    else
                                    {
                                        icon = System.IO.Path.Combine("res", info.FeatureRedIcon);
                                        opacity = 60;
                                    }
                                }
                                else
                                {
                                    if (bReady && bCommunicationReady)
                                    {
                                        if (hasCustomIcon && pRoundRect != null && info.CustomIcon != null)
                                        {
                                            icon = info.CustomIcon;
                                            pRoundRect.BorderColor = new SUICOLOR(136, 98, 255);
                                            opacity = 100;
                                        }
                                        else
                                        {
                                            icon = System.IO.Path.Combine("res", info.FeatureWhiteIcon);
                                        }
                                    }
                                    else
                                    {
                                        icon = System.IO.Path.Combine("res", info.FeatureRedIcon);
                                        opacity = 100;
                                    }

                                    float innerStartAngle = innerArcAngleOffset + index * (innerArcWidth + innerGapAngle);
                                    SUIArc? pInnerArc = AddArc();
                                    if (pInnerArc == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu alert inner arc.");
                                        return false;
                                    }
                                    pInnerArc.Enable = false;
                                    pInnerArc.X = 180 - innerRadius;
                                    pInnerArc.Y = 180 - innerRadius;
                                    pInnerArc.Width = innerRadius * 2;
                                    pInnerArc.Height = innerRadius * 2;
                                    pInnerArc.StartAngle = innerStartAngle;
                                    pInnerArc.SweepAngle = innerArcWidth;

                                    float outerStartAngle = outerArcAngleOffset + index * (outerArcWidth + outerGapAngle) + outerArcWidth;
                                    SUIArc? pOuterArc = AddArc();
                                    if (pOuterArc == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu alert outer arc.");
                                        return false;
                                    }
                                    pOuterArc.Enable = false;
                                    pOuterArc.X = 180 - outerRadius;
                                    pOuterArc.Y = 180 - outerRadius;
                                    pOuterArc.Width = outerRadius * 2;
                                    pOuterArc.Height = outerRadius * 2;
                                    pOuterArc.StartAngle = outerStartAngle;
                                    pOuterArc.SweepAngle = -outerArcWidth;

                                    // Both this highlight path and the mask path below run for
                                    // DURATION and re-enter SIdle when they finish.
                                    SUIPath? pPath = AddPath(DURATION, () =>
                                    {
                                        Enter(SIdle.ID);
                                    });
                                    if (pPath == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu alert highlight path.");
                                        return false;
                                    }
                                    pPath.AddElement(pOuterArc);
                                    pPath.AddElement(pInnerArc);
                                    pPath.LineJoin = LineJoin.QESUI_LJ_MITER;
                                    pPath.BorderWidth = 2;
                                    pPath.BorderColor = new SUICOLOR(136, 98, 255);
                                    pPath.FillColor = new SUICOLOR(0, 0, 0, 0);

                                    // Separate arcs with the same angles as the highlight, used by
                                    // the mask path that carries the flashing border.
                                    SUIArc? pMaskInnerArc = AddArc();
                                    if (pMaskInnerArc == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu alert mask inner arc.");
                                        return false;
                                    }
                                    pMaskInnerArc.Enable = false;
                                    pMaskInnerArc.X = 180 - innerRadius;
                                    pMaskInnerArc.Y = 180 - innerRadius;
                                    pMaskInnerArc.Width = innerRadius * 2;
                                    pMaskInnerArc.Height = innerRadius * 2;
                                    pMaskInnerArc.StartAngle = innerStartAngle;
                                    pMaskInnerArc.SweepAngle = innerArcWidth;

                                    SUIArc? pMaskOuterArc = AddArc();
                                    if (pMaskOuterArc == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu alert mask outer arc.");
                                        return false;
                                    }
                                    pMaskOuterArc.Enable = false;
                                    pMaskOuterArc.X = 180 - outerRadius;
                                    pMaskOuterArc.Y = 180 - outerRadius;
                                    pMaskOuterArc.Width = outerRadius * 2;
                                    pMaskOuterArc.Height = outerRadius * 2;
                                    pMaskOuterArc.StartAngle = outerStartAngle;
                                    pMaskOuterArc.SweepAngle = -outerArcWidth;

                                    SUIPath? pMaskPath = AddPath(DURATION, () =>
                                    {
                                        Enter(SIdle.ID);
                                    });
                                    if (pMaskPath == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu alert mask path.");
                                        return false;
                                    }
                                    pMaskPath.AddElement(pMaskOuterArc);
                                    pMaskPath.AddElement(pMaskInnerArc);
                                    pMaskPath.LineJoin = LineJoin.QESUI_LJ_MITER;
                                    pMaskPath.BorderWidth = 2;
                                    pMaskPath.BorderColor = new SUICOLOR(0, 0, 0, 0);
                                    // The mask starts with the four-zero colour, so it shows
                                    // nothing except at the red keyframes. Over the 600 ms
                                    // duration these fall at 150 ms and 450 ms, with a return to
                                    // transparent at 300 ms and 600 ms.
                                    pMaskPath.FillColor = new SUICOLOR(0, 0, 0, 0);

                                    // 选中扇形边框红色闪烁两次
                                    pMaskPath.BindBorderColorM(new MULTI_ANIMATION_COLOR(
                                        0f, new SUICOLOR(0, 0, 0, 0),
                                        new()
                                        {
                                            new ANIMATION_ITEM_COLOR(new SUICOLOR(136, 0, 49), 0.25f),
                                            new ANIMATION_ITEM_COLOR(new SUICOLOR(0, 0, 0, 0), 0.5f),
                                            new ANIMATION_ITEM_COLOR(new SUICOLOR(136, 0, 49), 0.75f),
                                            new ANIMATION_ITEM_COLOR(new SUICOLOR(0, 0, 0, 0), 1f),
                                        }));
                                }

                                // Image creation and placement below follow SIdle, so only the
                                // outline flash differs during the alert.
                                SImage.ImageValueParam imageParam = new SImage.ImageValueParam();
                                imageParam.Opacity = opacity;
                                imageParam.Image = icon;
                                if (hasCustomIcon)
                                {
                                    QEDebug.QE.Verify(info.CustomIcon != null && info.CustomIcon != "");
                                    imageParam.BaseWidth = 48;
                                    imageParam.X = iconX;
                                    imageParam.Y = iconY;
                                }
                                SImage? pImage = this.AddObject<SImage, SImage.ImageValueParam>(SImage.ID, imageParam);
                                if (pImage == null)
                                {
                                    QEDebug.Log.Error("Failed to create primary menu transition feature image object.");
                                    return false;
                                }

                                if (hasCustomIcon)
                                {
                                    QEDebug.QE.Verify(pPathView != null && pRoundRect != null);
                                    pPathView.Resource = pImage.GetGraphResource();
                                    pPathView.PathElement = pRoundRect;
                                }
                                else
                                {
                                    SUILocator? pIconLocator = AddLocator();
                                    if (pIconLocator == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu alert icon locator.");
                                        return false;
                                    }
                                    pIconLocator.X = iconX;
                                    pIconLocator.Y = iconY;
                                    pIconLocator.Resource = pImage.GetGraphResource();
                                }

                                index++;
                            }
                            return true;
                        }
                    }
                }

                /// <summary>
                /// Stacks the sector background and the icon layer through two locators, adding the
                /// background first.
                /// </summary>
                class SIdle : SUIConstructState<SIdle, EmptyParam>
                {
                    protected override bool OnEnter(in EmptyParam? pParam)
                    {
                        SUILocator? pBackGroundLocator = AddLocator();
                        if (pBackGroundLocator == null)
                        {
                            QEDebug.Log.Error("Failed to create primary menu outer ring background locator.");
                            return false;
                        }
                        if (Class.m_pOuterRingBackGround == null)
                        {
                            QEDebug.Log.Error("Primary menu outer ring background is unavailable.");
                            return false;
                        }
                        pBackGroundLocator.Resource = Class.m_pOuterRingBackGround.GetGraphResource();

                        SUILocator? pContentLocator = AddLocator();
                        if (pContentLocator == null)
                        {
                            QEDebug.Log.Error("Failed to create primary menu outer ring content locator.");
                            return false;
                        }
                        if (Class.m_pOuterRingContent == null)
                        {
                            QEDebug.Log.Error("Primary menu outer ring content is unavailable.");
                            return false;
                        }
                        pContentLocator.Resource = Class.m_pOuterRingContent.GetGraphResource();
                        return true;
                    }
                }
            }

            /// <summary>
            /// The combined ring content. SIdle shows it, SFadeIn and SFadeOut run it through a
            /// stylist, and SNone leaves it out.
            /// </summary>
            SContent? m_pContent = null;

            protected override bool OnCreate()
            {
                m_pContent = Window.CreateObject<SContent>(SContent.ID);
                if (m_pContent == null)
                {
                    QEDebug.Log.Error("Failed to create primary menu indicator background content.");
                    return false;
                }
                return true;
            }

            protected override void OnDestroy()
            {
                if (m_pContent != null)
                {
                    Window.DestroyObject(m_pContent);
                }
            }

            /// <summary>
            /// Fades the whole ring in over 200 ms, then settles in SIdle.
            /// </summary>
            public void TriggerLoadingAnimation()
            {
                Enter(SFadeIn.ID);
            }

            /// <summary>
            /// Fades out over 200 ms and then enters SNone, which draws nothing.
            /// </summary>
            public void TriggerUnloadingAnimation()
            {
                Enter(SFadeOut.ID);
            }

            /// <summary>
            /// Opacity reaches only the sector background, through SContent.
            /// </summary>
            public void Opacity(byte opacity)
            {
                if (m_pContent == null)
                {
                    return;
                }
                m_pContent.Opacity(opacity);
            }

            public void UpdateMenuInfo(in MENU_INFO menuInfo)
            {
                if (m_pContent == null)
                {
                    return;
                }
                m_pContent.UpdateMenuInfo(menuInfo);
            }

            public void UpdateItemIndex(int index)
            {
                if (m_pContent == null)
                {
                    return;
                }
                m_pContent.UpdateItemIndex(index);
            }

            public void UpdateProductsState(in BS_PROVIDERS value)
            {
                if (m_pContent == null)
                {
                    return;
                }
                m_pContent.UpdateProductsState(value);
            }

            public void UpdateProductState(FRBSControlFeature.BSControlProviderType type, bool bReady)
            {
                if (m_pContent == null)
                {
                    return;
                }
                m_pContent.UpdateProductState(type, bReady);
            }

            public void UpdateFeatureState(FRBSControlFeature.BSControlProviderType type, in FEATURE_STATE value)
            {
                if (m_pContent == null)
                {
                    return;
                }
                m_pContent.UpdateFeatureState(type, value);
            }

            public void TriggerAlert()
            {
                if (m_pContent == null)
                {
                    return;
                }
                m_pContent.TriggerAlert();
            }

            /// <summary>
            /// Steady state: a plain locator shows the content with no stylist, so it is at full
            /// opacity after a fade-in.
            /// </summary>
            class SIdle : SUIConstructState<SIdle, EmptyParam>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_pContent == null)
                    {
                        QEDebug.Log.Error("Failed to render primary menu outer ring because content is unavailable.");
                        return false;
                    }
                    SUILocator? pContentLocator = AddLocator();
                    if (pContentLocator == null)
                    {
                        QEDebug.Log.Error("Failed to create primary menu outer ring locator.");
                        return false;
                    }
                    pContentLocator.Resource = Class.m_pContent.GetGraphResource();
                    return true;
                }
            }

            /// <summary>
            /// Hidden state. OnEnter adds no elements, so the ring is not drawn until another state
            /// is entered.
            /// </summary>
            class SNone : SUIState<SNone, EmptyParam>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    return true;
                }
            }

            /// <summary>
            /// Binds opacity from 0 to 1 on the ring's resource for 200 ms. The completion callback
            /// enters SIdle, which keeps the ring visible without a stylist.
            /// </summary>
            class SFadeIn : SUIState<SFadeIn, EmptyParam>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_pContent == null)
                    {
                        QEDebug.Log.Error("Failed to fade in primary menu outer ring because content is unavailable.");
                        return false;
                    }
                    SUIGraphRes? pResource = Class.m_pContent.GetGraphResource();
                    if (pResource == null)
                    {
                        QEDebug.Log.Error("Failed to get primary menu outer ring graph resource for fade in.");
                        return false;
                    }
                    var pOpacityStylist = AddOpacityStylist(200, () =>
                    {
                        Enter(SIdle.ID);
                    });
                    if (pOpacityStylist == null)
                    {
                        QEDebug.Log.Error("Failed to create primary menu outer ring fade-in opacity stylist.");
                        return false;
                    }
                    pOpacityStylist.Resource = pResource;
                    pOpacityStylist.BindOpacity(new ANIMATION_FLOAT(0.0f, 1.0f));
                    return true;
                }
            }

            /// <summary>
            /// Binds opacity from 1 to 0 for 200 ms. The completion callback enters SNone, so the
            /// ring stays hidden once the fade ends.
            /// </summary>
            class SFadeOut : SUIState<SFadeOut, EmptyParam>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_pContent == null)
                    {
                        QEDebug.Log.Error("Failed to fade out primary menu outer ring because content is unavailable.");
                        return false;
                    }
                    SUIGraphRes? pResource = Class.m_pContent.GetGraphResource();
                    if (pResource == null)
                    {
                        QEDebug.Log.Error("Failed to get primary menu outer ring graph resource for fade out.");
                        return false;
                    }
                    var pOpacityStylist = AddOpacityStylist(200, () =>
                    {
                        Enter(SNone.ID);
                    });
                    if (pOpacityStylist == null)
                    {
                        QEDebug.Log.Error("Failed to create primary menu outer ring fade-out opacity stylist.");
                        return false;
                    }
                    pOpacityStylist.Resource = pResource;
                    pOpacityStylist.BindOpacity(new ANIMATION_FLOAT(1.0f, 0.0f));
                    return true;
                }
            }
        }

        /// <summary>
        /// Centre layer: a bordered black disc of radius 94 behind a content object that shows the
        /// selected feature's icon, text and SIndicator. It has the same 200 ms fades as the outer
        /// ring, plus a short bounce when a feature executes.
        /// </summary>
        class SInnerCircle : SUIClass<SInnerCircle>
        {
            /// <summary>
            /// Routes updates to the inner disc and its content. Feature execution also plays the
            /// bounce from here, so the disc and the content move together.
            /// </summary>
            class SContent : SUIClass<SContent>
            {
                SInnerCircleBackGround? m_pInnerCircleBackGround = null;
                SInnerCircleContent? m_pInnerCircleContent = null;

                protected override bool OnCreate()
                {
                    m_pInnerCircleBackGround = Window.CreateObject<SInnerCircleBackGround>(SInnerCircleBackGround.ID);
                    if (m_pInnerCircleBackGround == null)
                    {
                        QEDebug.Log.Error("Failed to create primary menu inner circle background.");
                        return false;
                    }
                    m_pInnerCircleContent = Window.CreateObject<SInnerCircleContent>(SInnerCircleContent.ID);
                    if (m_pInnerCircleContent == null)
                    {
                        QEDebug.Log.Error("Failed to create primary menu inner circle content.");
                        return false;
                    }
                    return true;
                }

                protected override void OnDestroy()
                {
                    if (m_pInnerCircleContent != null)
                    {
                        Window.DestroyObject(m_pInnerCircleContent);
                    }

                    if (m_pInnerCircleBackGround != null)
                    {
                        Window.DestroyObject(m_pInnerCircleBackGround);
                    }
                }

                public void Opacity(byte opacity)
                {
                    if (m_pInnerCircleBackGround == null)
                    {
                        return;
                    }
                    m_pInnerCircleBackGround.Opacity(opacity);
                }

                /// <summary>
                /// Stores the feature before the position. Each call re-enters the content's SIdle,
                /// and on the very first update the first of these redraws is empty because the
                /// count and position are still -1.
                /// </summary>
                public void UpdateMenuInfo(in FEATURE_INFO info, int sumCount, int selectedIndex)
                {
                    if (m_pInnerCircleContent == null)
                    {
                        return;
                    }
                    m_pInnerCircleContent.UpdateFeatureInfo(info);
                    m_pInnerCircleContent.UpdateItemIndex(sumCount, selectedIndex);
                }

                public void UpdateProductsState(in BS_PROVIDERS value)
                {
                    if (m_pInnerCircleContent != null)
                    {
                        m_pInnerCircleContent.UpdateProductsState(value);
                    }
                }

                public void UpdateProductState(FRBSControlFeature.BSControlProviderType type, bool bReady)
                {
                    if (m_pInnerCircleContent != null)
                    {
                        m_pInnerCircleContent.UpdateProductState(type, bReady);
                    }
                }

                public void UpdateFeatureState(FRBSControlFeature.BSControlProviderType type, in FEATURE_STATE value)
                {
                    if (m_pInnerCircleContent != null)
                    {
                        m_pInnerCircleContent.UpdateFeatureState(type, value);
                    }
                }

                public void TriggerAlert()
                {
                    if (m_pInnerCircleContent == null)
                    {
                        return;
                    }
                    m_pInnerCircleContent.TriggerAlert();
                }

                /// <summary>
                /// The content update runs first, and the bounce then animates the redrawn content.
                /// </summary>
                public void OnFeatureExcute(in FEATURE_EXCUTE value)
                {
                    if (m_pInnerCircleContent == null)
                    {
                        return;
                    }
                    m_pInnerCircleContent.OnFeatureExcute(value);
                    Enter(SFeedbackState.ID);
                }

                public void UpdateItemStep(int index, int step)
                {
                    if (m_pInnerCircleContent == null)
                    {
                        return;
                    }
                    m_pInnerCircleContent.UpdateItemStep(index, step);
                }

                public void ResetIndicator()
                {
                    if (m_pInnerCircleContent == null)
                    {
                        return;
                    }
                    m_pInnerCircleContent.ResetIndicator();
                }

                /// <summary>
                /// Static disc behind the centre content, dimmed through an opacity stylist like
                /// the other background layers.
                /// </summary>
                class SInnerCircleBackGround : SUIClass<SInnerCircleBackGround>
                {
                    class SContent : SUIClass<SContent>
                    {
                        class SIdle : SUIConstructState<SIdle, EmptyParam>
                        {
                            protected override bool OnEnter(in EmptyParam? pParam)
                            {
                                SUIEllipse? pEnsureEllipse = AddEllipse();
                                if (pEnsureEllipse == null)
                                {
                                    QEDebug.Log.Error("Failed to create primary menu inner circle background ellipse.");
                                    return false;
                                }
                                // The bounding box starts at (86,86) with radius 94, so the disc
                                // is centred at (180,180) and stays inside the ring's inner edge
                                // at radius 104.
                                pEnsureEllipse.X = 86;
                                pEnsureEllipse.Y = 86;
                                pEnsureEllipse.Radius = 94;
                                pEnsureEllipse.BorderWidth = 4;
                                pEnsureEllipse.BorderColor = new SUICOLOR(56, 55, 77);
                                pEnsureEllipse.FillColor = new SUICOLOR(0, 0, 0);
                                return true;
                            }
                        }
                    }

                    SContent? m_pContent = null;
                    byte m_Opacity = 0;

                    protected override bool OnCreate()
                    {
                        m_pContent = Window.CreateObject<SContent>(SContent.ID);
                        if (m_pContent == null)
                        {
                            QEDebug.Log.Error("Failed to create primary menu indicator content.");
                            return false;
                        }
                        return true;
                    }

                    protected override void OnDestroy()
                    {
                        if (m_pContent != null)
                        {
                            Window.DestroyObject(m_pContent);
                        }
                    }

                    /// <summary>
                    /// Stores the percentage and rebuilds the stylist by re-entering SIdle.
                    /// Opacity(100) gives 1.0.
                    /// </summary>
                    public void Opacity(byte opacity)
                    {
                        m_Opacity = opacity;
                        Enter(SIdle.ID);
                    }
                    class SIdle : SUIConstructState<SIdle, EmptyParam>
                    {
                        protected override bool OnEnter(in EmptyParam? pParam)
                        {
                            if (Class.m_pContent == null)
                            {
                                QEDebug.Log.Error("Failed to render primary menu inner circle background because content is unavailable.");
                                return false;
                            }
                            SUIGraphRes? pResource = Class.m_pContent.GetGraphResource();
                            if (pResource == null)
                            {
                                QEDebug.Log.Error("Failed to get primary menu inner circle background graph resource.");
                                return false;
                            }
                            var pOpacityStylist = AddOpacityStylist();
                            if (pOpacityStylist == null)
                            {
                                QEDebug.Log.Error("Failed to create primary menu inner circle background opacity stylist.");
                                return false;
                            }
                            pOpacityStylist.Resource = pResource;
                            pOpacityStylist.Opacity = (float)Class.m_Opacity / 100;
                            return true;
                        }
                    }
                }

                /// <summary>
                /// Centre content for the selected feature: the product icon, a name or status
                /// text, a loop marker for looping macros, and the SIndicator. It keeps its own
                /// readiness table plus the running key from feature execution, and redraws through
                /// SIdle after each change. SAlertState flashes the status for 600 ms and then
                /// returns to SIdle.
                /// </summary>
                class SInnerCircleContent : SUIClass<SInnerCircleContent>
                {
                    readonly Dictionary<FRBSControlFeature.BSControlProviderType, PRODUCT_STATE_INFO> m_ProductStates = new();
                    /// <summary>
                    /// ID from the last EXCUTE or START event, cleared by STOP. SIdle compares it
                    /// with the feature's TitleName to decide whether to show the running loop
                    /// animation.
                    /// </summary>
                    string m_RunningKey = string.Empty;
                    FEATURE_INFO m_FeatureInfo;
                    /// <summary>
                    /// Feature count and selected position. They are -1 from OnCreate until
                    /// UpdateItemIndex, and while either is -1, SIdle and SAlertState draw nothing.
                    /// </summary>
                    int m_SumCount;
                    int m_SelectedIndex;
                    /// <summary>
                    /// Indicator object owned here. It is drawn through a locator in SIdle and
                    /// SAlertState and updated through UpdateItemIndex, UpdateItemStep and
                    /// ResetIndicator.
                    /// </summary>
                    SIndicator? m_Indicator = null;
                    protected override bool OnCreate()
                    {
                        m_Indicator = Window.CreateObject<SIndicator>(SIndicator.ID);
                        if (m_Indicator == null)
                        {
                            QEDebug.Log.Error("Failed to create primary menu indicator object.");
                            return false;
                        }
                        // Sentinel values that keep the redraw states empty until the first
                        // UpdateItemIndex.
                        m_SumCount = -1;
                        m_SelectedIndex = -1;
                        return true;
                    }

                    protected override void OnDestroy()
                    {
                        if (m_Indicator != null)
                        {
                            Window.DestroyObject(m_Indicator);
                        }
                    }

                    /// <summary>
                    /// Stores the feature whose icon and text SIdle draws, then redraws.
                    /// </summary>
                    public void UpdateFeatureInfo(in FEATURE_INFO info)
                    {
                        m_FeatureInfo = info;
                        Enter(SIdle.ID);
                    }

                    /// <summary>
                    /// The fields are stored before the indicator check, so the -1 sentinels are
                    /// replaced even when there is no indicator.
                    /// </summary>
                    public void UpdateItemIndex(int sumCount, int selectedIndex)
                    {
                        m_SumCount = sumCount;
                        m_SelectedIndex = selectedIndex;
                        if (m_Indicator == null)
                        {
                            return;
                        }
                        // The indicator gets the count and position before the redraw places it.
                        m_Indicator.UpdateParam(sumCount, selectedIndex);
                        Enter(SIdle.ID);
                    }

                    /// <summary>
                    /// Passes the step straight to the indicator; the content is not redrawn.
                    /// </summary>
                    public void UpdateItemStep(int index, int step)
                    {
                        if (m_Indicator == null)
                        {
                            return;
                        }
                        m_Indicator.UpdateItemStep(index, step);
                    }

                    /// <summary>
                    /// Same table rebuild as the ring layers, which drives the centre status text.
                    /// </summary>
                    public void UpdateProductsState(in BS_PROVIDERS value)
                    {
                        m_ProductStates.Clear();
                        for (int i = 0; i < value.Providers.Count; i++)
                        {
                            KeyValuePair<FRBSControlFeature.BSControlProviderType, bool> pair = value.Providers.ElementAt(i);
                            m_ProductStates.Add(pair.Key, new PRODUCT_STATE_INFO
                            {
                                bReady = pair.Value,
                                Features = new(),
                            });
                            QEDebug.Log.Info($"ProviderType: {pair.Key}, IsReady: {pair.Value}");
                        }
                        Enter(SIdle.ID);
                    }

                    /// <summary>
                    /// Same online-flag upsert as the ring layers, followed by a redraw of the
                    /// centre.
                    /// </summary>
                    public void UpdateProductState(FRBSControlFeature.BSControlProviderType type, bool bReady)
                    {
                        if (m_ProductStates.TryGetValue(type, out var value))
                        {
                            value.bReady = bReady;
                            m_ProductStates[type] = value;
                        }
                        else
                        {
                            m_ProductStates.Add(type, new PRODUCT_STATE_INFO
                            {
                                bReady = bReady,
                                Features = new(),
                            });
                        }
                        QEDebug.Log.Info($"ProviderType: {type}, IsReady: {bReady}");
                        Enter(SIdle.ID);
                    }

                    /// <summary>
                    /// Same per-feature upsert as the ring layers. The result decides whether the
                    /// device layout shows the microphone message.
                    /// </summary>
                    public void UpdateFeatureState(FRBSControlFeature.BSControlProviderType type, in FEATURE_STATE value)
                    {
                        if (!m_ProductStates.TryGetValue(type, out var productState))
                        {
                            QEDebug.Log.Warning($"ProviderType: {type} is not found when updating feature state!");

                            productState = new PRODUCT_STATE_INFO
                            {
                                bReady = false,
                                Features = new(),
                            };
                            m_ProductStates.Add(type, productState);
                        }
                        productState.Features ??= new();
                        int index = -1;
                        for (int i = 0; i < productState.Features.Count; i++)
                        {
                            if (productState.Features[i].Feature == value.Feature)
                            {
                                index = i;
                                break;
                            }
                        }
                        if (index >= 0)
                        {
                            productState.Features[index] = value;
                        }
                        else
                        {
                            productState.Features.Add(value);
                        }
                        // Writes the copy back so a list assigned by ??= is kept.
                        m_ProductStates[type] = productState;
                        QEDebug.Log.Info($"ProviderType: {type}, Feature: {value.Feature}, IsReady: {value.Ready}");
                        Enter(SIdle.ID);
                    }


                    public void TriggerAlert()
                    {
                        Enter(SAlertState.ID);
                    }

                    /// <summary>
                    /// EXCUTE and START both record the event ID as running, STOP clears it, and an
                    /// unknown flag only logs and keeps the previous key. The content redraws in
                    /// every case.
                    /// </summary>
                    public void OnFeatureExcute(in FEATURE_EXCUTE value)
                    {
                        switch (value.ExcuteFlag)
                        {
                            case FeatureExcute.EXCUTE:
                                m_RunningKey = value.ID;
                                break;
                            case FeatureExcute.START:
                                m_RunningKey = value.ID;
                                break;
                            case FeatureExcute.STOP:
                                m_RunningKey = string.Empty;
                                break;
                            default:
                                {
                                    QEDebug.Log.Warning($"Unknown ExcuteFlag: {value.ExcuteFlag}");
                                }
                                break;
                        }
                        Enter(SIdle.ID);
                    }

                    public void ResetIndicator()
                    {
                        if (m_Indicator == null)
                        {
                            return;
                        }
                        m_Indicator.Reset();
                    }

                    class SIdle : SUIConstructState<SIdle, EmptyParam>
                    {
                        /// <summary>
                        /// Separate object holding the running-loop image, so an opacity stylist
                        /// can pulse it without affecting the rest of the content.
                        /// </summary>
                        class SLoopContent : SUIClass<SLoopContent>
                        {
                            class SIdle : SUIConstructState<SIdle, EmptyParam>
                            {
                                protected override bool OnEnter(in EmptyParam? pParam)
                                {
                                    SUIImage? qs_flod_img = LoadImage(System.IO.Path.Combine("res", "loop_running.png"), 0.5f, 0.5f);
                                    if (qs_flod_img == null)
                                    {
                                        QEDebug.Log.Error("Failed to load primary menu running loop image.");
                                        return false;
                                    }
                                    SUILocator? qs_flod_img_locator = AddLocator();
                                    if (qs_flod_img_locator == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu running loop image locator.");
                                        return false;
                                    }
                                    // Same position and one-third scale as the static loop.png it
                                    // replaces: 42 pixels below the product icon's centre.
                                    qs_flod_img_locator.X = 180;
                                    qs_flod_img_locator.Y = 222;
                                    qs_flod_img_locator.Scale = 100f / 300;
                                    qs_flod_img_locator.Resource = qs_flod_img;
                                    return true;
                                }
                            }
                        }

                        /// <summary>
                        /// Draws the feature's radial product icon at the centre, then one of three
                        /// text layouts chosen by provider type, and then the indicator.
                        /// </summary>
                        protected override bool OnEnter(in EmptyParam? pParam)
                        {
                            // Nothing is shown before the first UpdateItemIndex; the -1 sentinels
                            // come from OnCreate.
                            if (Class.m_SumCount == -1 || Class.m_SelectedIndex == -1)
                            {
                                return true;
                            }
                            // RadialProductIcon is resolved under res. If the image cannot be
                            // loaded, the whole redraw fails.
                            SUIImage? qs_flod_img = LoadImage(System.IO.Path.Combine("res", Class.m_FeatureInfo.RadialProductIcon), 0.5f, 0.5f);
                            if (qs_flod_img == null)
                            {
                                QEDebug.Log.Error("Failed to load primary menu radial product icon: " + Class.m_FeatureInfo.RadialProductIcon);
                                return false;
                            }
                            SUILocator? qs_flod_img_locator = AddLocator();
                            if (qs_flod_img_locator == null)
                            {
                                QEDebug.Log.Error("Failed to create primary menu radial product icon locator.");
                                return false;
                            }
                            qs_flod_img_locator.X = 180;
                            qs_flod_img_locator.Y = 180;
                            // A scale of 100/300 means an image 300 pixels across is drawn 100
                            // pixels across.
                            qs_flod_img_locator.Scale = 100f / 300;
                            qs_flod_img_locator.Resource = qs_flod_img;

                            // The macro layout needs both DisplayName and TitleName. A macro
                            // missing either one falls through to the final branch, which logs and
                            // returns before the indicator is added.
                            if (Class.m_FeatureInfo.ProviderType == FRBSControlFeature.BSControlProviderType.TYPE_MACRO &&
                                Class.m_FeatureInfo.DisplayName != null &&
                                Class.m_FeatureInfo.TitleName != null)
                            {
                                // A non-empty ExtendedName marks a folder. Its name goes above in
                                // the smaller purple-gray 16-point style, and the white display
                                // text moves down from 136 to 145 to make room.
                                bool isFolder = Class.m_FeatureInfo.ExtendedName != null && Class.m_FeatureInfo.ExtendedName != string.Empty;
                                if (isFolder)
                                {
                                    SUITextBox? titleTextBox = AddTextBox();
                                    if (titleTextBox == null)
                                    {
                                        QEDebug.Log.Error("Failed to create primary menu macro folder title text.");
                                        return false;
                                    }
                                    QEDebug.QE.Verify(Class.m_FeatureInfo.ExtendedName != null);
                                    titleTextBox.DynamicText = Class.m_FeatureInfo.ExtendedName;
                                    titleTextBox.X = 110;
                                    titleTextBox.Y = 100;
                                    titleTextBox.Height = 60;
                                    titleTextBox.Width = 140;
                                    titleTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                                    titleTextBox.TextColor = new SUICOLOR(0x67, 0x65, 0x8c);
                                    titleTextBox.DynamicFont = new FONT("Bai Jamjuree", 16, true, false, false, false);
                                    titleTextBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                                    titleTextBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                                }

                                SUITextBox? textBox = AddTextBox();
                                if (textBox == null)
                                {
                                    QEDebug.Log.Error("Failed to create primary menu macro display text.");
                                    return false;
                                }
                                textBox.DynamicText = Class.m_FeatureInfo.DisplayName;
                                textBox.X = 93;
                                textBox.Y = isFolder ? 145 : 136;
                                textBox.Height = 60;
                                textBox.Width = 174;
                                textBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                                textBox.TextColor = new SUICOLOR(0xff, 0xff, 0xff);
                                textBox.DynamicFont = new FONT("Bai Jamjuree", 20, true, false, false, false);
                                textBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                                textBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;

                                // Looping macros get a marker 42 pixels below the centre. It is
                                // the pulsing running image when the recorded running key equals
                                // TitleName, and the static loop image otherwise.
                                if (Class.m_FeatureInfo.bMacroIsLoop)
                                {
                                    if (Class.m_RunningKey == Class.m_FeatureInfo.TitleName)
                                    {
                                        SLoopContent? pLoopContent = this.AddObject<SLoopContent>(SLoopContent.ID);
                                        if (pLoopContent == null)
                                        {
                                            QEDebug.Log.Error("Failed to create primary menu running loop content.");
                                            return false;
                                        }
                                        // Pulses over 1000 ms: opacity starts at 0.5, reaches 1
                                        // halfway and returns to 0.5.
                                        var pOpacityStylist = AddOpacityStylist(1000);
                                        if (pOpacityStylist == null)
                                        {
                                            QEDebug.Log.Error("Failed to create primary menu running loop opacity stylist.");
                                            return false;
                                        }
                                        pOpacityStylist.Resource = pLoopContent.GetGraphResource();
                                        pOpacityStylist.Opacity = 0.5f;
                                        pOpacityStylist.BindOpacityM(new MULTI_ANIMATION_FLOAT(
                                                                        0f, 0.5f, new() {
                                                                            new ANIMATION_ITEM_FLOAT(1, 0.5f),
                                                                            new ANIMATION_ITEM_FLOAT(0.5f, 1)
                                                                        }));
                                    }
                                    else
                                    {
                                        SUIImage? loop_img = LoadImage(System.IO.Path.Combine("res", "loop.png"), 0.5f, 0.5f);
                                        if (loop_img == null)
                                        {
                                            QEDebug.Log.Error("Failed to load primary menu loop image.");
                                            return false;
                                        }
                                        SUILocator? loop_img_locator = AddLocator();
                                        if (loop_img_locator == null)
                                        {
                                            QEDebug.Log.Error("Failed to create primary menu loop image locator.");
                                            return false;
                                        }
                                        loop_img_locator.X = 180;
                                        loop_img_locator.Y = 222;
                                        loop_img_locator.Scale = 100f / 300;
                                        loop_img_locator.Resource = loop_img;
                                    }
                                }
                            }
                            else if (Class.m_FeatureInfo.ProviderType == FRBSControlFeature.BSControlProviderType.TYPE_IP ||
                                    Class.m_FeatureInfo.ProviderType == FRBSControlFeature.BSControlProviderType.TYPE_Q950 ||
                                    Class.m_FeatureInfo.ProviderType == FRBSControlFeature.BSControlProviderType.TYPE_Q950X ||
                                    Class.m_FeatureInfo.ProviderType == FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_STUDIO ||
                                    Class.m_FeatureInfo.ProviderType == FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM_TALK ||
                                    Class.m_FeatureInfo.ProviderType == FRBSControlFeature.BSControlProviderType.TYPE_QSTREAM)
                            {
                                // The six listed device provider types show one status line. If
                                // the provider is missing from the table or offline, it reads
                                // "PRODUCT OFFLINE". If the provider is online but this feature's
                                // state is not ready, it reads "MICROPHONE UNAVAILABLE", unless
                                // the feature is NONE. Otherwise it shows FeatureName.
                                SUITextBox? view = AddTextBox();
                                if (view == null)
                                {
                                    QEDebug.Log.Error("Failed to create primary menu feature text.");
                                    return false;
                                }
                                bool bReady = false;
                                bool bCommunicationReady = false;
                                if (Class.m_ProductStates.TryGetValue(Class.m_FeatureInfo.ProviderType, out var value))
                                {
                                    bReady = value.bReady;
                                    // 未找到对应功能状态时视为通信正常，避免误判为 red。
                                    int featureIndex = value.Features?.FindIndex(feature => feature.Feature == Class.m_FeatureInfo.Feature) ?? -1;
                                    bCommunicationReady = featureIndex < 0 || BYTE.Convert(value.Features[featureIndex].Ready);
                                }
                                else
                                {
                                    QEDebug.Log.Warning($"ProviderType: {Class.m_FeatureInfo.ProviderType} is not supported!");
                                }
                                // 初始状态与报警后恢复状态必须一致，统一遵循当前产品在线性和音频/通信可用性。
                                view.DynamicText = !bReady
                                    ? "PRODUCT OFFLINE"
                                    : (!bCommunicationReady && Class.m_FeatureInfo.Feature != FRBSControlFeature.BSControlFeature.NONE)
                                        ? "MICROPHONE UNAVAILABLE"
                                        : Class.m_FeatureInfo.FeatureName;
                                // Single white 20-point line in the same 174x60 box at y 136 used
                                // by SAlertState, so the text does not move when an alert ends.
                                view.X = 93;
                                view.Y = 136;
                                view.Height = 60;
                                view.Width = 174;
                                view.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                                view.TextColor = new SUICOLOR(0xff, 0xff, 0xff);
                                view.DynamicFont = new FONT("Bai Jamjuree", 20, true, false, false, false);
                                view.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                                view.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                            }
                            else
                            {
                                // Other provider types show TitleName above DisplayName. Without
                                // both, the feature is logged as unsupported and the redraw ends
                                // early, leaving the product icon with no text and no indicator.
                                if (Class.m_FeatureInfo.DisplayName == null ||
                                    Class.m_FeatureInfo.TitleName == null)
                                {
                                    QEDebug.Log.Error($"FeatureInfo: {Class.m_FeatureInfo.Feature} is not supported!");
                                    return true;
                                }
                                SUITextBox? titleTextBox = AddTextBox();
                                if (titleTextBox == null)
                                {
                                    QEDebug.Log.Error("Failed to create primary menu feature title text.");
                                    return false;
                                }
                                titleTextBox.DynamicText = Class.m_FeatureInfo.TitleName;
                                titleTextBox.X = 110;
                                titleTextBox.Y = 100;
                                titleTextBox.Height = 60;
                                titleTextBox.Width = 140;
                                titleTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                                titleTextBox.TextColor = new SUICOLOR(0x67, 0x65, 0x8c);
                                titleTextBox.DynamicFont = new FONT("Bai Jamjuree", 16, true, false, false, false);
                                titleTextBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                                titleTextBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;

                                SUITextBox? textBox = AddTextBox();
                                if (textBox == null)
                                {
                                    QEDebug.Log.Error("Failed to create primary menu feature display text.");
                                    return false;
                                }
                                textBox.DynamicText = Class.m_FeatureInfo.DisplayName;
                                textBox.X = 93;
                                textBox.Y = 145;
                                textBox.Height = 60;
                                textBox.Width = 174;
                                textBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                                textBox.TextColor = new SUICOLOR(0xff, 0xff, 0xff);
                                textBox.DynamicFont = new FONT("Bai Jamjuree", 20, true, false, false, false);
                                textBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                                textBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                            }

                            // Added for every layout that reaches this point, after the text.
                            SUILocator? indicatorLocator = AddLocator();
                            if (indicatorLocator == null)
                            {
                                QEDebug.Log.Error("Failed to create primary menu indicator locator.");
                                return false;
                            }
                            if (Class.m_Indicator == null)
                            {
                                QEDebug.Log.Error("Primary menu indicator object is unavailable.");
                                return false;
                            }
                            indicatorLocator.Resource = Class.m_Indicator.GetGraphResource();
                            return true;
                        }
                    }

                    /// <summary>
                    /// 600 ms alert. It redraws the product icon and indicator, and replaces the
                    /// text with the status line for any provider type, flashing it between white
                    /// and red. It also flashes a red border on a transparent ellipse that matches
                    /// the inner disc. A timer then re-enters SIdle, which restores the normal text
                    /// layout.
                    /// </summary>
                    class SAlertState : SUIState<SAlertState, EmptyParam>
                    {
                        const int DURATION = 600;

                        protected override bool OnEnter(in EmptyParam? pParam)
                        {
                            // Same -1 guard as SIdle; on this path no timer is bound.
                            if (Class.m_SumCount == -1 || Class.m_SelectedIndex == -1)
                            {
                                return true;
                            }
                            // Returns to SIdle after the same 600 ms the flashing animations run
                            // for.
                            BindTimer(DURATION, () =>
                            {
                                Enter(SIdle.ID);
                            }, false);
                            SUIImage? qs_flod_img = LoadImage(System.IO.Path.Combine("res", Class.m_FeatureInfo.RadialProductIcon), 0.5f, 0.5f);
                            if (qs_flod_img == null)
                            {
                                QEDebug.Log.Error("Failed to load primary menu alert radial product icon: " + Class.m_FeatureInfo.RadialProductIcon);
                                return false;
                            }
                            SUILocator? qs_flod_img_locator = AddLocator();
                            if (qs_flod_img_locator == null)
                            {
                                QEDebug.Log.Error("Failed to create primary menu alert radial product icon locator.");
                                return false;
                            }
                            qs_flod_img_locator.X = 180;
                            qs_flod_img_locator.Y = 180;
                            qs_flod_img_locator.Scale = 100f / 300;
                            qs_flod_img_locator.Resource = qs_flod_img;

                            // Created with DURATION so its text-colour binding below runs over the
                            // 600 ms alert.
                            SUITextBox? titleTextBox = AddTextBox(DURATION);
                            if (titleTextBox == null)
                            {
                                QEDebug.Log.Error("Failed to create primary menu alert text.");
                                return false;
                            }

                            bool bReady = false;
                            bool bCommunicationReady = false;
                            if (Class.m_ProductStates.TryGetValue(Class.m_FeatureInfo.ProviderType, out var value))
                            {
                                bReady = value.bReady;
                                // 未找到对应功能状态时视为通信正常，避免误判为 red。
                                int featureIndex = value.Features?.FindIndex(feature => feature.Feature == Class.m_FeatureInfo.Feature) ?? -1;
                                bCommunicationReady = featureIndex < 0 || BYTE.Convert(value.Features[featureIndex].Ready);
                            }
                            else
                            {
                                QEDebug.Log.Warning($"ProviderType: {Class.m_FeatureInfo.ProviderType} is not supported!");
                            }
                            // Uses the same three-way choice as SIdle's device layout, so even a
                            // ready macro shows FeatureName during the alert. For device providers
                            // the text is unchanged when SIdle returns; macros and other types
                            // switch back to their own texts.
                            titleTextBox.DynamicText = !bReady
                                ? "PRODUCT OFFLINE"
                                : (!bCommunicationReady && Class.m_FeatureInfo.Feature != FRBSControlFeature.BSControlFeature.NONE)
                                    ? "MICROPHONE UNAVAILABLE"
                                    : Class.m_FeatureInfo.FeatureName;
                            titleTextBox.X = 93;
                            titleTextBox.Y = 136;
                            titleTextBox.Height = 60;
                            titleTextBox.Width = 174;
                            titleTextBox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                            titleTextBox.TextColor = new SUICOLOR(0xff, 0xff, 0xff);
                            titleTextBox.DynamicFont = new FONT("Bai Jamjuree", 20, true, false, false, false);
                            titleTextBox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                            titleTextBox.VerticalTextAlignment = Layout.QESUI_L_CENTER;

                            SUILocator? indicatorLocator = AddLocator();
                            if (indicatorLocator == null)
                            {
                                QEDebug.Log.Error("Failed to create primary menu alert indicator locator.");
                                return false;
                            }
                            if (Class.m_Indicator == null)
                            {
                                QEDebug.Log.Error("Primary menu alert indicator object is unavailable.");
                                return false;
                            }
                            indicatorLocator.Resource = Class.m_Indicator.GetGraphResource();

                            // Same box and radius as the inner disc (86,86, radius 94, border 4),
                            // so the flashing border lies over the disc's own border. It starts
                            // fully transparent.
                            SUIEllipse? pEllipse = AddEllipse(DURATION);
                            if (pEllipse == null)
                            {
                                QEDebug.Log.Error("Failed to create primary menu alert mask ellipse.");
                                return false;
                            }
                            pEllipse.X = 86;
                            pEllipse.Y = 86;
                            pEllipse.Radius = 94;
                            pEllipse.BorderWidth = 4;
                            pEllipse.BorderColor = new SUICOLOR(0, 0, 0, 0);
                            pEllipse.FillColor = new SUICOLOR(0, 0, 0, 0);

                            // 文字白红交替闪烁两次
                            titleTextBox.BindTextColorM(new MULTI_ANIMATION_COLOR(
                                0f, new SUICOLOR(0xFF, 0xFF, 0xFF),
                                new()
                                {
                                    new ANIMATION_ITEM_COLOR(new SUICOLOR(0xFF, 0x00, 0x5C), 0.25f),
                                    new ANIMATION_ITEM_COLOR(new SUICOLOR(0xFF, 0xFF, 0xFF), 0.50f),
                                    new ANIMATION_ITEM_COLOR(new SUICOLOR(0xFF, 0x00, 0x5C), 0.75f),
                                    new ANIMATION_ITEM_COLOR(new SUICOLOR(0xFF, 0xFF, 0xFF), 1.00f),
                                }));

                            // 内圈边框红色闪烁两次
                            pEllipse.BindBorderColorM(new MULTI_ANIMATION_COLOR(
                                0f, new SUICOLOR(0, 0, 0, 0),
                                new()
                                {
                                    new ANIMATION_ITEM_COLOR(new SUICOLOR(136, 0, 49), 0.25f),
                                    new ANIMATION_ITEM_COLOR(new SUICOLOR(0, 0, 0, 0), 0.50f),
                                    new ANIMATION_ITEM_COLOR(new SUICOLOR(136, 0, 49), 0.75f),
                                    new ANIMATION_ITEM_COLOR(new SUICOLOR(0, 0, 0, 0), 1.00f),
                                }));

                            return true;
                        }
                    }
                }

                /// <summary>
                /// Stacks the disc and the content through plain locators, adding the disc first.
                /// </summary>
                class SIdle : SUIConstructState<SIdle, EmptyParam>
                {
                    protected override bool OnEnter(in EmptyParam? pParam)
                    {
                        SUILocator? pBackGroundLocator = AddLocator();
                        if (pBackGroundLocator == null)
                        {
                            QEDebug.Log.Error("Failed to create primary menu inner circle background locator.");
                            return false;
                        }
                        if (Class.m_pInnerCircleBackGround == null)
                        {
                            QEDebug.Log.Error("Primary menu inner circle background is unavailable.");
                            return false;
                        }
                        pBackGroundLocator.Resource = Class.m_pInnerCircleBackGround.GetGraphResource();

                        SUILocator? pContentLocator = AddLocator();
                        if (pContentLocator == null)
                        {
                            QEDebug.Log.Error("Failed to create primary menu inner circle content locator.");
                            return false;
                        }
                        if (Class.m_pInnerCircleContent == null)
                        {
                            QEDebug.Log.Error("Primary menu inner circle content is unavailable.");
                            return false;
                        }
                        pContentLocator.Resource = Class.m_pInnerCircleContent.GetGraphResource();
                        return true;
                    }
                }

                /// <summary>
                /// 200 ms bounce. The disc and the content shrink to 0.8 and back while shifting by
                /// 36 pixels and back; 180*0.8 + 36 = 180, so a point at the centre maps back to
                /// 180 when the scale is taken from the locator origin. The timer then restores
                /// SIdle.
                /// </summary>
                class SFeedbackState : SUIState<SFeedbackState, EmptyParam>
                {
                    const int DURATION = 200;
                    protected override bool OnEnter(in EmptyParam? pParam)
                    {
                        // Locators created with DURATION so the bound X, Y and scale curves run
                        // over the 200 ms.
                        SUILocator? pBackGroundLocator = AddLocator(DURATION);
                        if (pBackGroundLocator == null)
                        {
                            QEDebug.Log.Error("Failed to create primary menu inner circle feedback background locator.");
                            return false;
                        }
                        if (Class.m_pInnerCircleBackGround == null)
                        {
                            QEDebug.Log.Error("Primary menu inner circle feedback background is unavailable.");
                            return false;
                        }
                        pBackGroundLocator.Resource = Class.m_pInnerCircleBackGround.GetGraphResource();

                        SUILocator? pContentLocator = AddLocator(DURATION);
                        if (pContentLocator == null)
                        {
                            QEDebug.Log.Error("Failed to create primary menu inner circle feedback content locator.");
                            return false;
                        }
                        if (Class.m_pInnerCircleContent == null)
                        {
                            QEDebug.Log.Error("Primary menu inner circle feedback content is unavailable.");
                            return false;
                        }
                        pContentLocator.Resource = Class.m_pInnerCircleContent.GetGraphResource();

                        // Scale is 1 at the start, 0.8 at the halfway point and 1 at the end.
                        MULTI_ANIMATION_FLOAT scaleEasing = new(
                            0, 1,
                            new()
                            {
                                new ANIMATION_ITEM_FLOAT(0.8f, 0.5f),
                                new ANIMATION_ITEM_FLOAT(1, 1)
                            });
                        MULTI_ANIMATION_FLOAT offset = new(
                            0, 0,
                            new()
                            {
                                new ANIMATION_ITEM_FLOAT(36, 0.5f),
                                new ANIMATION_ITEM_FLOAT(0, 1)
                            });

                        // The same offset curve on X and Y of both locators keeps the disc and the
                        // content aligned during the bounce.
                        pBackGroundLocator.BindXM(offset);
                        pBackGroundLocator.BindYM(offset);
                        pContentLocator.BindXM(offset);
                        pContentLocator.BindYM(offset);
                        pBackGroundLocator.BindScaleM(scaleEasing);
                        pContentLocator.BindScaleM(scaleEasing);

                        BindTimer(DURATION, () =>
                        {
                            Enter(SIdle.ID);
                        }, false);
                        return true;
                    }
                }
            }

            SContent? m_pContent = null;

            protected override bool OnCreate()
            {
                m_pContent = Window.CreateObject<SContent>(SContent.ID);
                if (m_pContent == null)
                {
                    QEDebug.Log.Error("Failed to create primary menu inner circle background content.");
                    return false;
                }
                return true;
            }

            protected override void OnDestroy()
            {
                if (m_pContent != null)
                {
                    Window.DestroyObject(m_pContent);
                }
            }

            /// <summary>
            /// Fades the centre in over 200 ms and settles in SIdle.
            /// </summary>
            public void TriggerLoadingAnimation()
            {
                Enter(SFadeIn.ID);
            }

            /// <summary>
            /// Fades out over 200 ms, after which SNone leaves the centre undrawn.
            /// </summary>
            public void TriggerUnloadingAnimation()
            {
                Enter(SFadeOut.ID);
            }

            /// <summary>
            /// Opacity reaches only the inner disc, through SContent.
            /// </summary>
            public void Opacity(byte opacity)
            {
                if (m_pContent == null)
                {
                    return;
                }
                m_pContent.Opacity(opacity);
            }

            public void UpdateMenuInfo(in FEATURE_INFO info, int sumCount, int selectedIndex)
            {
                if (m_pContent == null)
                {
                    return;
                }
                m_pContent.UpdateMenuInfo(info, sumCount, selectedIndex);
            }
            public void UpdateProductsState(in BS_PROVIDERS value)
            {
                if (m_pContent == null)
                {
                    return;
                }
                m_pContent.UpdateProductsState(value);
            }

            public void UpdateProductState(FRBSControlFeature.BSControlProviderType type, bool bReady)
            {
                if (m_pContent == null)
                {
                    return;
                }
                m_pContent.UpdateProductState(type, bReady);
            }

            public void UpdateFeatureState(FRBSControlFeature.BSControlProviderType type, in FEATURE_STATE value)
            {
                if (m_pContent == null)
                {
                    return;
                }
                m_pContent.UpdateFeatureState(type, value);
            }

            public void TriggerAlert()
            {
                if (m_pContent == null)
                {
                    return;
                }
                m_pContent.TriggerAlert();
            }

            public void OnFeatureExcute(in FEATURE_EXCUTE value)
            {
                if (m_pContent == null)
                {
                    return;
                }
                m_pContent.OnFeatureExcute(value);
            }

            public void UpdateItemStep(int index, int step)
            {
                if (m_pContent == null)
                {
                    return;
                }
                m_pContent.UpdateItemStep(index, step);
            }

            public void ResetIndicator()
            {

                if (m_pContent == null)
                {
                    return;
                }
                m_pContent.ResetIndicator();
            }

            class SIdle : SUIConstructState<SIdle, EmptyParam>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_pContent == null)
                    {
                        QEDebug.Log.Error("Failed to render primary menu inner circle because content is unavailable.");
                        return false;
                    }
                    SUILocator? pContentLocator = AddLocator();
                    if (pContentLocator == null)
                    {
                        QEDebug.Log.Error("Failed to create primary menu inner circle locator.");
                        return false;
                    }
                    pContentLocator.Resource = Class.m_pContent.GetGraphResource();
                    return true;
                }
            }

            /// <summary>
            /// Draws nothing; it is entered after the fade-out.
            /// </summary>
            class SNone : SUIState<SNone, EmptyParam>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    return true;
                }
            }

            /// <summary>
            /// Opacity goes from 0 to 1 over 200 ms, then SIdle shows the content without a
            /// stylist.
            /// </summary>
            class SFadeIn : SUIState<SFadeIn, EmptyParam>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_pContent == null)
                    {
                        QEDebug.Log.Error("Failed to fade in primary menu inner circle because content is unavailable.");
                        return false;
                    }
                    SUIGraphRes? pResource = Class.m_pContent.GetGraphResource();
                    if (pResource == null)
                    {
                        QEDebug.Log.Error("Failed to get primary menu inner circle graph resource for fade in.");
                        return false;
                    }
                    var pOpacityStylist = AddOpacityStylist(200, () =>
                    {
                        Enter(SIdle.ID);
                    });
                    if (pOpacityStylist == null)
                    {
                        QEDebug.Log.Error("Failed to create primary menu inner circle fade-in opacity stylist.");
                        return false;
                    }
                    pOpacityStylist.Resource = pResource;
                    pOpacityStylist.BindOpacity(new ANIMATION_FLOAT(0.0f, 1.0f));
                    return true;
                }
            }

            /// <summary>
            /// Opacity goes from 1 to 0 over 200 ms, then SNone.
            /// </summary>
            class SFadeOut : SUIState<SFadeOut, EmptyParam>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    if (Class.m_pContent == null)
                    {
                        QEDebug.Log.Error("Failed to fade out primary menu inner circle because content is unavailable.");
                        return false;
                    }
                    SUIGraphRes? pResource = Class.m_pContent.GetGraphResource();
                    if (pResource == null)
                    {
                        QEDebug.Log.Error("Failed to get primary menu inner circle graph resource for fade out.");
                        return false;
                    }
                    var pOpacityStylist = AddOpacityStylist(200, () =>
                    {
                        Enter(SNone.ID);
                    });
                    if (pOpacityStylist == null)
                    {
                        QEDebug.Log.Error("Failed to create primary menu inner circle fade-out opacity stylist.");
                        return false;
                    }
                    pOpacityStylist.Resource = pResource;
                    pOpacityStylist.BindOpacity(new ANIMATION_FLOAT(1.0f, 0.0f));
                    return true;
                }
            }
        }

        /// <summary>
        /// Steady root picture: disc, outer ring and inner circle locators added in that order,
        /// each showing its layer's graph resource. The state fails if any layer is missing.
        /// </summary>
        class SIdle : SUIConstructState<SIdle, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                if (Class.m_pBackGround == null ||
                    Class.m_pOuterRing == null ||
                    Class.m_pInnerCircle == null)
                {
                    QEDebug.Log.Error("Primary menu root state entered before all child views were created.");
                    return false;
                }

                SUILocator? pBackGroundLocator = AddLocator();
                if (pBackGroundLocator == null)
                {
                    QEDebug.Log.Error("Failed to create primary menu root background locator.");
                    return false;
                }

                SUILocator? pOuterRingLocator = AddLocator();
                if (pOuterRingLocator == null)
                {
                    QEDebug.Log.Error("Failed to create primary menu root outer ring locator.");
                    return false;
                }

                SUILocator? pInnerCircleLocator = AddLocator();
                if (pInnerCircleLocator == null)
                {
                    QEDebug.Log.Error("Failed to create primary menu root inner circle locator.");
                    return false;
                }

                pBackGroundLocator.Resource = Class.m_pBackGround.GetGraphResource();
                pOuterRingLocator.Resource = Class.m_pOuterRing.GetGraphResource();
                pInnerCircleLocator.Resource = Class.m_pInnerCircle.GetGraphResource();
                return true;
            }
        }

        /// <summary>
        /// Staggered show. The disc and inner circle appear at once and the inner circle starts
        /// fading in. Only after 100 ms does the outer ring locator get its resource and start its
        /// own fade, so the ring is absent for that first 100 ms.
        /// </summary>
        class SLoading : SUIState<SLoading, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                if (Class.m_pBackGround == null ||
                    Class.m_pOuterRing == null ||
                    Class.m_pInnerCircle == null)
                {
                    QEDebug.Log.Error("Primary menu loading state entered before all child views were created.");
                    return false;
                }

                SUILocator? pBackGroundLocator = AddLocator();
                if (pBackGroundLocator == null)
                {
                    QEDebug.Log.Error("Failed to create primary menu loading background locator.");
                    return false;
                }

                SUILocator? pOuterRingLocator = AddLocator();
                if (pOuterRingLocator == null)
                {
                    QEDebug.Log.Error("Failed to create primary menu loading outer ring locator.");
                    return false;
                }

                SUILocator? pInnerCircleLocator = AddLocator();
                if (pInnerCircleLocator == null)
                {
                    QEDebug.Log.Error("Failed to create primary menu loading inner circle locator.");
                    return false;
                }

                // The outer ring locator is deliberately not filled here; the timer below fills
                // it.
                pBackGroundLocator.Resource = Class.m_pBackGround.GetGraphResource();
                pInnerCircleLocator.Resource = Class.m_pInnerCircle.GetGraphResource();
                Class.m_pInnerCircle.TriggerLoadingAnimation();
                // The locator was created above so its position among the three stays fixed, while
                // its content and fade wait 100 ms.
                BindTimer(100, () =>
                {
                    pOuterRingLocator.Resource = Class.m_pOuterRing.GetGraphResource();
                    Class.m_pOuterRing.TriggerLoadingAnimation();
                }, true);
                return true;
            }
        }

        /// <summary>
        /// Reverse stagger. All three layers stay attached, the outer ring fades out first and the
        /// inner circle follows 100 ms later, and the disc remains visible.
        /// </summary>
        class SUnloading : SUIState<SUnloading, EmptyParam>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                if (Class.m_pBackGround == null ||
                    Class.m_pOuterRing == null ||
                    Class.m_pInnerCircle == null)
                {
                    QEDebug.Log.Error("Primary menu unloading state entered before all child views were created.");
                    return false;
                }

                SUILocator? pBackGroundLocator = AddLocator();
                if (pBackGroundLocator == null)
                {
                    QEDebug.Log.Error("Failed to create primary menu unloading background locator.");
                    return false;
                }

                SUILocator? pOuterRingLocator = AddLocator();
                if (pOuterRingLocator == null)
                {
                    QEDebug.Log.Error("Failed to create primary menu unloading outer ring locator.");
                    return false;
                }

                SUILocator? pInnerCircleLocator = AddLocator();
                if (pInnerCircleLocator == null)
                {
                    QEDebug.Log.Error("Failed to create primary menu unloading inner circle locator.");
                    return false;
                }

                pBackGroundLocator.Resource = Class.m_pBackGround.GetGraphResource();
                pOuterRingLocator.Resource = Class.m_pOuterRing.GetGraphResource();
                pInnerCircleLocator.Resource = Class.m_pInnerCircle.GetGraphResource();
                Class.m_pOuterRing.TriggerUnloadingAnimation();
                // Delays the inner circle's fade so it starts 100 ms after the outer ring's.
                BindTimer(100, () =>
                {
                    Class.m_pInnerCircle.TriggerUnloadingAnimation();
                }, true);
                return true;
            }
        }
    }
}
