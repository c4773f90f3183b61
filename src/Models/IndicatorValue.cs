/*
 * Holds one poste's indicator figures (current, sum, average, min, max) and exposes the one chosen
 * for display, with a status color, a state and a relative layout height. SetDisplay picks the
 * displayed figure from the aggregation mode, and SetValueAndDisplay copies figures from another
 * instance before picking again. SetHexColor must run after either one, so that the color and
 * ValueState match the displayed figure. Colors are read from the running application's resource
 * dictionary.
 */
using RenveTec.Logic;
using RenveTec.Logic.Enum;
using RenveTecCommon.Enum;
using RenveTecCommon.Models;
using System;
using Xamarin.Forms;

namespace RenveTec.Models
{
    public class IndicatorValue : BaseNotifyPropertyChanged
    {
        private double? _displayedValue;
        public string _hexColor = null;
        private string _alertMessage = null;
        private bool _locked = false;

        public MobileIndicatorValueVM VM { get; set; }

        public double? CurrentValue { get; set; }

        public double? SumValue { get; set; }
        
        public double? AverageValue { get; set; }

        public double? MinValue { get; set; }

        public double? MaxValue { get; set; }

        public double? DisplayedValue
        {
            get => _displayedValue;
            set
            {
                Set(ref _displayedValue, value);
                // DisplayedValueString is derived from this value, so its change is raised as
                // well.
                OnPropertyChanged("DisplayedValueString");
            }
        }
        public string DisplayedValueString
        {
            // Shows two decimals rounded away from zero, so 1.125 becomes 1.13, and shows "??"
            // when nothing is displayed.
            get => DisplayedValue.HasValue ? Math.Round((double)DisplayedValue, 2, MidpointRounding.AwayFromZero).ToString() : "??";
        }

        public string HexColor
        {
            get => _hexColor;
            set => Set(ref _hexColor, value);
        }

        public Logic.Enum.ValueState ValueState { get; set; }

        public PosteObject Poste { get; set; }

        private float _heightPercentStore = 0.33f;
        public float HeightPercentStore
        {
            // A fraction of the available space: 0.33 by default and 0.5 after
            // SetValueHeightToDayMode.
            get => _heightPercentStore; set => Set(ref _heightPercentStore, value);
        }

        public FlexBasis HeightPercent
        {
            // The true flag makes the basis relative, so 0.5 means half of the container.
            get=>new FlexBasis(HeightPercentStore, true);
        }

        public string AlertMessage
        {
            get => _alertMessage;
            set => Set(ref _alertMessage, value);
        }
        public bool Locked
        {
            get => _locked;
            set => Set(ref _locked, value);
        }


        public IndicatorValue(MobileIndicatorValueVM vm, MobilePoste poste, Color color)
        {
            this.VM = vm;
            this.HexColor = color.ToHex();
            // CurrentValue is not yet assigned here, so the displayed value starts as null and the
            // string as "??".
            this.SetDisplay(false, null);
            this.Poste = new PosteObject(poste.ToString());
        }

        public void SetDisplay(bool isCumulEnable, MobileAggregationMode? aggregateMode)
        {
            // Cumulative display needs both the flag and a mode. A mode outside the four cases
            // below leaves DisplayedValue unchanged, while non-cumulative display always uses
            // CurrentValue.
            if(isCumulEnable && aggregateMode.HasValue)
            {
                switch (aggregateMode)
                {
                    case MobileAggregationMode.Cumul:
                        DisplayedValue = SumValue;
                        break;
                    case MobileAggregationMode.Average:
                        DisplayedValue = AverageValue;
                        break;
                    case MobileAggregationMode.Min:
                        DisplayedValue = MinValue;
                        break;
                    case MobileAggregationMode.Max:
                        DisplayedValue = MaxValue;
                        break;
                }
            } else
            {
                DisplayedValue = CurrentValue;
            }
        }

        public void SetValueAndDisplay(IndicatorValue newValue, bool isCumulEnable, AggregateSettings aggregate)
        {
            // Copies every figure before choosing again, so the displayed value reflects the new
            // data. HexColor is not recomputed here.
            this.CurrentValue = newValue.CurrentValue;
            this.SumValue = newValue.SumValue;
            this.AverageValue = newValue.AverageValue;
            this.MinValue = newValue.MinValue;
            this.MaxValue = newValue.MaxValue;
            this.SetDisplay(isCumulEnable, aggregate.AggregateMode);
        }
        public void SetValueHeightToDayMode()
        {
            HeightPercentStore = 0.5f;
        }

        public void SetHexColor(bool isCumulEnable, double target, double lowLimit, double highLimit, MobilePositiveWhen positiveType, double tolerance)
        {
            string color;
            // A missing value, or an indicator that is never positive, gets the neutral color and
            // state None and skips the target checks.
            if (this.DisplayedValue == null || positiveType == MobilePositiveWhen.Never)
            {
                this.HexColor = ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["IndicatorNoValue"]).ToHex();
                this.ValueState = Logic.Enum.ValueState.None;
                return;
            }

            // Cumulative figures are compared with no tolerance. Top is good at or above target,
            // Interval is good inside the limits inclusive, and any other type is good at or below
            // target.
            if (isCumulEnable)
            {
                if (positiveType == MobilePositiveWhen.Top)
                {
                    color = this.DisplayedValue >= target ? "IndicatorGoodValue" : "IndicatorBadValue";
                }
                else if (positiveType == MobilePositiveWhen.Interval)
                {
                    color = this.DisplayedValue >= lowLimit && this.DisplayedValue <= highLimit ? "IndicatorGoodValue" : "IndicatorBadValue";
                }
                else
                {
                    color = this.DisplayedValue <= target ? "IndicatorGoodValue" : "IndicatorBadValue";
                }
            } else
            {
                // Tolerance is a percentage that widens the target outward. With target 100 and
                // tolerance 10, Top gives 90 and Bottom gives 110, and limits 10 and 20 widen to 9
                // and 22.
                var tolerancedTarget = positiveType == MobilePositiveWhen.Top ? target - Math.Abs(target * tolerance / 100) : target + Math.Abs(target * tolerance / 100);
                var tolerancedLowLimit = lowLimit - Math.Abs(lowLimit * tolerance / 100);
                var tolerancedHighLimit = highLimit + Math.Abs(highLimit * tolerance / 100);

                // Values between the widened bound and the real bound count as average: for Top
                // with target 100 and tolerance 10, 95 is average, 100 is good and 85 is bad. The
                // average checks run first, and a value equal to the real bound counts as good.
                if (positiveType == MobilePositiveWhen.Bottom && this.DisplayedValue < tolerancedTarget && this.DisplayedValue > target)
                {
                    color = "IndicatorAverageValue";
                }
                else if (positiveType == MobilePositiveWhen.Top && this.DisplayedValue > tolerancedTarget && this.DisplayedValue < target)
                {
                    color = "IndicatorAverageValue";
                }
                else if (positiveType == MobilePositiveWhen.Interval && this.DisplayedValue >= tolerancedLowLimit && this.DisplayedValue < lowLimit)
                {
                    color = "IndicatorAverageValue";
                }
                else if (positiveType == MobilePositiveWhen.Interval && this.DisplayedValue <= tolerancedHighLimit && this.DisplayedValue > highLimit)
                {
                    color = "IndicatorAverageValue";
                }
                else if (positiveType == MobilePositiveWhen.Bottom && this.DisplayedValue <= target)
                {
                    color = "IndicatorGoodValue";
                }
                else if (positiveType == MobilePositiveWhen.Top && this.DisplayedValue >= target)
                {
                    color = "IndicatorGoodValue";
                }
                else if (positiveType == MobilePositiveWhen.Interval && this.DisplayedValue >= lowLimit && this.DisplayedValue <= highLimit)
                {
                    color = "IndicatorGoodValue";
                }
                else
                {
                    color = "IndicatorBadValue";
                }
            }
            
            // The resource must exist and be a Color. The chosen key is then mapped to ValueState.
            this.HexColor = ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources[color]).ToHex();

            switch (color)
            {
                case "IndicatorGoodValue":
                    ValueState = Logic.Enum.ValueState.Good;
                    break;
                case "IndicatorAverageValue":
                    ValueState = Logic.Enum.ValueState.Average;
                    break;
                case "IndicatorBadValue":
                    ValueState = Logic.Enum.ValueState.Bad;
                    break;
                default:
                    ValueState = Logic.Enum.ValueState.None;
                    break;
            }
        }
    }
}
