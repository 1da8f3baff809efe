/*
 * Stacks layout boxes vertically on a native grid, giving each added box a new row appended at the
 * bottom, bound in column 0 with a 1×1 span. Either Create overload, one for a window and one for
 * a state, stores the grid handle in m_hPlacer. Every other member verifies that handle is
 * non-zero, so a successful Create must come first. AddBox hands the returned binder to the box
 * through AttachBound, and RemoveBox reads it back through GetBound to find the row to delete.
 * Position and size can be set directly or bound to animations, and failures there are raised
 * through QE.Verify instead of being returned.
 */
using System.Runtime.CompilerServices;
using QE = QEDebug.QE;
using HENGINE = System.IntPtr;
using HGRID = System.IntPtr;
using HSTATE = System.IntPtr;
using HLAYOUTBOX = System.IntPtr;

namespace QESUI
{
    #region Layout交互类

    public class SUIVerticalLayout : SUILayout
    {
        /// <summary>
        /// Builds the grid inside the window, whose handle must already be initialized. Returns
        /// false if the native grid cannot be created.
        /// </summary>
        public bool Create( SUIWindow window, uint spacing, THICKNESS padding )
        {
            QE.Verify( window.Handle != HENGINE.Zero, "创建布局时Window必须已初始化", "请确保先调用了 QESUIMainWindowInit 接口" ); // 检查window是否已赋值
            // A second Create on the same instance is rejected, because m_hPlacer would otherwise
            // be overwritten.
            QE.Verify( m_hPlacer == HGRID.Zero, "新的布局实例" );

            // 使用Grid API创建布局
            m_hPlacer = API.QESUICreateGrid( window.Handle, Attach(), 0, 1, spacing, 0, padding );
            // On failure, m_GCHandle is released to pair with the Attach() call made just above,
            // so a failed instance does not keep that handle.
            if ( m_hPlacer == HGRID.Zero )
            {
                m_GCHandle.Free();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same as the window overload, but the grid lives inside an already-created state
        /// (m_hState must be non-zero). The failure handling is identical.
        /// </summary>
        public bool Create<_Class, _State, _EnterParam>( SUIClass<_Class>.SUIState<_State, _EnterParam> state, uint spacing, THICKNESS padding 
            ) where _Class : SUIClass<_Class>, new() where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new() where _EnterParam : struct
        {
            QE.Verify( state.m_hState != HSTATE.Zero, "创建布局时State必须已初始化" ); // 检查state是否已赋值
            QE.Verify( m_hPlacer == HGRID.Zero, "新的布局实例" );

            m_hPlacer = API.QESUICreateGridWithinState( state.m_hState, Attach(), 0, 1, spacing, 0, padding );
            if ( m_hPlacer == HGRID.Zero )
            {
                m_GCHandle.Free();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Binds the grid's X to a single animation. Binding only succeeds when X is auto-laid-out,
        /// and a failed binding trips the Verify instead of returning a result.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindX( in ANIMATION_FLOAT animation ) {
            QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );
            QE.Verify( API.QESUIBindGridX( m_hPlacer, animation ) != API.HM_FALSE, "绑定布局的x方向动画失败", "布局X必须是自动布局" );
        }

        /// <summary>
        /// Same as BindX, but for a multi-animation; both reach QESUIBindGridX through different
        /// argument types.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindXM( in MULTI_ANIMATION_FLOAT animation ) {
            QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );
            QE.Verify( API.QESUIBindGridX( m_hPlacer, animation ) != API.HM_FALSE, "绑定布局的x方向动画失败", "布局X必须是自动布局" );
        }

        /// <summary>
        /// Binds Y to a single animation; the same auto-layout requirement and Verify-on-failure
        /// apply.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindY( in ANIMATION_FLOAT animation ) {
            QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );
            QE.Verify( API.QESUIBindGridY( m_hPlacer, animation ) != API.HM_FALSE, "绑定布局的y方向动画失败", "布局Y必须是自动布局" );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindYM( in MULTI_ANIMATION_FLOAT animation ) {
            QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );
            QE.Verify( API.QESUIBindGridY( m_hPlacer, animation ) != API.HM_FALSE, "绑定布局的y方向动画失败", "布局Y必须是自动布局" );
        }

        /// <summary>
        /// Width binding follows the same pattern: the placer must be initialized, and Width must
        /// be auto-laid-out or the Verify fires.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindWidth( in ANIMATION_FLOAT animation ) {
            QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );
            
            QE.Verify( API.QESUIBindGridWidth( m_hPlacer, animation ) != API.HM_FALSE, "绑定布局的宽度方向动画失败", "布局宽度必须是自动布局" );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindWidthM( in MULTI_ANIMATION_FLOAT animation ) {
            QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );

            QE.Verify( API.QESUIBindGridWidth( m_hPlacer, animation ) != API.HM_FALSE, "绑定布局的宽度方向动画失败", "布局宽度必须是自动布局" );
        }

        /// <summary>
        /// Height binding; the M variant below differs only in taking a multi-animation.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindHeight( in ANIMATION_FLOAT animation ) {
            QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );

            QE.Verify( API.QESUIBindGridHeight( m_hPlacer, animation ) != API.HM_FALSE, "绑定布局的高度方向动画失败", "布局高度必须是自动布局" );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindHeightM( in MULTI_ANIMATION_FLOAT animation ) {
            QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );

            QE.Verify( API.QESUIBindGridHeight( m_hPlacer, animation ) != API.HM_FALSE, "绑定布局的高度方向动画失败", "布局高度必须是自动布局" );
        }

        /// <summary>
        /// Appends one row sized by a unit type (evenly shared by default) and places the box in
        /// it. Returns false without binding if either native step fails.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool AddBox( SUILayoutBox box, LayoutUnitType type = LayoutUnitType.LUT_EVEN, Layout horizontalLayout = Layout.QESUI_L_CENTER, Layout verticalLayout = Layout.QESUI_L_CENTER, THICKNESS margin = default )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );
            QE.Verify( box.BoxHandle != HLAYOUTBOX.Zero, "参数box必须已初始化" );

            // 创建一个GridRow
            uint hGridRow = API.QESUIInsertGridRow( m_hPlacer, API.QESUIGetGridRowCount( m_hPlacer ), 1, type );
            // uint.MaxValue is the row-insert failure value checked here, not a valid row index.
            if ( hGridRow == uint.MaxValue ) {
                return false;
            }
            // The box is bound to column 0 with row and column spans of 1; RemoveBox verifies both
            // spans are still 1.
            nint hGridBinder = API.QESUIBindGridBox( m_hPlacer, box.BoxHandle, hGridRow, 0, 1, 1, horizontalLayout, verticalLayout, margin );
            if ( hGridBinder == HGRID.Zero )
            {
                return false;
            }

            // 绑定Binder指针
            box.AttachBound( hGridBinder );
            return true;
        }

        /// <summary>
        /// Same as the unit-type overload, except the new row gets a fixed length instead of a unit
        /// type.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool AddBox( SUILayoutBox box, uint length, Layout horizontalLayout = Layout.QESUI_L_CENTER, Layout verticalLayout = Layout.QESUI_L_CENTER, THICKNESS margin = default )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );
            QE.Verify( box.BoxHandle != HLAYOUTBOX.Zero, "参数box必须已初始化" );
            // 创建一个GridRow
            uint hGridRow = API.QESUIInsertGridRow( m_hPlacer, API.QESUIGetGridRowCount( m_hPlacer ), 1, length );
            if ( hGridRow == uint.MaxValue ) {
                return false;
            }

            nint hGridBinder = API.QESUIBindGridBox( m_hPlacer, box.BoxHandle, hGridRow, 0, 1, 1, horizontalLayout, verticalLayout, margin );
            if ( hGridBinder == HGRID.Zero )
            {
                return false;
            }

            // 绑定Binder指针
            box.AttachBound( hGridBinder );

            return true;
        }

        /// <summary>
        /// Removes a box added by AddBox together with its row. The box must currently be bound in
        /// this placer.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void RemoveBox( SUILayoutBox box ) {
            QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );
            QE.Verify( box.Handle != HLAYOUTBOX.Zero, "参数box必须已初始化" );

            // 检查Placer中是否包含box，行数是否、列数是否正确
            uint rowIndex, colIndex, rowSpan, colSpan;

            // The row index comes from the box's stored binder rather than from a search, so a box
            // never added here fails this Verify.
            QE.Verify( API.QESUIGetGridBoundInfo( box.GetBound(), out rowIndex, out colIndex, out rowSpan, out colSpan ) == API.HM_TRUE, "只能移除放置器中存在的盒子" );
            QE.Verify( rowSpan == 1 );
            QE.Verify( colSpan == 1 );

            // 先解除绑定，不要先移除行，必须显式调用释放绑定代理的接口，通过回调函数释放句柄
            UnbindBox( box );

            // 移除行
            API.QESUIRemoveGridRow( m_hPlacer, rowIndex, 1 );
        }

        #region 属性：X

        /// <summary>
        /// The setter only succeeds when X is auto-laid-out, and it raises through Verify
        /// otherwise; the getter reads the native value directly.
        /// </summary>
        public float X {
            set {
                QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );
                QE.Verify( API.QESUISetGridX( m_hPlacer, value ) != API.HM_FALSE, "修改布局的X属性失败", "布局X必须是自动布局" );
            }
            get {
                QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );
                return API.QESUIGetGridX( m_hPlacer );
            }
        }

        #endregion

        #region 属性：Y

        /// <summary>
        /// Same contract as X: the set is rejected unless Y is auto-laid-out.
        /// </summary>
        public float Y {
            set {
                QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );
                QE.Verify( API.QESUISetGridY( m_hPlacer, value ) != API.HM_FALSE, "修改布局的Y属性失败", "布局Y必须是自动布局" );
            }
            get {
                QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );
                return API.QESUIGetGridY( m_hPlacer );
            }
        }

        #endregion

        #region 属性：Width

        /// <summary>
        /// Setting Width requires width to be auto-laid-out; reading has no such condition.
        /// </summary>
        public float Width {
            set {
                QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );
                QE.Verify( API.QESUISetGridWidth( m_hPlacer, value ) != API.HM_FALSE, "修改布局的宽度属性失败", "布局宽度必须是自动布局" );
            }
            get {
                QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );
                return API.QESUIGetGridWidth( m_hPlacer );
            }
        }

        #endregion

        #region 属性：Height

        /// <summary>
        /// Setting Height requires height to be auto-laid-out; reading returns the grid's current
        /// value.
        /// </summary>
        public float Height {
            set {
                QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );
                QE.Verify( API.QESUISetGridHeight( m_hPlacer, value ) != API.HM_FALSE, "修改布局的高度属性失败", "布局高度必须是自动布局" );
            }
            get {
                QE.Verify( m_hPlacer != HGRID.Zero, "布局对象必须已初始化" );
                return API.QESUIGetGridHeight( m_hPlacer );
            }
        }

        #endregion
    }

    #endregion
}
