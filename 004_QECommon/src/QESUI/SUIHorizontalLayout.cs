/*
 * Arranges layout boxes side by side in one row by driving a native grid. Create builds the grid,
 * either under a window or inside a state, and verifies that m_hPlacer is not already set. AddBox
 * appends a new column at the end of the grid, binds the box to row 0 of that column and hands the
 * resulting bound handle to the box. RemoveBox reads that bound back to find the column, unbinds
 * the box through the base UnbindBox and deletes the column. Column sizes can be changed later
 * with SetColumnDefinition, and the grid's position and size can be set directly or bound to float
 * animations.
 */
using System;
using System.Runtime.CompilerServices;

namespace QESUI
{
    public class SUIHorizontalLayout : SUILayout
    {
        /// <summary>
        /// Creates the grid under a window. The window handle must be non-zero and this object must
        /// not yet own a grid. spacing and padding go straight to the native grid, and Attach()
        /// ties it to this managed object.
        /// </summary>
        public bool Create( SUIWindow window, uint spacing, THICKNESS padding )
        {
            QEDebug.QE.Verify( window.Handle != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7202, "window.Handle != HENGINE.Zero" );
            // Guards against a second Create on the same object, which would overwrite a live
            // handle.
            QEDebug.QE.Verify( m_hPlacer == (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7203, "m_hPlacer == HGRID.Zero" );
            m_hPlacer = API.QESUICreateGrid( window.Handle, Attach(), 1, 0, 0, spacing, padding );
            if ( m_hPlacer == (IntPtr)0 )
            {
                // A failed native create releases m_GCHandle and reports false. m_hPlacer stays
                // zero, so the guard above still passes on a later call.
                m_GCHandle.Free();
                return false;
            }
            return true;
        }

        /// <summary>
        /// State-scoped variant: the grid is created inside the given state, whose handle must be
        /// non-zero. Otherwise it is identical to the window overload.
        /// </summary>
        public bool Create<_Class, _State, _EnterParam>( SUIClass<_Class>.SUIState<_State, _EnterParam> state, uint spacing, THICKNESS padding ) where _Class :
            SUIClass<_Class>, new() where _State : SUIClass<_Class>.SUIState<_State, _EnterParam>, new() where _EnterParam : struct
        {
            QEDebug.QE.Verify( state.m_hState != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7220, "state.m_hState != HSTATE.Zero" );
            QEDebug.QE.Verify( m_hPlacer == (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7221, "m_hPlacer == HGRID.Zero" );
            m_hPlacer = API.QESUICreateGridWithinState( state.m_hState, Attach(), 1, 0, 0, spacing, padding );
            if ( m_hPlacer == (IntPtr)0 )
            {
                m_GCHandle.Free();
                return false;
            }
            return true;
        }

        #region Bind
        /// <summary>
        /// Binds a float animation to the grid's X. Each bind has a multi-animation twin with the M
        /// suffix that calls the same native function. A native failure is surfaced through Verify
        /// rather than returned.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindX( in ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7236, "m_hPlacer != HGRID.Zero" );
            QEDebug.QE.Verify( API.QESUIBindGridX( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7237, "API.QESUIBindGridX( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindXM( in MULTI_ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7243, "m_hPlacer != HGRID.Zero" );
            QEDebug.QE.Verify( API.QESUIBindGridX( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7244, "API.QESUIBindGridX( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        /// <summary>
        /// Same pattern for Y, and below for Width and Height, each checking the handle first and
        /// verifying the native bind result.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindY( in ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7250, "m_hPlacer != HGRID.Zero" );
            QEDebug.QE.Verify( API.QESUIBindGridY( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7251, "API.QESUIBindGridY( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindYM( in MULTI_ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7257, "m_hPlacer != HGRID.Zero" );
            QEDebug.QE.Verify( API.QESUIBindGridY( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7258, "API.QESUIBindGridY( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindWidth( in ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7264, "m_hPlacer != HGRID.Zero" );
            QEDebug.QE.Verify( API.QESUIBindGridWidth( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7265, "API.QESUIBindGridWidth( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindWidthM( in MULTI_ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7271, "m_hPlacer != HGRID.Zero" );
            QEDebug.QE.Verify( API.QESUIBindGridWidth( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7272, "API.QESUIBindGridWidth( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindHeight( in ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7278, "m_hPlacer != HGRID.Zero" );
            QEDebug.QE.Verify( API.QESUIBindGridHeight( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7279, "API.QESUIBindGridHeight( m_hPlacer, animation ) != API.HM_FALSE" );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void BindHeightM( in MULTI_ANIMATION_FLOAT animation )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7285, "m_hPlacer != HGRID.Zero" );
            QEDebug.QE.Verify( API.QESUIBindGridHeight( m_hPlacer, animation ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7286, "API.QESUIBindGridHeight( m_hPlacer, animation ) != API.HM_FALSE" );
        }
        #endregion

        #region Box
        /// <summary>
        /// Appends a column sized by a layout unit type (LUT_EVEN by default) and places the box in
        /// it. Example: with three columns (indices 0 to 2), the column count 3 is used as the
        /// insert position. The new column therefore gets index 3, and the box is bound at row 0,
        /// column 3, spanning one row and one column. Returns false when the insert yields
        /// uint.MaxValue or the bind yields a zero handle; the box gets its bound only on success.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool AddBox( SUILayoutBox box, LayoutUnitType type = LayoutUnitType.LUT_EVEN, Layout horizontalLayout = Layout.QESUI_L_CENTER, Layout verticalLayout = Layout.QESUI_L_CENTER, THICKNESS margin = default )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7292, "m_hPlacer != HGRID.Zero" );
            QEDebug.QE.Verify( box.BoxHandle != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7293, "box.BoxHandle != HLAYOUTBOX.Zero" );
            // Inserting at the current column count puts the new column to the right of every
            // existing one.
            uint columnIndex = API.QESUIInsertGridColumn( m_hPlacer, API.QESUIGetGridColumnCount( m_hPlacer ), 1, type );
            // uint.MaxValue is how the native insert signals failure.
            if ( columnIndex == uint.MaxValue )
            {
                return false;
            }
            IntPtr bound = API.QESUIBindGridBox( m_hPlacer, box.BoxHandle, 0, columnIndex, 1, 1, horizontalLayout, verticalLayout, margin );
            if ( bound == (IntPtr)0 )
            {
                return false;
            }
            // The box keeps the bound handle. RemoveBox reads its position from it, and UnbindBox
            // detaches it.
            box.AttachBound( bound );
            return true;
        }
        /// <summary>
        /// Same as the other AddBox, but the new column gets a fixed length instead of a unit type.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool AddBox( SUILayoutBox box, uint length, Layout horizontalLayout = Layout.QESUI_L_CENTER, Layout verticalLayout = Layout.QESUI_L_CENTER, THICKNESS margin = default )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7310, "m_hPlacer != HGRID.Zero" );
            QEDebug.QE.Verify( box.BoxHandle != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7311, "box.BoxHandle != HLAYOUTBOX.Zero" );
            uint columnIndex = API.QESUIInsertGridColumn( m_hPlacer, API.QESUIGetGridColumnCount( m_hPlacer ), 1, length );
            if ( columnIndex == uint.MaxValue )
            {
                return false;
            }
            IntPtr bound = API.QESUIBindGridBox( m_hPlacer, box.BoxHandle, 0, columnIndex, 1, 1, horizontalLayout, verticalLayout, margin );
            if ( bound == (IntPtr)0 )
            {
                return false;
            }
            box.AttachBound( bound );
            return true;
        }

        /// <summary>
        /// Removes a box added by AddBox together with its column. The column index is read from
        /// the box's bound before UnbindBox runs, because unbinding detaches that bound from the
        /// box. Spans other than one row by one column fail Verify, which matches how AddBox places
        /// boxes.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void RemoveBox( SUILayoutBox box ) 
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7328, "m_hPlacer != HGRID.Zero" );
            QEDebug.QE.Verify( box.BoxHandle != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7329, "box.BoxHandle != HLAYOUTBOX.Zero" );
            uint rowIndex, colIndex, rowSpan, colSpan;
            QEDebug.QE.Verify( API.QESUIGetGridBoundInfo( box.GetBound(), out rowIndex, out colIndex, out rowSpan, out colSpan ) == 1, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7332, "API.QESUIGetGridBoundInfo( box.GetBound(), out rowIndex, out colIndex, out rowSpan, out colSpan ) == API.HM_TRUE" );
            QEDebug.QE.Verify( rowSpan == 1, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7334, "rowSpan == 1" );
            QEDebug.QE.Verify( colSpan == 1, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7335, "colSpan == 1" );
            // Goes through SUILayout.UnbindBox, which detaches the bound from the box and unbinds
            // it natively.
            UnbindBox( box );
            API.QESUIRemoveGridColumn( m_hPlacer, colIndex, 1 );
        }

        /// <summary>
        /// Changes an existing column to a unit type. Returns true only when the native call
        /// returns 1; the index is not range-checked here.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool SetColumnDefinition( uint index, LayoutUnitType type )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7344, "m_hPlacer != HGRID.Zero" );
            return API.QESUISetGridColumnDefinition( m_hPlacer, index, type ) == 1;
        }
        /// <summary>
        /// Overload that gives the column a fixed length instead of a unit type.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool SetColumnDefinition( uint index, uint length )
        {
            QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7351, "m_hPlacer != HGRID.Zero" );
            return API.QESUISetGridColumnDefinition( m_hPlacer, index, length ) == 1;
        }
        #endregion

        #region Transform
        /// <summary>
        /// The transform properties read and write the native grid directly with no managed copy,
        /// so a getter returns whatever the native side currently holds. Setters assert native
        /// success through Verify.
        /// </summary>
        public float X
        {
            set
            {
                QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7359, "m_hPlacer != HGRID.Zero" );
                QEDebug.QE.Verify( API.QESUISetGridX( m_hPlacer, value ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7360, "API.QESUISetGridX( m_hPlacer, value ) != API.HM_FALSE" );
            }
            get
            {
                QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7365, "m_hPlacer != HGRID.Zero" );
                return API.QESUIGetGridX( m_hPlacer );
            }
        }

        public float Y
        {
            set
            {
                QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7374, "m_hPlacer != HGRID.Zero" );
                QEDebug.QE.Verify( API.QESUISetGridY( m_hPlacer, value ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7375, "API.QESUISetGridY( m_hPlacer, value ) != API.HM_FALSE" );
            }
            get
            {
                QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7380, "m_hPlacer != HGRID.Zero" );
                return API.QESUIGetGridY( m_hPlacer );
            }
        }

        public float Width
        {
            set
            {
                QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7389, "m_hPlacer != HGRID.Zero" );
                QEDebug.QE.Verify( API.QESUISetGridWidth( m_hPlacer, value ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7390, "API.QESUISetGridWidth( m_hPlacer, value ) != API.HM_FALSE" );
            }
            get
            {
                QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7395, "m_hPlacer != HGRID.Zero" );
                return API.QESUIGetGridWidth( m_hPlacer );
            }
        }

        public float Height
        {
            set
            {
                QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7404, "m_hPlacer != HGRID.Zero" );
                QEDebug.QE.Verify( API.QESUISetGridHeight( m_hPlacer, value ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7405, "API.QESUISetGridHeight( m_hPlacer, value ) != API.HM_FALSE" );
            }
            get
            {
                QEDebug.QE.Verify( m_hPlacer != (IntPtr)0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7410, "m_hPlacer != HGRID.Zero" );
                return API.QESUIGetGridHeight( m_hPlacer );
            }
        }
        #endregion
    }
}
