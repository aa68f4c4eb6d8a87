/*
 * Holds one activity span with its slot, activity, inserted and crew values, a begin time and a
 * tag, all fixed at construction except the end time, which stays settable.
 */
using System;

namespace Selriren.Zalvinia.CardReport.Common
{
    public class ActivityInterval
    {
        private readonly int _slot;
        private readonly Activities _activity;

        private readonly int _inserted;
        private readonly int _crew;
        private readonly DateTime _begin;
        /// <summary>
        /// The only non-readonly field, written by the constructor and later through the End
        /// setter.
        /// </summary>
        private DateTime _end;

        public string Tag { get; }

        /// <summary>
        /// Stores every argument as given; nothing compares begin with end or checks the tag.
        /// </summary>
        public ActivityInterval(int slot, Activities activity,
            int inserted, int crew, DateTime begin, DateTime end, string tag)
        {
            Tag = tag;
            _slot = slot;
            _activity = activity;
            _inserted = inserted;
            _crew = crew;
            _begin = begin;
            _end = end;
        }

        public int Slot
        {
            get { return _slot; }
        }

        public Activities Activity
        {
            get { return _activity; }
        }

        public int Inserted
        {
            get { return _inserted; }
        }

        public int Crew
        {
            get { return _crew; }
        }

        public DateTime Begin
        {
            get { return _begin; }
        }

        public DateTime End
        {
            get { return _end; }
            set { _end = value; }
        }
    }
}
