// ----------------------------------------------------------------------------
// StateUIPath.cs : C# State UI path api
// ----------------------------------------------------------------------------

using System;
using System.Runtime.CompilerServices;
using QEDebug;

// ----------------------------------------------------------------------------
namespace QESUI;
// ----------------------------------------------------------------------------
public class SUILine : SUIPathElement
{
    /// <summary>
    /// Creates the native line as a child of a window and stores the returned handle in m_hPlacer.
    /// Every other member of SUILine checks that handle first, so Create must succeed before any
    /// property or bind call is made on this object.
    /// </summary>
    public bool Create(                              SUIWindow window                                                                                                      )
    {
        // The window must already have its own native handle, because the line is created inside
        // it and the parent handle is passed straight to the library.
        QE.Verify( window.Handle != System.IntPtr.Zero );
        // A second Create on the same object fails this check, so one SUILine maps to at most one
        // native line.
        QE.Verify( m_hPlacer     == System.IntPtr.Zero );

        // Attach() is evaluated before the native call, and its result is handed to the library
        // together with the parent window handle.
        m_hPlacer = API.QESUICreateLine( window.Handle,
                                     Attach() );
        // A zero handle means the library did not create the line. m_GCHandle is freed before
        // returning false, and m_hPlacer is left at zero, so the check above still passes if
        // Create is tried again.
        if ( m_hPlacer == System.IntPtr.Zero )
        {
            m_GCHandle.Free();
            return (false);
        }
        return (true);
    }

    /// <summary>
    /// Creates the line inside a state instead of directly in a window. The generic constraints
    /// only tie the state type to its owning SUIClass; apart from the parent handle, the steps and
    /// failure handling match the window overload.
    /// </summary>
    public bool Create<_Class,
                       _State,
                       _EnterParam>(
                       SUIClass<_Class>.SUIState<_State,
                                                 _EnterParam> state    ) where _Class      : SUIClass<_Class>, new     ()
                                                                         where _State      : SUIClass<_Class>.SUIState<_State,
                                                                                                                       _EnterParam>, new     ()
                                                                         where _EnterParam : struct
    {
        // The state must already hold a native handle in m_hState, so this overload works only
        // after that state has been set up.
        QE.Verify( state.m_hState != System.IntPtr.Zero );
        QE.Verify( m_hPlacer      == System.IntPtr.Zero );

        // The state handle takes the place of the window handle; the result goes into the same
        // m_hPlacer field, so all later members behave the same whichever overload created the
        // line.
        m_hPlacer = API.QESUICreateLineWithinState( state.m_hState,
                                                Attach() );
        if ( m_hPlacer == System.IntPtr.Zero )
        {
            m_GCHandle.Free();
            return (false);
        }
        return (true);
    }
    
    // Start position bind.
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public void BindBeginX(                                     in ANIMATION_FLOAT        animation                                                                   )
    {
        QE.Verify( m_hPlacer != System.IntPtr.Zero );
        // The native bind call sits inside Verify, so a result of HM_FALSE shows up as a failed
        // check rather than being returned to the caller.
        QE.Verify( API.QESUIBindLineBeginX( m_hPlacer,   in animation ) != API.HM_FALSE );
    }

    // Multi start position bind.
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public void BindBeginXM(                                     in MULTI_ANIMATION_FLOAT   animation                                                                  )
    {
        QE.Verify( m_hPlacer != System.IntPtr.Zero );
        // Uses the same native bind name as BindBeginX, with the overload chosen by the
        // MULTI_ANIMATION_FLOAT argument type. Here the argument is passed without the in
        // modifier.
        QE.Verify( API.QESUIBindLineBeginX( m_hPlacer,   animation ) != API.HM_FALSE );
    }

    // Attributes.
    public float BeginX
    {
        // Reads the current value straight from the native line. The getter has no status to
        // check, so it returns whatever the library reports.
        get
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            return API.QESUIGetLineBeginX( m_hPlacer );
        }
        
        // The write goes to the native line at once and is checked against HM_FALSE. No copy of
        // the value is kept on the managed side, so a later get always asks the library again.
        set
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            QE.Verify( API.QESUISetLineBeginX( m_hPlacer,
                                                value ) != API.HM_FALSE );
        }
    }

    // Start position bind.
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public void BindBeginY(                                     in ANIMATION_FLOAT        animation                                                                   )
    {
        QE.Verify( m_hPlacer != System.IntPtr.Zero );
        QE.Verify( API.QESUIBindLineBeginY( m_hPlacer,   in animation ) != API.HM_FALSE );
    }

    // Multi start position bind.
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public void BindBeginYM(                                     in MULTI_ANIMATION_FLOAT   animation                                                                 )
    {
        QE.Verify( m_hPlacer != System.IntPtr.Zero );
        // This is the multi-animation form for the Y start coordinate. It uses the same overload
        // rule as BindBeginXM.
        QE.Verify( API.QESUIBindLineBeginY( m_hPlacer,   animation ) != API.HM_FALSE );
    }

    public float BeginY
    {
        get
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            return API.QESUIGetLineBeginY( m_hPlacer );
        }
        
        set
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            QE.Verify( API.QESUISetLineBeginY( m_hPlacer,
                                                value ) != API.HM_FALSE );
        }
    }

    /// <summary>
    /// EndX and EndY have no bind methods in this class. The end point can only be set directly
    /// through these properties, while the start point also accepts animations.
    /// </summary>
    public float EndX
    {
        get
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            return API.QESUIGetLineEndX( m_hPlacer );
        }
        
        set
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            QE.Verify( API.QESUISetLineEndX( m_hPlacer,
                                                value ) != API.HM_FALSE );
        }
    }

    public float EndY
    {
        get
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            return API.QESUIGetLineEndY( m_hPlacer );
        }
        
        set
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            QE.Verify( API.QESUISetLineEndY( m_hPlacer,
                                                value ) != API.HM_FALSE );
        }
    }

    /// <summary>
    /// The width is an unsigned integer, so negative widths cannot be expressed. SUILine has no
    /// animation bind for width, unlike SUIPath.
    /// </summary>
    public uint BorderWidth
    {
        get
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            return API.QESUIGetLineBorderWidth( m_hPlacer );
        }
        
        set
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            QE.Verify( API.QESUISetLineBorderWidth( m_hPlacer,
                                                value ) != API.HM_FALSE );
        }
    }

    // Border color bind.
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public void BindBorderColor(                                     in ANIMATION_COLOR        animation                                                               )
    {
        // This targets the line's border color through the Bind entry point, while the BorderColor
        // property below uses the Get and Set entry points for the same line.
        QE.Verify( m_hPlacer != System.IntPtr.Zero );
        QE.Verify( API.QESUIBindLineBorderColor( m_hPlacer,   in animation ) != API.HM_FALSE );
    }

    // Multi border color bind.
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public void BindBorderColorM(                                     in MULTI_ANIMATION_COLOR   animation                                                             )
    {
        QE.Verify( m_hPlacer != System.IntPtr.Zero );
        QE.Verify( API.QESUIBindLineBorderColor( m_hPlacer,   animation ) != API.HM_FALSE );
    }

    public SUICOLOR BorderColor
    {
        get
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            return API.QESUIGetLineBorderColor( m_hPlacer );
        }
        
        set
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            QE.Verify( API.QESUISetLineBorderColor( m_hPlacer,
                                                value ) != API.HM_FALSE );
        }
    }

    /// <summary>
    /// LineJoin and LineCap values are passed to and from the library as they are, with no
    /// translation in this wrapper.
    /// </summary>
    public LineJoin LineJoin
    {
        get
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            return API.QESUIGetLineLineJoin( m_hPlacer );
        }
        
        set
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            QE.Verify( API.QESUISetLineLineJoin( m_hPlacer,
                                                value ) != API.HM_FALSE );
        }
    }

    public LineCap LineCap
    {
        get
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            return API.QESUIGetLineLineCap( m_hPlacer );
        }
        
        set
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            QE.Verify( API.QESUISetLineLineCap( m_hPlacer,
                                                value ) != API.HM_FALSE );
        }
    }

}   // end of SUILine class

// ----------------------------------------------------------------------------
public class SUIPath : SUIPathElement
{
    /// <summary>
    /// SUIPath follows the same life cycle as SUILine: it is created once, in a window or a state,
    /// and then used through handle-checked members. In addition, it manages a list of child path
    /// elements held by the native path.
    /// </summary>
    public bool Create(                              SUIWindow window                                                                                                      )
    {
        QE.Verify( window.Handle != System.IntPtr.Zero );
        QE.Verify( m_hPlacer     == System.IntPtr.Zero );

        m_hPlacer = API.QESUICreatePath( window.Handle,
                                     Attach() );
        // Failure is handled as in SUILine.Create. On a zero handle, m_GCHandle is freed and
        // m_hPlacer stays zero, so another Create attempt is allowed.
        if ( m_hPlacer == System.IntPtr.Zero )
        {
            m_GCHandle.Free();
            return (false);
        }
        return (true);    
    }

    /// <summary>
    /// This is the state-scoped version. It needs state.m_hState to be set, and it calls the path
    /// creation entry point that takes a state handle instead of a window handle.
    /// </summary>
    public bool Create<_Class,
                       _State,
                       _EnterParam>(
                       SUIClass<_Class>.SUIState<_State,
                                                 _EnterParam> state    ) where _Class      : SUIClass<_Class>, new     ()
                                                                         where _State      : SUIClass<_Class>.SUIState<_State,
                                                                                                                       _EnterParam>, new     ()
                                                                         where _EnterParam : struct
    {
        QE.Verify( state.m_hState != System.IntPtr.Zero );
        QE.Verify( m_hPlacer      == System.IntPtr.Zero );

        m_hPlacer = API.QESUICreatePathWithinState( state.m_hState,
                                                Attach() );
        if ( m_hPlacer == System.IntPtr.Zero )
        {
            m_GCHandle.Free();
            return (false);
        }
        return (true);
    }

    /// <summary>
    /// Appends an element that was already created to this path, by passing the element's
    /// ElementHandle to the library. Both this path and the element must be created first, which
    /// the two checks enforce. The compiler accepts an SUILine or another SUIPath here, since both
    /// derive from SUIPathElement.
    /// </summary>
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public bool AddElement(                          SUIPathElement       element                                                                                                      )
    {
        QE.Verify( m_hPlacer         != System.IntPtr.Zero );
        QE.Verify( element.ElementHandle  != System.IntPtr.Zero );

        // Unlike the setters, this result is returned rather than verified, so the caller decides
        // what a refused element means. It is true only when the library does not report HM_FALSE.
        return API.QESUIAddPathElement( m_hPlacer,
                                    element.ElementHandle ) != API.HM_FALSE;
    }

    /// <summary>
    /// Asks the library to remove every element from this path. Unlike AddElement, a failure is
    /// reported through Verify rather than through a return value.
    /// </summary>
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public void ClearElements(                                                                                                                                   )
    {
        QE.Verify( m_hPlacer    != System.IntPtr.Zero );

        QE.Verify( API.QESUIClearPathElements( m_hPlacer ) != API.HM_FALSE );
    }

    // Border width bind.
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public void BindBorderWidth(                                     in ANIMATION_UINT32    animation                                                               )
    {
        // Width binds take ANIMATION_UINT32, which matches the uint type of the BorderWidth
        // property below.
        QE.Verify( m_hPlacer != System.IntPtr.Zero );
        QE.Verify( API.QESUIBindPathBorderWidth( m_hPlacer,   in animation ) != API.HM_FALSE );
    }

    // Multi border width bind.
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public void BindBorderWidthM(                                     in MULTI_ANIMATION_UINT32  animation                                                             )
    {
        // This is the multi-animation form of the width bind. The native entry point is the same,
        // and the overload is chosen by the MULTI_ANIMATION_UINT32 argument type.
        QE.Verify( m_hPlacer != System.IntPtr.Zero );
        QE.Verify( API.QESUIBindPathBorderWidth( m_hPlacer,   animation ) != API.HM_FALSE );
    }

    /// <summary>
    /// Reads and writes the path's border width through the path entry points, separate from
    /// SUILine.BorderWidth even though both are uint.
    /// </summary>
    public uint BorderWidth
    {
        get
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            return API.QESUIGetPathBorderWidth( m_hPlacer );
        }
        
        set
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            QE.Verify( API.QESUISetPathBorderWidth( m_hPlacer,
                                                value ) != API.HM_FALSE );
        }
    }

    // Border color bind.
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public void BindBorderColor(                                     in ANIMATION_COLOR        animation                                                               )
    {
        // Binding a color animation to the path border goes through the path-specific entry point.
        // The plain BorderColor property below reads and writes through Get and Set calls.
        QE.Verify( m_hPlacer != System.IntPtr.Zero );
        QE.Verify( API.QESUIBindPathBorderColor( m_hPlacer,   in animation ) != API.HM_FALSE );
    }

    // Multi border color bind.
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public void BindBorderColorM(                                     in MULTI_ANIMATION_COLOR   animation                                                             )
    {
        QE.Verify( m_hPlacer != System.IntPtr.Zero );
        QE.Verify( API.QESUIBindPathBorderColor( m_hPlacer,   animation ) != API.HM_FALSE );
    }

    public SUICOLOR BorderColor
    {
        get
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            return API.QESUIGetPathBorderColor( m_hPlacer );
        }
        
        set
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            QE.Verify( API.QESUISetPathBorderColor( m_hPlacer,
                                                value ) != API.HM_FALSE );
        }
    }

    // Fill color bind.
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public void BindFillColor(                                     in ANIMATION_COLOR        animation                                                               )
    {
        // Fill color exists only on SUIPath; SUILine exposes just a border color. The bind follows
        // the same verify-on-HM_FALSE rule as the other binds.
        QE.Verify( m_hPlacer != System.IntPtr.Zero );
        QE.Verify( API.QESUIBindPathFillColor( m_hPlacer,   in animation ) != API.HM_FALSE );
    }

    // Multi fill color bind.
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    public void BindFillColorM(                                     in MULTI_ANIMATION_COLOR   animation                                                             )
    {
        QE.Verify( m_hPlacer != System.IntPtr.Zero );
        QE.Verify( API.QESUIBindPathFillColor( m_hPlacer,   animation ) != API.HM_FALSE );
    }

    /// <summary>
    /// The fill color is read from and written to the native path directly, with a setter failure
    /// reported through Verify.
    /// </summary>
    public SUICOLOR FillColor
    {
        get
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            return API.QESUIGetPathFillColor( m_hPlacer );
        }
        
        set
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            QE.Verify( API.QESUISetPathFillColor( m_hPlacer,
                                                value ) != API.HM_FALSE );
        }
    }

    /// <summary>
    /// LineCap and LineJoin mirror SUILine's properties but call the path entry points, so they
    /// apply to the path as a whole rather than to any single element added through AddElement.
    /// </summary>
    public LineCap LineCap
    {
        get
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            return API.QESUIGetPathLineCap( m_hPlacer );
        }
        
        set
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            QE.Verify( API.QESUISetPathLineCap( m_hPlacer,
                                                value ) != API.HM_FALSE );
        }
    }

    public LineJoin LineJoin
    {
        get
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            return API.QESUIGetPathLineJoin( m_hPlacer );
        }
        
        set
        {
            QE.Verify( m_hPlacer != System.IntPtr.Zero );
            QE.Verify( API.QESUISetPathLineJoin( m_hPlacer,
                                                value ) != API.HM_FALSE );
        }
    }

}   // end of SUIPath class
