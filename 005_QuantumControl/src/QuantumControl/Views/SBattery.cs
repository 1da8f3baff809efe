/*
 * Draws a battery gauge as a coloured arc over a dark 40-degree track, plus a round badge holding
 * a battery icon and the level as a percentage. SetLevel and SetCharging store their value and
 * re-enter SIdle, which builds every shape from m_Level and m_IsCharging. Until a setter runs, the
 * defaults are 100 and charging.
 */
using QEDebug;
using QECommon;
using QESUI;
using System.IO;

namespace QuantumControl.Views
{
    public class SBattery : QESUI.SUIClass<SBattery>
    {
        /// <summary>
        /// The level is read as a percentage: SIdle derives the arc sweep, colour band and text
        /// from it.
        /// </summary>
        public void SetLevel( byte level )
        {
            m_Level = level;
            Enter( SIdle.ID );
        }

        public void SetCharging( bool isCharging )
        {
            m_IsCharging = isCharging;
            Enter( SIdle.ID );
        }

        class SIdle : QESUI.SUIClass<SBattery>.SUIConstructState<SIdle, QESUI.EmptyParam>
        {
            protected override bool OnEnter( in EmptyParam? pParam )
            {
                // Both arcs share this 380 by 380 box, so the value arc traces along the
                // background track.
                float x = -10;
                float y = -10;
                float width = 380;
                float height = 380;

                SUIArc? pArc = AddArc();
                if ( pArc == null )
                {
                    Log.Error( "Failed to create battery background arc." );
                    return false;
                }
                pArc.X = x;
                pArc.Y = y;
                pArc.Width = width;
                pArc.Height = height;
                pArc.StartAngle = -65;
                pArc.SweepAngle = 40;
                pArc.BorderWidth = 6;
                pArc.BorderColor = ( 32, 31, 43 );
                pArc.LineCap = LineCap.QESUI_LC_FLAT;

                // Example: level 50 gives endAngle = -65 + 40 * 50 / 100 = -45.
                float endAngle = -65 + 40f * Class.m_Level / 100f;
                SUIArc? pValueArc = AddArc();
                if ( pValueArc == null )
                {
                    Log.Error( "Failed to create battery value arc." );
                    return false;
                }
                pValueArc.X = x; 
                pValueArc.Y = y;
                pValueArc.Width = width;
                pValueArc.Height = height;
                pValueArc.StartAngle = -64.5f;
                // Sweep is endAngle + 65 - 1, so with a start of -64.5 the value arc stays inside
                // the track ends. Level 50 gives 19 degrees, 100 gives 39, and 0 gives -1, clamped
                // to 0; levels 1 and 2 also clamp to 0.
                pValueArc.SweepAngle = System.Math.Max( 0f, endAngle - -65 - 1 );
                pValueArc.BorderWidth = 3;
                SUICOLOR value;
                // Three colour bands: 60 and above, 30 to 59, and below 30.
                if ( Class.m_Level >= 60 )
                {
                    value = ( 0, 241, 192 );
                }else if( Class.m_Level >= 30 )
                {
                    value = ( 255, 221, 0 );
                }
                else
                {
                    value = ( 255, 0, 92 );
                }
                pValueArc.BorderColor = value;
                pValueArc.LineCap = LineCap.QESUI_LC_FLAT;

                SUIEllipse? pEllipse = AddEllipse();
                if ( pEllipse == null )
                {
                    Log.Error( "Failed to create battery indicator ellipse." );
                    return false;
                }
                // The badge circle at (318, 4) with radius 20 sits behind the icon locator at
                // (338, 15) and the 40-wide text box starting at x 318.
                pEllipse.X = 318;
                pEllipse.Y = 4;
                pEllipse.Radius = 20;
                pEllipse.BorderWidth = 0;
                pEllipse.FillColor = ( 32, 31, 43 );

                // The icon file under res/battery is chosen by the charging flag; a failed load
                // ends the state before the locator or text is added.
                SUIImage? pIcon = LoadImage( Path.Combine( "res","battery",Class.m_IsCharging?"charging_battery.png":"battery.png" ), 0.5f, 0.5f );
                if ( pIcon == null )
                {
                    Log.Error( $"Failed to load battery icon image. IsCharging={Class.m_IsCharging}" );
                    return false;
                }
                SUILocator? pLocator = AddLocator();
                if ( pLocator == null )
                {
                    Log.Error( "Failed to create battery icon locator." );
                    return false;
                }
                pLocator.X = 338;
                pLocator.Y = 15;
                // The icon is drawn at one third of its size.
                pLocator.Scale = 1.0f / 3.0f;
                pLocator.Resource = pIcon;

                SUITextBox? pValueText = AddTextBox();
                if ( pValueText == null )
                {
                    Log.Error( "Failed to create battery value text." );
                    return false;
                }
                // Shows the raw level; for example, 75 becomes "75%".
                pValueText.Text = Class.m_Level.ToString() + "%";
                pValueText.X = 318;
                pValueText.Y = 22;
                pValueText.Height = 16;
                pValueText.Width = 40;
                pValueText.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                pValueText.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                pValueText.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                pValueText.TextColor = ( 234, 232, 252 );
                pValueText.DynamicFont = new FONT( "Bai Jamjuree", 12, true, false, false, false );

                return true;
            }
        }

        byte m_Level = 100;
        bool m_IsCharging = true;
    }
}
