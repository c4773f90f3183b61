/*
 * Holds how mobile data is aggregated: a mode, a period scale and a calendar flag.
 */
using RenveTecCommon.Enum;

namespace RenveTec.Models
{
    public class AggregateSettings
    {
        public MobileAggregationMode AggregateMode { get; set; }
        public MobileAggregationScale AggregatePeriod { get; set; }
        public bool IsCalendar { get; set; }

        /// <summary>
        /// Defaults to cumulative weekly aggregation on a calendar basis.
        /// </summary>
        public AggregateSettings()
        {
            AggregateMode = MobileAggregationMode.Cumul;
            AggregatePeriod = MobileAggregationScale.Weekly;
            IsCalendar = true;
        }

        public AggregateSettings(MobileAggregationMode cumulType, MobileAggregationScale cumulPeriod, bool isCalendar)
        {
            AggregateMode = cumulType;
            AggregatePeriod = cumulPeriod;
            IsCalendar = isCalendar;
        }
    }
}
