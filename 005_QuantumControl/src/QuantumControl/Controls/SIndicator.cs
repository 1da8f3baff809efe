/*
 * Draws one arc segment of a ring split into m_Count equal segments separated by fixed gaps,
 * highlighting segment m_Index and optionally stretching it by m_Step. TryGetArcForState turns
 * count, index and step into start and sweep angles. SIdle draws that arc statically and records
 * it in m_StartAngle and m_SweepAngle. SMovingState animates from the recorded angles to new ones
 * over 150 and then returns to SIdle. The public methods only set the shared fields and choose
 * which state to enter.
 */
using QESUI;
using QEDebug;
using System;

namespace QuantumControl.Controls
{
    public class SIndicator : SUIClass<SIndicator>
    {
        private class SIdle : SUIConstructState<SIdle, EmptyParam>
        {
            protected override bool OnEnter(in Nullable<EmptyParam> pParam)
            {
                var arc = AddArc();
                if (arc == null)
                {
                    Log.Error("Failed to create indicator arc.");
                    return false;
                }

                float startAngle, sweepAngle;
                if (!Class.TryGetArcForState(Class.m_Index, Class.m_Step, out startAngle, out sweepAngle))
                {
                    // With a non-positive count the arc is added but keeps its default geometry,
                    // and the recorded angles keep their previous values.
                    return true;
                }
                // 使用示意代码中的精准坐标和配色
                arc.X = 86;
                // The 188-wide box starting at 86 gives 86 + 94 = 180 and a half-width of 94, the
                // values of CENTER_X, CENTER_Y and RADIUS.
                arc.Y = 86;
                arc.Width = 188;
                arc.Height = 188;
                arc.StartAngle = startAngle;
                arc.SweepAngle = sweepAngle;
                // Recording the drawn angles lets the next SMovingState start from what is on
                // screen. It also makes m_SweepAngle non-zero, so UpdateParam animates from then
                // on.
                Class.m_StartAngle = startAngle;
                Class.m_SweepAngle = sweepAngle;
                arc.BorderColor = new SUICOLOR(136, 98, 255);
                arc.BorderWidth = 4;

                return true;
            }
        }

        private class SMovingState : SUIState<SMovingState, EmptyParam>
        {
            protected override bool OnEnter(in Nullable<EmptyParam> pParam)
            {
                float newStart, newSweep;
                if (!Class.TryGetArcForState(Class.m_Index, Class.m_Step, out newStart, out newSweep))
                {
                    Log.Warning("SMovingState: TryGetArcForState failed");
                    return true;
                }

                // 取出当前（旧）角度并覆写为新的目标值
                var oldStart = Class.m_StartAngle;
                var oldSweep = Class.m_SweepAngle;
                // Targets are stored before animating, so a move entered mid-animation starts from
                // this target rather than from the partly drawn arc.
                Class.m_StartAngle = newStart;
                Class.m_SweepAngle = newSweep;

                // After 150 the callback enters SIdle, which redraws the target arc statically.
                var arc = AddArc(150, () =>
                {
                    Enter(SIdle.ID);
                });
                if (arc == null)
                {
                    Log.Error("Failed to create moving indicator arc.");
                    return false;
                }

                // 使用示意代码中的精准坐标和配色
                arc.X = 86;
                arc.Y = 86;
                arc.Width = 188;
                arc.Height = 188;
                arc.BorderColor = new SUICOLOR(136, 98, 255);
                arc.BorderWidth = 4;
                arc.StartAngle = oldStart;
                arc.SweepAngle = oldSweep;

                // 执行正确的跨越角度补充动画
                float effectFrom = NormalizeAngle(oldStart);
                float effectTo = NormalizeAngle(newStart);
                // With 4 segments, moving from index 1 (start 317.74°) to index 2 (start 407.74°)
                // normalises to 317.74 and 47.74. The raw difference of -270 folds to +90, so the
                // start sweeps 90° forward to 407.74 instead of 270° back.
                float deltaAngle = ShortestAngle(effectFrom, effectTo);
                
                // 让起点按照最短路径，平滑地滑向新位置
                float effectEnd = effectFrom + deltaAngle;

                // Only the start follows the shortest path; the sweep interpolates directly
                // between the old and new lengths.
                arc.BindStartAngle(new ANIMATION_FLOAT(effectFrom, effectEnd, SUIEasing.CubicInOut));
                arc.BindSweepAngle(new ANIMATION_FLOAT(oldSweep, newSweep, SUIEasing.CubicInOut));

                return true;
            }


            /// <summary>
            /// Wraps an angle into [0, 360) by whole turns, e.g. -30 becomes 330 and 725 becomes 5.
            /// </summary>
            private float NormalizeAngle(float angle)
            {
                while (angle < 0) angle += 360f;
                while (angle >= 360f) angle -= 360f;
                return angle;
            }

            private float ShortestAngle(float from, float to)
            {
                float diff = NormalizeAngle(to) - NormalizeAngle(from);
                // Folds the difference of two normalised angles, which lies in (-360, 360), into
                // [-180, 180]; exactly ±180 is kept as is.
                if (diff > 180f) diff -= 360f;
                if (diff < -180f) diff += 360f;
                return diff;
            }
        }

        private const float CENTER_X = 180;
        private const float CENTER_Y = 180;
        private const float RADIUS = 94;
        private const float GAP_CHORD = 9;

        private int m_Count;
        private int m_Index;
        private int m_Step;
        private float m_SweepAngle;
        private float m_StartAngle;

        private bool TryGetArcForState(int baseIndex, int step, out float startAngle, out float sweepAngle)
        {
            startAngle = 0;
            sweepAngle = 0;

            if (m_Count <= 0)
            {
                Log.Error("Failed to compute indicator arc state because count is not positive.");
                return false;
            }

            // This is the angle subtended by a 9-unit chord on radius 94: 2·asin(9/188) ≈ 5.49°.
            // Each segment plus one gap spans 360/m_Count, so with 4 segments the sweep is about
            // 84.51° and segment 0 starts at about 227.74°, centred on 270°.
            float gapDeg = 2.0f * (float)Math.Asin(GAP_CHORD / (2.0f * RADIUS)) * 180 / MathF.PI;
            float baseSweepAngle = (360 - m_Count * gapDeg) / m_Count;
            float baseStartAngle = 270 - baseSweepAngle / 2;


            float offsetStart, sweep;
            // Positive steps move the start forward by a sixth of a segment per step while the end
            // advances only 2° per step. Negative steps move the start back 2° and the end back a
            // sixth plus 2° per step. With 4 segments, step 1 gives start 241.83° and sweep
            // 72.43°.
            float moveAngle = baseSweepAngle / 6;
            if (step == 0)
            {
                offsetStart = 0;
                sweep = 0;
            }
            else if (step > 0)
            {
                offsetStart = moveAngle * step;
                sweep = -moveAngle * step + (2 * step);
            }
            else
            {
                offsetStart = (2 * step);
                sweep = moveAngle * step;
            }

            // baseIndex is not wrapped, so the start can exceed 360°; only SMovingState normalises
            // it, and only for the start animation.
            startAngle = baseStartAngle + baseIndex * (baseSweepAngle + gapDeg) + offsetStart;
            sweepAngle = baseSweepAngle + sweep;

            return true;
        }

        protected override bool OnCreate()
        {
            m_StartAngle = 0;
            m_SweepAngle = 0;
            return true;
        }

        public void UpdateParam(int count, int index)
        {
            m_Count = count;
            m_Index = index;
            m_Step = 0;

            // m_SweepAngle is 0 only until SIdle has drawn an arc, so the first call draws
            // directly and later calls animate the change.
            if(m_SweepAngle == 0)
            {
                Enter(SIdle.ID);
            }
            else
            {
                Enter(SMovingState.ID);
            }
            
        }

        public void UpdateItemStep(int index,int step)
        {
            m_Index = index;
            m_Step = step;

            // Always enters the moving state; before any arc has been drawn, it animates from the
            // zeroed angles.
            Enter(SMovingState.ID);
        }

        // 恢复初始状态
        public void Reset()
        {
            // Keeps m_Index and jumps straight to the unstretched arc without animation.
            m_Step = 0;
            Enter(SIdle.ID);
        }
    }
}
