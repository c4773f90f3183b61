/*
 * Offers the choices for a cumulative aggregation setting: every aggregation mode except Count,
 * every scale except AllTime with Day preselected, and a Calendar or Sliding range. Confirming
 * reads the three current selections into one AggregateSettings and passes it to
 * UpdateAggregateCommand, which the owner has to assign before the confirm command runs.
 */
using RenveTec.Logic.SelectionComponents;
using RenveTec.Models;
using RenveTecCommon.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenveTec.ViewModels.Dashboard
{
    class CumulSettingsVM : BaseVM
    {
        public ICommand ConfirmCumulSettings { get; set; }
        public ICommand UpdateAggregateCommand { get; set; }
        public ObjectSelection<MobileAggregationMode> CumulType { get; set; } = new();
        public ObjectSelection<MobileAggregationScale> PeriodType { get; set; } = new();
        public ObjectSelection<string> PeriodRange { get; set; } = new();

        public CumulSettingsVM()
        {
            ConfirmCumulSettings = new Command(() => SendAggregateSettings());

            var aggregationModes = ((MobileAggregationMode[])Enum.GetValues(typeof(MobileAggregationMode)));
            // inhibate count mode
            aggregationModes = aggregationModes.Except(new[] { MobileAggregationMode.Count }).ToArray();
            CumulType = new(aggregationModes.ToList(), null, true);
            var aggregationScale = ((MobileAggregationScale[])Enum.GetValues(typeof(MobileAggregationScale)));
            // inhibate All time type
            aggregationScale = aggregationScale.Except(new[] { MobileAggregationScale.AllTime }).ToArray();
            PeriodType = new(aggregationScale.ToList(), null, true);
            // The default is chosen by key, and the key is the enum member's name as text, here
            // "Day".
            PeriodType.SetSelectedKey(MobileAggregationScale.Day.ToString());

            var periodRange = new List<string>() { "Calendar", "Sliding"};

            PeriodRange = new(periodRange);
        }

        public void SendAggregateSettings()
        {
            var aggregationMode = CumulType.Selected.ObjectItem;
            var aggregationScale = PeriodType.Selected.ObjectItem;
            // Only the exact string "Calendar" gives true; "Sliding" gives false, so the range is
            // a calendar flag.
            var calendarRange = PeriodRange.Selected.ObjectItem == "Calendar";
            AggregateSettings aggregateSettings = new(aggregationMode, aggregationScale, calendarRange);

            // The owner's command decides through CanExecute whether the settings are applied at
            // all.
            if (UpdateAggregateCommand.CanExecute(aggregateSettings))
                UpdateAggregateCommand.Execute(aggregateSettings);
        }

    }
}
