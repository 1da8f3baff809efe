/*
 * Draws a split readout from one integer value: SGameChantBalanceContent shows a title, two
 * overlay images and two numbers that add up to 100, and SGameChantBalanceValue draws a blue base
 * arc, a pink arc sized by the game share, and a cursor at the pink arc's end. Both classes store
 * the integer in SetValue and then enter their SIdle state, whose OnEnter builds every element
 * from that stored field. The content class also creates a circular background object in OnCreate
 * and destroys it in OnDestroy, and its SIdle state fails if that background is missing.
 */
using QESUI;
using static QESUI.Layout;
using QuantumControl.Controls;
using System.IO;

namespace QuantumControl.Features
{
    /// <summary>
    /// Text-and-image side of the readout; the blue chat number and the pink game number use the
    /// same colors as the two arcs drawn by SGameChantBalanceValue.
    /// </summary>
    public class SGameChantBalanceContent : SUIClass<SGameChantBalanceContent>
    {
        /// <summary>
        /// Owned background created through Window; SIdle draws it as the bottom layer, and Opacity
        /// forwards to it.
        /// </summary>
        private SInnerCircleBackGround m_pBackGround;
        /// <summary>
        /// Chat share read by SIdle; the game share shown is derived as 100 minus this value.
        /// </summary>
        private int m_Vlaue;

        /// <summary>
        /// Returning false when the background cannot be created reports a failed creation, so the
        /// class is never set up without it.
        /// </summary>
        protected override bool OnCreate()
        {
            m_pBackGround = Window.CreateObject<SInnerCircleBackGround>(SInnerCircleBackGround.ID);
            if (m_pBackGround == null)
            {
                QEDebug.Log.Error("Failed to create game chat balance background.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Destroys the background through the same Window that created it, then clears the field
        /// so a second OnDestroy or a later Opacity call does nothing.
        /// </summary>
        protected override void OnDestroy()
        {
            if (m_pBackGround != null)
            {
                Window.DestroyObject(m_pBackGround);
                m_pBackGround = null;
            }
        }

        /// <summary>
        /// Only the background's opacity changes; the text and images added by SIdle are not
        /// touched here.
        /// </summary>
        public void Opacity(byte opacity)
        {
            if (m_pBackGround == null)
            {
                return;
            }
            m_pBackGround.Opacity(opacity);
        }

        /// <summary>
        /// No range check: values outside 0..100 produce a negative number on one side (for example
        /// 120 shows 120 and -20).
        /// </summary>
        public void SetValue(int value)
        {
            m_Vlaue = value;
            Enter(SIdle.ID);
        }

        /// <summary>
        /// Builds the layout in a fixed order (background, title, chat image, chat number, game
        /// image, game number), and any failed step stops the build by returning false.
        /// </summary>
        private class SIdle : SUIConstructState<SIdle>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                var bgLocator = AddLocator();
                if (bgLocator == null || Class.m_pBackGround == null)
                {
                    QEDebug.Log.Error("Failed to create game chat balance background locator or background is unavailable.");
                    return false;
                }
                // Draws the shared background object's graphic through a locator, so the
                // background itself stays owned by the outer class.
                bgLocator.Resource = Class.m_pBackGround.GetGraphResource();

                var text = AddTextBox();
                if (text == null)
                {
                    QEDebug.Log.Error("Failed to create game chat balance title text.");
                    return false;
                }
                text.DynamicText = "GAME & CHAT BALANCE";
                text.X = 60;
                text.Y = 98;
                text.Height = 80;
                text.Width = 240;
                text.VerticalTextAlignment = QESUI_L_CENTER;
                text.HorizontalTextAlignment = QESUI_L_CENTER;
                text.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                text.TextColor = new SUICOLOR(255, 255, 255);
                text.DynamicFont = new FONT("Bai Jamjuree", 24, true);

                // The image path is relative ("res/chat_overlay.png" on Unix-style systems), so it
                // resolves against the process's working directory.
                var chatImage = LoadImage(Path.Combine("res", "chat_overlay.png"));
                if (chatImage == null)
                {
                    QEDebug.Log.Error("Failed to load game chat balance chat image.");
                    return false;
                }

                var chatLocator = AddLocator();
                if (chatLocator == null)
                {
                    QEDebug.Log.Error("Failed to create game chat balance chat locator.");
                    return false;
                }
                chatLocator.X = 138;
                chatLocator.Y = 198;
                // Both overlay images are drawn at one third of their loaded size, at the same Y
                // and 86 units apart on X.
                chatLocator.Scale = 1f / 3f;
                chatLocator.Resource = chatImage;

                var chatValue = AddTextBox();
                if (chatValue == null)
                {
                    QEDebug.Log.Error("Failed to create game chat balance chat text.");
                    return false;
                }
                // Chat number shows the stored value unchanged, for example 30.
                chatValue.DynamicText = (Class.m_Vlaue).ToString();
                chatValue.X = 95;
                chatValue.Y = 212;
                chatValue.Height = 60;
                chatValue.Width = 90;
                chatValue.VerticalTextAlignment = QESUI_L_CENTER;
                chatValue.HorizontalTextAlignment = QESUI_L_CENTER;
                chatValue.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                chatValue.TextColor = new SUICOLOR(55, 138, 255);
                chatValue.DynamicFont = new FONT("Bai Jamjuree", 28, true);

                var gameImage = LoadImage(Path.Combine("res", "game_overlay.png"));
                if (gameImage == null)
                {
                    QEDebug.Log.Error("Failed to load game chat balance game image.");
                    return false;
                }

                var gameLocator = AddLocator();
                if (gameLocator == null)
                {
                    QEDebug.Log.Error("Failed to create game chat balance game locator.");
                    return false;
                }
                gameLocator.X = 224;
                gameLocator.Y = 198;
                gameLocator.Scale = 1f / 3f;
                gameLocator.Resource = gameImage;

                var gameValue = AddTextBox();
                if (gameValue == null)
                {
                    QEDebug.Log.Error("Failed to create game chat balance game text.");
                    return false;
                }
                // Game number is the remainder to 100, for example a stored 30 shows 70 here.
                gameValue.DynamicText = (100 - (Class.m_Vlaue)).ToString();
                gameValue.X = 179;
                gameValue.Y = 212;
                gameValue.Height = 60;
                gameValue.Width = 90;
                gameValue.VerticalTextAlignment = QESUI_L_CENTER;
                gameValue.HorizontalTextAlignment = QESUI_L_CENTER;
                gameValue.LineBreakMode = LineBreakMode.QESUI_LBM_WORD_WRAP;
                gameValue.TextColor = new SUICOLOR(254, 26, 159);
                gameValue.DynamicFont = new FONT("Bai Jamjuree", 28, true);
                return true;
            }
        }
    }

    /// <summary>
    /// Arc gauge for the same value: the blue base arc spans the whole range and the pink arc
    /// covers the game share, so the blue left uncovered at the far end is the chat share.
    /// </summary>
    public class SGameChantBalanceValue : SUIClass<SGameChantBalanceValue>
    {
        private int m_Vlaue;

        /// <summary>
        /// Stores the chat share and enters SIdle, whose OnEnter draws both arcs and places the
        /// cursor from this value.
        /// </summary>
        public void SetValue(int value)
        {
            m_Vlaue = value;
            Enter(SIdle.ID);
        }

        private class SIdle : SUIConstructState<SIdle>
        {
            protected override bool OnEnter(in EmptyParam? pParam)
            {
                // The gauge runs from 2 to 178 degrees; the 324-unit box at offset 18 puts the
                // arc's center at (180, 180), where the cursor is anchored.
                float cursor_angle_offset = 2f;
                float cursor_angle_width = 176f;
                float x = 18f;
                float y = 18f;
                float Width = 324f;
                float Height = 324f;

                var arc_base = AddArc();
                if (arc_base == null)
                {
                    QEDebug.Log.Error("Failed to create game chat balance base arc.");
                    return false;
                }

                arc_base.X = x;
                arc_base.Y = y;
                arc_base.Width = Width;
                arc_base.Height = Height;
                arc_base.StartAngle = cursor_angle_offset;
                arc_base.SweepAngle = cursor_angle_width;
                arc_base.BorderWidth = 12;
                arc_base.BorderColor = new SUICOLOR(55, 138, 255);
                arc_base.LineCap = LineCap.QESUI_LC_FLAT;


                // End angle of the game arc: 2 + 176 * (100 - value) / 100, so value 30 gives 2 +
                // 123.2 = 125.2, value 0 gives 178 (full cover) and value 100 gives 2 (empty).
                float cursor_angle_end = (cursor_angle_offset + cursor_angle_width * (100 - (Class.m_Vlaue)) / 100f);
                var arc_game = AddArc();
                if (arc_game == null)
                {
                    QEDebug.Log.Error("Failed to create game chat balance value arc.");
                    return false;
                }

                arc_game.X = x;
                arc_game.Y = y;
                arc_game.Width = Width;
                arc_game.Height = Height;
                arc_game.StartAngle = cursor_angle_offset;
                // Sweep is the end angle minus the start, 123.2 for value 30, and it turns
                // negative for values above 100.
                arc_game.SweepAngle = cursor_angle_end - cursor_angle_offset;
                arc_game.BorderWidth = 12;
                arc_game.BorderColor = new SUICOLOR(254, 26, 159);
                arc_game.LineCap = LineCap.QESUI_LC_FLAT;

                // Cursor locator placed at the arc's center so rotating it by Angle sweeps the bar
                // around the ring.
                var lan = AddLocator<Cursor>(Cursor.ID);
                if (lan == null)
                {
                    QEDebug.Log.Error("Failed to create game chat balance cursor locator.");
                    return false;
                }
                lan.X = 180;
                lan.Y = 180;
                // Uses the negated end angle, so value 30 sets Angle to -125.2 and the cursor
                // follows the pink arc's end as the value changes.
                lan.Angle = (-cursor_angle_end);
                return true;
            }
        }

        /// <summary>
        /// The cursor's shape is a small white bar drawn relative to the locator's origin, which
        /// the locator rotates.
        /// </summary>
        private class Cursor : SUIClass<Cursor>
        {
            public class SIdle : SUIConstructState<SIdle>
            {
                protected override bool OnEnter(in EmptyParam? pParam)
                {
                    var round = AddRoundRect();
                    if (round == null)
                    {
                        QEDebug.Log.Error("Failed to create game chat balance cursor round rect.");
                        return false;
                    }
                    // The bar runs from 154 to 170 units along X from the pivot and is 4 units
                    // tall, centered on Y = 0; it crosses the arc's radius of 162 (half of 324).
                    round.X = 180 - 26;
                    round.Y = 0 - 2;
                    round.Width = 16;
                    round.Height = 4;
                    round.CornerRadius = 2;
                    round.BorderWidth = 0;
                    round.FillColor = new SUICOLOR(255, 255, 255);
                    return true;
                }

            }
        }
    }
}
