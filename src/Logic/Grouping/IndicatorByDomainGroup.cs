/*
 * Groups the indicators of one domain and counts their values by state. Both SetDisplayedValues
 * overloads first push display settings into every indicator. The second overload also pushes
 * freshly fetched values. Both then call CountShiftSummary so the three counters match what was
 * just set. The counter setters raise change notifications.
 */
using RenveTec.Logic.Enum;
using System.Collections.ObjectModel;

namespace RenveTec.Logic.Grouping
{
    public class IndicatorByDomainGroup : BaseNotifyPropertyChanged
    {
        private int _nbGoodShifts;
        private int _nbAverageShifts;
        private int _nbBadShifts;

        public DomainObject Domain { get; set; }
        public ObservableCollection<Indicator> AssociatedIndicators { get; set; } = new ObservableCollection<Indicator>();

        public int NbGoodShifts
        {
            get => _nbGoodShifts;
            set { Set(ref _nbGoodShifts, value); }
        }
        public int NbAverageShifts
        {
            get => _nbAverageShifts;
            set { Set(ref _nbAverageShifts, value); }
        }
        public int NbBadShifts
        {
            get => _nbBadShifts;
            set { Set(ref _nbBadShifts, value); }
        }

        public IndicatorByDomainGroup(string domainName)
        {
            Domain = new DomainObject(domainName);
        }

        /// <summary>
        /// Recounts from zero on each call, so the counters are replaced, not added to. States
        /// other than Good, Average and Bad are skipped. Example: values Good and Bad on one
        /// indicator and Good and Average on another give 2 good, 1 average and 1 bad.
        /// </summary>
        public void CountShiftSummary()
        {
            int nbGood = 0;
            int nbAverage = 0;
            int nbBad = 0;
            foreach (Indicator indicator in AssociatedIndicators)
            {
                foreach (IndicatorValue value in indicator.Values)
                {
                    switch (value.ValueState)
                    {
                        case ValueState.Good:
                            nbGood++;
                            break;
                        case ValueState.Average:
                            nbAverage++;
                            break;
                        case ValueState.Bad:
                            nbBad++;
                            break;
                        default:
                            break;
                    }
                }
            }

            // The counters are written only after the loop, so each raises at most one
            // notification per recount.
            NbGoodShifts = nbGood;
            NbAverageShifts = nbAverage;
            NbBadShifts = nbBad;
        }

        public void SetDisplayedValues(bool isCumulEnable, AggregateSettings aggregate)
        {
            foreach (Indicator indicator in AssociatedIndicators)
            {
                indicator.SetDisplayedValues(isCumulEnable, aggregate);
            }
            CountShiftSummary();
        }

        /// <summary>
        /// Values are looked up by the indicator's VM ID. An indicator with no entry keeps its
        /// current values and is still counted.
        /// </summary>
        public void SetDisplayedValues(Dictionary<int, Dictionary<MobilePoste, IndicatorValue>> values, bool isCumulEnable, AggregateSettings aggregate)
        {
            foreach (Indicator indicator in AssociatedIndicators)
            {
                if (values.TryGetValue(indicator.VM.ID, out Dictionary<MobilePoste, IndicatorValue> val))
                    indicator.SetDisplayedValues(val, isCumulEnable, aggregate);
            }
            CountShiftSummary();
        }
    }
}
