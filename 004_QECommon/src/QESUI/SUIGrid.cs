/*
 * Wraps a native grid layout that the handle m_hPlacer refers to, and forwards each call to an API
 * function. One of the two Create overloads must succeed first, either under a window handle or
 * under a state handle, because every other member except GetBoundInfo verifies that m_hPlacer is
 * nonzero. After creation, callers define or insert rows and columns, place boxes in cells with
 * BindBox, and position or size the grid either directly through X, Y, Width and Height or by
 * binding animations. BindBox stores the bound handle on the box, and GetBoundInfo later reads the
 * cell placement back through that handle.
 */
using QEDebug;
using HENGINE = System.IntPtr;
using HGRID = System.IntPtr;
using HLAYOUTBOUND = System.IntPtr;
using HLAYOUTBOX = System.IntPtr;
using HSTATE = System.IntPtr;

namespace QESUI
{
    public class SUIGrid :
        SUILayout
    {
        /// <summary>
        /// Creates the native grid as a child of the given window. The two verifies mean a window
        /// without a handle, or a second Create on the same instance, is rejected before any native
        /// call.
        /// </summary>
        public bool Create( SUIWindow window, uint rowCount, uint colCount, uint rowSpacing, uint colSpacing, THICKNESS padding )
        {
            QE.Verify( window.Handle != HENGINE.Zero, "null window!" );
            QE.Verify( m_hPlacer == HGRID.Zero, "already created!" );
            // Attach() is evaluated before the native call and its result is handed to the grid,
            // which ties the native side to this managed object.
            m_hPlacer = API.QESUICreateGrid( window.Handle, Attach(), rowCount, colCount, rowSpacing, colSpacing, padding );
            if ( m_hPlacer == HGRID.Zero )
            {
                // On failure, m_GCHandle is freed and m_hPlacer stays zero, so the "already
                // created" check still passes if the caller retries.
                m_GCHandle.Free();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same flow as the window overload, but the grid is created inside a state's native
        /// handle. Of the state, only m_hState is used; the generic constraints only make the
        /// parameter type match SUIState.
        /// </summary>
        public bool Create<_Class, _State, _EnterParam>( SUIClass<_Class>.SUIState<_State, _EnterParam> state, uint rowCount, uint colCount, uint rowSpacing, uint colSpacing, THICKNESS padding )
            where _Class : SUIClass<_Class>, new()
            where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new()
            where _EnterParam : struct
        {
            QE.Verify( state.m_hState != HSTATE.Zero, "window is not created!" );
            QE.Verify( m_hPlacer == HGRID.Zero, "already created!" );
            m_hPlacer = API.QESUICreateGridWithinState( state.m_hState, Attach(), rowCount, colCount, rowSpacing, colSpacing, padding );
            if ( m_hPlacer == HGRID.Zero )
            {
                // This failure path frees m_GCHandle and leaves m_hPlacer zero, matching the
                // window overload.
                m_GCHandle.Free();
                return false;
            }
            return true;

        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void BindX( in ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            // Success means any result other than HM_FALSE, so the bind is only checked for
            // failure.
            QE.Verify( API.QESUIBindGridX( m_hPlacer, animation ) != API.HM_FALSE );
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void BindXM( in MULTI_ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            QE.Verify( API.QESUIBindGridX( m_hPlacer, animation ) != API.HM_FALSE );
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void BindY( in ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            QE.Verify( API.QESUIBindGridY( m_hPlacer, animation ) != API.HM_FALSE );
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void BindYM( in MULTI_ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            QE.Verify( API.QESUIBindGridY( m_hPlacer, animation ) != API.HM_FALSE );
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void BindWidth( in ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            QE.Verify( API.QESUIBindGridWidth( m_hPlacer, animation ) != API.HM_FALSE );
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void BindWidthM( in MULTI_ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            QE.Verify( API.QESUIBindGridWidth( m_hPlacer, animation ) != API.HM_FALSE );
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void BindHeight( in ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            QE.Verify( API.QESUIBindGridHeight( m_hPlacer, animation ) != API.HM_FALSE );
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void BindHeightM( in MULTI_ANIMATION_FLOAT animation )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            QE.Verify( API.QESUIBindGridHeight( m_hPlacer, animation ) != API.HM_FALSE );
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public bool SetRowDefinition( uint index, LayoutUnitType type )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            return API.QESUISetGridRowDefinition( m_hPlacer, index, type ) == API.HM_TRUE;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public bool SetRowDefinition( uint index, uint length )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            return API.QESUISetGridRowDefinition( m_hPlacer, index, length ) == API.HM_TRUE;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public bool SetColumnDefinition( uint index, LayoutUnitType type )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            return API.QESUISetGridColumnDefinition( m_hPlacer, index, type ) == API.HM_TRUE;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public bool SetColumnDefinition( uint index, uint length )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            return API.QESUISetGridColumnDefinition( m_hPlacer, index, length ) == API.HM_TRUE;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public uint InsertRow( uint index, uint count, LayoutUnitType type )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            return API.QESUIInsertGridRow( m_hPlacer, index, count, type );
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public uint InsertRow( uint index, uint count, uint length )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            return API.QESUIInsertGridRow( m_hPlacer, index, count, length );
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public uint RemoveRow( uint index, uint count )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            return API.QESUIRemoveGridRow( m_hPlacer, index, count );
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public uint InsertColumn( uint index, uint count, LayoutUnitType type )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            return API.QESUIInsertGridColumn( m_hPlacer, index, count, type );
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public uint InsertColumn( uint index, uint count, uint length )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            return API.QESUIInsertGridColumn( m_hPlacer, index, count, length );
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public uint RemoveColumn( uint index, uint count )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            return API.QESUIRemoveGridColumn( m_hPlacer, index, count );
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
        public bool BindBox(SUILayoutBox box, uint rowIndex = 0, uint colIndex = 0, uint rowSpan = 1, uint colSpan = 1,
            Layout horizontalLayout = Layout.QESUI_L_CENTER, Layout verticalLayout = Layout.QESUI_L_CENTER, THICKNESS margin = default )
        {
            QE.Verify( m_hPlacer != HGRID.Zero, "Grid is not created!" );
            // The box must already have its own native handle, separate from the grid's.
            QE.Verify( box.BoxHandle != HLAYOUTBOX.Zero, "Box is not created!" );
            var hBound = API.QESUIBindGridBox(m_hPlacer, box.BoxHandle, rowIndex, colIndex,
                                                  rowSpan, colSpan, horizontalLayout, verticalLayout, margin);
            // A zero bound handle means the bind failed. In that case the box is left without a
            // new bound and false is returned.
            if ( hBound == HLAYOUTBOUND.Zero )
            {
                return false;
            }
            // The bound handle is stored on the box so that GetBoundInfo and other box code can
            // reach this placement later.
            box.AttachBound( hBound );
            return true;
        }
        /// <summary>
        /// Reads row, column and spans back from the box's bound handle alone, so it does not check
        /// or use this grid's m_hPlacer. The box must have been bound first.
        /// </summary>
        public void GetBoundInfo(SUILayoutBox box, out uint rowIndex, out uint colIndex, out uint rowSpan, out uint colSpan)
        {
            QE.Verify( box.GetBound() != HLAYOUTBOUND.Zero, "Box is not bound!" );
            API.QESUIGetGridBoundInfo( box.GetBound(), out rowIndex, out colIndex, out rowSpan, out colSpan );
        }
        /// <summary>
        /// Reads the grid's X from the native side on each get. The set verifies that the native
        /// setter did not return HM_FALSE.
        /// </summary>
        public float X
        {
            get
            {
                QE.Verify( m_hPlacer != HGRID.Zero, "not created!" );
                return API.QESUIGetGridX( m_hPlacer );
            }
            set
            {
                QE.Verify( m_hPlacer != HGRID.Zero, "not created" );
                QE.Verify( API.QESUISetGridX( m_hPlacer, value ) != API.HM_FALSE );
            }
        }
        /// <summary>
        /// Y works like X: it has no managed backing field, and each access goes to the native
        /// grid.
        /// </summary>
        public float Y
        {
            get
            {
                QE.Verify( m_hPlacer != HGRID.Zero, "not created!" );
                return API.QESUIGetGridY( m_hPlacer );
            }
            set
            {
                QE.Verify( m_hPlacer != HGRID.Zero, "not created" );
                QE.Verify( API.QESUISetGridY( m_hPlacer, value ) != API.HM_FALSE );
            }
        }
        /// <summary>
        /// Width is read and written directly on the native grid, as X and Y are.
        /// </summary>
        public float Width
        {
            get
            {
                QE.Verify( m_hPlacer != HGRID.Zero, "not created!" );
                return API.QESUIGetGridWidth( m_hPlacer );
            }
            set
            {
                QE.Verify( m_hPlacer != HGRID.Zero, "not created" );
                QE.Verify( API.QESUISetGridWidth( m_hPlacer, value ) != API.HM_FALSE );
            }
        }
        /// <summary>
        /// Height follows the same get and set pattern as Width.
        /// </summary>
        public float Height
        {
            get
            {
                QE.Verify( m_hPlacer != HGRID.Zero, "not created!" );
                return API.QESUIGetGridHeight( m_hPlacer );
            }
            set
            {
                QE.Verify( m_hPlacer != HGRID.Zero, "not created" );
                QE.Verify( API.QESUISetGridHeight( m_hPlacer, value ) != API.HM_FALSE );
            }
        }
    } // endof public class SUIGrid : public SUILayout
} // QESUI
