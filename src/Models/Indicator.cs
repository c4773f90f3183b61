/*
 * Binds one indicator's view model to its per-poste IndicatorValue items and derives display text,
 * a sum or average, and the target used for coloring. AssociateValues replaces the whole value set
 * from a dictionary keyed by indicator ID, while the SetDisplayedValues overloads refresh the
 * existing items in place. Every path narrows cumulative mode to the indicator's active
 * aggregation modes, lets each value pick its displayed figure, then calls SetValueHexColor, which
 * also sets CurrentCumulTarget for FormattedTarget.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RenveTec.Logic;
using RenveTec.ViewModels.Dashboard;
using RenveTecCommon.Enum;
using RenveTecCommon.Models;
using Xamarin.Forms;

namespace RenveTec.Models
{
    public class Indicator : BaseNotifyPropertyChanged
    {
        public MobileIndicatorVM VM { get; set; }
        public DomainObject Domain { get; set; }
        public ObservableCollection<IndicatorValue> Values { get; set; } = new ObservableCollection<IndicatorValue>();

        public IndicatorCardVM Dimensions { get; set; }

        /// <summary>
        /// Bottom-positive indicators show the "Limit" label and all others show "Target".
        /// </summary>
        public string TargetText
        {
            get
            {
                if (this.VM.PositiveType == MobilePositiveWhen.Bottom)
                {
                    return TranslateManager.GetString("Limit");
                }
                return TranslateManager.GetString("Target");
            }
        }

        private MobileAggregationPeriodTarget _currentCumulTarget;
        public MobileAggregationPeriodTarget CurrentCumulTarget
        {
            get { return _currentCumulTarget; }
            set { Set(ref _currentCumulTarget, value); OnPropertyChanged(nameof(FormattedTarget)); }
        }

        public string FormattedTarget
        {
            get
            {
                // A selected per-period cumulative target overrides the indicator's own values. An
                // Interval indicator with limits 10 and 20 reads "[10;20]".
                var target = CurrentCumulTarget == null ? VM.Target : CurrentCumulTarget.Target;
                var lowLimit = CurrentCumulTarget == null ? VM.LowLimit : CurrentCumulTarget.LowLimit;
                var highLimit = CurrentCumulTarget == null ? VM.HighLimit : CurrentCumulTarget.HighLimit;

                if (this.VM.PositiveType == MobilePositiveWhen.Interval)
                {
                    return "[" + lowLimit + ";" + highLimit + "]";
                }
                return target.ToString();
            }
        }

        public string SumOrAverageLabel
        {
            // Percentage indicators are labelled as an average and all others as a sum, matching
            // SumOrAverage.
            get { return VM.Format == MobileIndicatorFormat.Percentage ? TranslateManager.GetString("AVERAGE") : TranslateManager.GetString("SUM"); }
        }

        public double SumOrAverage
        {
            get
            {
                // Stays null only when a percentage indicator has no value at all, and then 0 is returned.
                double? value = null;
                // Averages only the values that are present: 80, none and 90 give 170 divided by
                // 2, which is 85. A null first value leaves the total empty, so the next present
                // value starts it.
                if(VM.Format == MobileIndicatorFormat.Percentage)
                {
                    foreach(var indValue in Values)
                    {
                        if(!value.HasValue)
                        {
                            value = indValue.DisplayedValue;
                        } else
                        {
                            value = value + (indValue.DisplayedValue ?? 0);
                        }
                    }
                    value /= Values.Count(v => v.DisplayedValue.HasValue);
                } else
                {
                    value = 0;
                    foreach (var indValue in Values)
                    {
                        // Shifts without a value add nothing.
                        value = value + (indValue.DisplayedValue ?? 0);
                    }
                }
                return value.HasValue ? Math.Round((double)value, 2, MidpointRounding.AwayFromZero) : 0;
            }
        }

        public string FullName { get { return VM.Name + " (" + VM.Unit + ")"; } }


        public Indicator(MobileIndicatorVM vm, ObservableCollection<IndicatorValue> values)
        {
            this.VM = vm;
            this.Domain = new DomainObject(vm.Domain.ToString());
            this.Values = values;
            this.Dimensions = new IndicatorCardVM();
        }

        public bool AssociateValues(Dictionary<int, Dictionary<MobilePoste, IndicatorValue>> values, bool isCumulEnable, AggregateSettings aggregate)
        {
            // Cumulative display is used only when it is requested and the indicator lists the
            // current aggregation mode among its active modes.
            isCumulEnable = isCumulEnable && VM.ActiveAggregationModes.Any(aam => aam == aggregate.AggregateMode);

            // Starts empty, so a null dictionary or a missing entry for this indicator leaves no
            // values. The method always returns true.
            Values = new ObservableCollection<IndicatorValue>();
            if (values != null && values.TryGetValue(this.VM.ID, out Dictionary<MobilePoste, IndicatorValue> newValueDictionary))
            {
                Values = new ObservableCollection<IndicatorValue>(newValueDictionary.Values.ToList());
            }

            foreach (var value in Values)
            {
                value.SetDisplay(isCumulEnable, aggregate.AggregateMode);
                // Day-per-month indicators get a flex height of 0.5 instead of the default 0.33.
                if(VM.DisplayMode == MobileIndicatorDisplayMode.DayPerMonth)
                {
                    value.SetValueHeightToDayMode();
                }
                SetValueHexColor(value, isCumulEnable, aggregate);
            }

            return true;
        }

        public void SetDisplayedValues(bool isCumulEnable, AggregateSettings aggregate)
        {
            isCumulEnable = isCumulEnable && VM.ActiveAggregationModes.Any(aam => aam == aggregate.AggregateMode);

            // Recomputes display and color from the values already held; unlike AssociateValues,
            // it leaves heights untouched.
            foreach (var value in Values)
            {
                value.SetDisplay(isCumulEnable, aggregate.AggregateMode);
                SetValueHexColor(value, isCumulEnable, aggregate);
            }
        }

        public void SetDisplayedValues(Dictionary<MobilePoste, IndicatorValue> newValues, bool isCumulEnable, AggregateSettings aggregate)
        {
            isCumulEnable = isCumulEnable && VM.ActiveAggregationModes.Any(aam => aam == aggregate.AggregateMode);

            foreach (var value in Values)
            {
                // Matches items by parsing the poste name back to MobilePoste, and an unparsable
                // name falls back to the enum's default value. Items with no entry in newValues
                // keep their old figures and color.
                Enum.TryParse(value.Poste.Name, out MobilePoste poste);
                if (newValues.TryGetValue(poste, out IndicatorValue newValue))
                {
                    value.SetValueAndDisplay(newValue, isCumulEnable, aggregate);
                    SetValueHexColor(value, isCumulEnable, aggregate);
                }
            }
        }

        /// <summary>
        /// Uses the indicator's own target and limits unless cumulative mode is active, the
        /// indicator is aggregated and the mode is Cumul. In that case, the first
        /// AggregationPeriodTargets entry whose Scale matches the period replaces them and becomes
        /// CurrentCumulTarget. The reset to null first makes a missing period target fall back to
        /// the indicator values.
        /// </summary>
        public void SetValueHexColor(IndicatorValue value, bool isCumulEnable, AggregateSettings aggregate)
        {
            var target = VM.Target;
            var lowLimit = VM.LowLimit;
            var highLimit = VM.HighLimit;

            
            this.CurrentCumulTarget = null;
            if (isCumulEnable && VM.IsAggregated && aggregate.AggregateMode == MobileAggregationMode.Cumul)
            {
                var currentAggregate = VM.AggregationPeriodTargets.Where(apt => apt.Scale == aggregate.AggregatePeriod).FirstOrDefault();
                if(currentAggregate != null)
                {
                    target = currentAggregate.Target;
                    lowLimit = currentAggregate.LowLimit;
                    highLimit = currentAggregate.HighLimit;
                    this.CurrentCumulTarget = currentAggregate;
                }
            }
            value.SetHexColor(isCumulEnable, target, lowLimit, highLimit, VM.PositiveType, VM.Tolerance);
            OnPropertyChanged(nameof(this.SumOrAverage));

        }
    }
}
