/*
 * Models a shift as a start time plus a whole number of units of one step length, so its end is
 * always derived as start plus units times the step's duration. StepType.Steps supplies each
 * step's duration and name for the end time, the text summaries and the search for the longest
 * step fitting both ends.
 */
using System;

namespace DORLAFEN
{
    public class Shift 
    {
        private TimeSpan start_ = new TimeSpan(0, 0, 0);
        private uint length_;
        private StepType.Type step_ = StepType.Type.Minute15;
        public DTime DBStart { get { return new DTime(new DateTime(Start.Ticks)); } }
        /// <summary>
        /// Exposes the step's numeric enum value, so Minute15 gives 4.
        /// </summary>
        public uint DBStep { get { return (uint)Step; } }
        public uint DBLength { get { return Length; } }
        /// <summary>
        /// Intervals count as half-open, so 9:00-10:00 and 10:00-11:00 do not conflict, but
        /// 9:00-10:30 and 10:00-11:00 do. A null shift, or one whose start lies after its end,
        /// counts as conflicting.
        /// </summary>
        public static bool Conflicted(Shift s1, Shift s2)
        {
            bool conflicted = true;
            if (s1 != null && s2 != null)
                if (s1.StartTime <= s1.EndTime && s2.StartTime <= s2.EndTime)
                    conflicted = !((s1.EndTime <= s2.StartTime) || (s2.EndTime <= s1.StartTime));
            return conflicted;
        }
        public Shift Copy { get { return new Shift(step_, start_, length_); } }
        public string UnitsInfo { get { return string.Format("{0}U", Length); } }
        /// <summary>
        /// For 6 units of 15 Minute steps this reads "6U by 15 Minute".
        /// </summary>
        public string LengthInfo { get { return string.Format("{0}U by {1}", Length, StepType.Steps[step_].Name); } }
        public string Info
        {
            get
            {
                return string.Format("{0} - {1}, {2}U by {3}", DTime.ToPM_AM_Time(StartTime), DTime.ToPM_AM_Time(EndTime), Length,StepType.Steps[step_].Name);
            }
        }
        public string IntervalInfo { get { return string.Format("{0} - {1}", DTime.ToPM_AM_Time(StartTime), DTime.ToPM_AM_Time(EndTime)); } }
        public TimeSpan StartTime { get { return start_; } }
        /// <summary>
        /// Picks the longest step whose duration divides both the start and the end exactly,
        /// skipping zero-length steps. Start 9:00 and end 10:30 give 30 Minute, since Hour does not
        /// divide 10:30; a start of 9:05 fits none and yields null.
        /// </summary>
        public StepType AvailableStep
        {
            get
            {
                StepType.Type t = StepType.Type.None;
                foreach (StepType s in StepType.Steps.Values)
                {
                    if (s.Time.Ticks == 0) continue;
                    if ((Start.Ticks % s.Time.Ticks) == 0)
                    {
                        if ((EndTime.Ticks % s.Time.Ticks) == 0)
                        {
                            if (t == StepType.Type.None) t = s.TypeId;
                            else if (StepType.Steps[t].Time < s.Time) t = s.TypeId;
                        }
                    }
                }
                if (t != StepType.Type.None)
                    return StepType.Steps[t];
                return null;
            }
        }
        /// <summary>
        /// Units times the step duration, so 6 units of 15 Minute give 1:30, and the None step
        /// always gives zero.
        /// </summary>
        public TimeSpan FullTime { get { return new TimeSpan(StepType.Steps[step_].Time.Ticks * length_); } }
        /// <summary>
        /// The setter keeps whole steps only. Start 9:00 and end 10:40 with 15 Minute steps give 6
        /// units, which end at 10:30. An end before the start gives 0 units.
        /// </summary>
        public TimeSpan EndTime { get { return StartTime + FullTime; } set { length_ = (uint)(Math.Max(0, (value - start_).Ticks) / StepType.Steps[step_].Time.Ticks); } }
        public TimeSpan Start { get { return start_; } set { start_ = value; } }
        public uint Length { get { return length_; } set { length_ = value; } }
        public StepType.Type Step { get { return step_; } set { step_ = value; } }
        public Shift(StepType.Type step, TimeSpan start, uint length)
        {
            step_ = step;
            start_ = start;
            length_ = length;
        }
    }
}
