/*
 * Holds a fixed begin and end time; nothing checks that begin precedes end.
 */
using System;

namespace TachoDataService
{
    class DateTimePeriod
    {
        public DateTime Begin { get; }
        public DateTime End { get; }

        public DateTimePeriod(DateTime begin, DateTime end)
        {
            Begin = begin;
            End = end;
        }
    }
}
