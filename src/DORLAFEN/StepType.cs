/*
 * Names each step length a shift can use and holds its duration, keeping one shared table from
 * step type to its StepType that Shift reads for durations and names.
 */
using System;
using System.Collections.Generic;

namespace DORLAFEN
{
    public class StepType
    {
        string name_ = "";
        Type type_;
        public string Name { get { return name_;  } }
        public Type TypeId { get { return type_; } }
        TimeSpan time_ = new TimeSpan(0, 0, 0);
        static Dictionary<Type, StepType> types_ = null;
        public StepType(string s, Type t, TimeSpan time) { type_ = t; name_ = s; time_ = time; }
        public TimeSpan Time { get { return time_; } }
        static public Dictionary<Type, StepType> Steps
        {
            get
            {
                // Builds the table on first access only, so later callers all see the same four
                // entries. None maps to a zero duration, which AvailableStep skips and which gives
                // FullTime zero.
                if (types_ == null)
                {
                    types_ = new Dictionary<Type, StepType>();
                    types_.Add(Type.Minute15, new StepType("15 Minute", Type.Minute15, new TimeSpan(0, 15, 0)));
                    types_.Add(Type.Minute30, new StepType("30 Minute", Type.Minute30, new TimeSpan(0, 30, 0)));
                    types_.Add(Type.Hour, new StepType("Hour", Type.Hour, new TimeSpan(1, 0, 0)));
                    types_.Add(Type.None, new StepType("Unknown", Type.None, new TimeSpan(0, 0, 0)));
                }
                return types_;
            }
        }
        public enum Type { None = 0, Hour = 2, Minute30 = 3, Minute15 = 4 };
    }
}
