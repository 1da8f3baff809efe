using QEDebug;
using QECommon;
using QESUI;
using System.IO;

namespace QuantumControl.Views
{
    public class SBattery : QESUI.SUIClass<SBattery>
    {
        public void SetVolume( byte volume )
        {
            m_Vloume = volume;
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
                float x = -10;
                float y = -10;
                float rad = 380;
                float radx = 380;

                SUIArc? pArc = AddArc();
                if ( pArc == null )
                {
                    Log.Error( "Failed to create battery background arc." );
                    return false;
                }
                pArc.X = x;
                pArc.Y = y;
                pArc.Width = rad;
                pArc.Height = radx;
                pArc.StartAngle = -65;
                pArc.SweepAngle = 40;
                pArc.BorderWidth = 6;
                pArc.BorderColor = ( 32, 31, 43 );
                pArc.LineCap = LineCap.QESUI_LC_FLAT;

                float endAngle = -65 + 40f * Class.m_Vloume / 100f;
                SUIArc? pArconary = AddArc();
                if ( pArconary == null )
                {
                    Log.Error( "Failed to create battery value arc." );
                    return false;
                }
                pArconary.X = x; 
                pArconary.Y = y;
                pArconary.Width = rad;
                pArconary.Height = radx;
                pArconary.StartAngle = -64.5f;
                pArconary.SweepAngle = System.Math.Max( 0f, endAngle - -65 - 1 );
                pArconary.BorderWidth = 3;
                SUICOLOR value;
                if ( Class.m_Vloume >= 60 )
                {
                    value = ( 0, 241, 192 );
                }else if( Class.m_Vloume >= 30 )
                {
                    value = ( 255, 221, 0 );
                }
                else
                {
                    value = ( 255, 0, 92 );
                }
                pArconary.BorderColor = value;
                pArconary.LineCap = LineCap.QESUI_LC_FLAT;

                SUIEllipse? pEllipi = AddEllipse();
                if ( pEllipi == null )
                {
                    Log.Error( "Failed to create battery indicator ellipse." );
                    return false;
                }
                pEllipi.X = 318;
                pEllipi.Y = 4;
                pEllipi.Radius = 20;
                pEllipi.BorderWidth = 0;
                pEllipi.FillColor = ( 32, 31, 43 );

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
                pLocator.Scale = 1.0f / 3.0f;
                pLocator.Resource = pIcon;

                SUITextBox? pTxtbox = AddTextBox();
                if ( pTxtbox == null )
                {
                    Log.Error( "Failed to create battery value text." );
                    return false;
                }
                pTxtbox.Text = Class.m_Vloume.ToString() + "%";
                pTxtbox.X = 318;
                pTxtbox.Y = 22;
                pTxtbox.Height = 16;
                pTxtbox.Width = 40;
                pTxtbox.VerticalTextAlignment = Layout.QESUI_L_CENTER;
                pTxtbox.HorizontalTextAlignment = Layout.QESUI_L_CENTER;
                pTxtbox.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                pTxtbox.TextColor = ( 234, 232, 252 );
                pTxtbox.DynamicFont = new FONT( "Bai Jamjuree", 12, true, false, false, false );

                return true;
            }
        }

        byte m_Vloume = 100;
        bool m_IsCharging = true;
    }
}
