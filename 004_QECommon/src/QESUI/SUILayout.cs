/*
 * Base for layouts, adding UnbindBox, which detaches a box's bound and asks the native layout to
 * unbind it, verifying success.
 */
using System.Runtime.CompilerServices;

namespace QESUI
{
    public class SUILayout : SUILayoutBox
    {
        #region Unbind
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public void UnbindBox( SUILayoutBox box )
        {
            QEDebug.QE.Verify( API.QESUIUnbindLayoutBox( m_hPlacer, box.DetachBound() ) != 0, "", "", "C:\\work\\quantum\\code\\quantum-bak\\src\\02_osal\\Include\\csharp\\StateUI.cs", 7193, "API.QESUIUnbindLayoutBox( m_hPlacer, box.DetachBound() ) != API.HM_FALSE" );
        }
        #endregion
    }
}
