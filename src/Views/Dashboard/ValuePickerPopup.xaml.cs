/*
 * Code-behind for a popup where the user enters indicator values for a date, checks each typed
 * number against that indicator's bounds, and sends updates or deletions. The constructor fills
 * the ValuePickerVM that the XAML sets as binding context and then calls Load, and every handler
 * below relies on that view model. Text handlers write values, alert messages and the comment back
 * into the view model and then have it recheck whether sending is possible. Update and delete open
 * the shared treatment queue popup and then publish.
 */
using RenveTec.Helpers;
using RenveTec.Logic.Enum;
using RenveTec.Models;
using RenveTec.Translate;
using RenveTec.ViewModels.Dashboard;
using RenveTec.ViewModels.GlobalUser;
using RenveTecCommon.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValuePickerPopup : PopupBase
    {
        ValuePickerVM CurrBindingContext;
        ResourceManager translateManager = new ResourceManager(typeof(Lang));
        bool SpeechAnimationRunning;

        public ValuePickerPopup(Indicator indicator, IndicatorValue indicatorValue, List<Indicator> availableIndicators, DateTime date, Func<List<int>, Task<bool>> callback)
        {
            InitializeComponent();
            // InitializeComponent sets the binding context from the XAML, so this cast must follow
            // it and expects a ValuePickerVM.
            CurrBindingContext = this.BindingContext as ValuePickerVM;
            CurrBindingContext.Indicator = indicator;
            CurrBindingContext.IndicatorValue = indicatorValue;
            CurrBindingContext.AvailableIndicators = availableIndicators;
            CurrBindingContext.Date = date;
            CurrBindingContext.Callback = callback;
            // Load runs last so it sees every property assigned above.
            CurrBindingContext.Load();
        }

        public void OpenListChoice(Object sender, EventArgs args)
        {
            // The tap parameter selects the list in ChoiceListChange, so CurrentChoiceList is set
            // before the popup is built from it.
            string parameter = (string)((TappedEventArgs)args).Parameter;
            CurrBindingContext.ChoiceListChange(parameter);
            Constants.OpenPopup(new ListChoice.ListChoicePopup(CurrBindingContext.CurrentChoiceList, false, true));
        }

        public void ValueChange(Object sender, TextChangedEventArgs args)
        {
            var entry = (Entry)sender;
            // Each entry's ClassId holds its indicator ID, and int.Parse throws if it is not
            // numeric.
            int indicatorID = int.Parse(entry.ClassId);
            bool isDouble = double.TryParse(args.NewTextValue, out double newValue);

            // Skips text events raised before CurrBindingContext is assigned.
            if (CurrBindingContext != null)
            {
                IndicatorValue value = CurrBindingContext.Values.Where(rv => rv.VM.IndicatorID == indicatorID).FirstOrDefault();
                Indicator indicator = CurrBindingContext.AvailableIndicators.Where(ai => ai.VM.ID == indicatorID).FirstOrDefault();

                CheckValue(
                    isDouble,
                    indicator,
                    value,
                    newValue);
                // Text that does not parse, such as an empty field, stores null instead of keeping
                // the previous number.
                value.VM.Value = isDouble ? newValue : (double?)null;
            }
        }

        public void CheckValue(bool isDouble, Indicator indicator, IndicatorValue value, double newValue)
        {
            // Checks run in order: parse failure first, then maximum, then minimum. The bounds are
            // inclusive, so with MaxValue 10, entering 10 clears the alert and 12 gives
            // ValueAbove.
            if (!isDouble)
                value.AlertMessage = translateManager.GetString("WrongValue");
            else if (indicator.VM.MaxValue != null && newValue > indicator.VM.MaxValue)
                value.AlertMessage = translateManager.GetString("ValueAbove");
            else if (indicator.VM.MinValue != null && newValue < indicator.VM.MinValue)
                value.AlertMessage = translateManager.GetString("ValueBelow");
            else
                value.AlertMessage = null;

            // Rechecked after every validation, because the alert just set can change whether
            // sending is allowed.
            CurrBindingContext.CheckSendPossible();
        }

        public void CommentChange(Object sender, TextChangedEventArgs args)
        {
            string comment = args.NewTextValue;

            if (CurrBindingContext != null)
            {
                CurrBindingContext.Comment = comment;
                CurrBindingContext.CheckSendPossible();
            }
        }

        public async void DeleteIndicatorValue(Object sender, EventArgs args)
        {
            var value = (IndicatorValue)((TappedEventArgs)args).Parameter;

            string message = translateManager.GetString("DeleteValueConfirmation");
            string delete = translateManager.GetString("Delete");
            string cancel = translateManager.GetString("Cancel");

            // True means the user chose the delete button.
            bool answer = await DisplayAlert(message, "", delete, cancel);

            if (answer)
            {
                // The queue popup opens before Publish so it is showing while the treatment is
                // queued.
                Constants.OpenPopup(GlobalUserVM.Instance.TreatmentQueuePopup);
                CurrBindingContext.Publish(TreatmentType.Delete, value);
            }
        }

        public void UpdateIndicatorValue(Object sender, EventArgs args)
        {
            Constants.OpenPopup(GlobalUserVM.Instance.TreatmentQueuePopup);
            // Update passes no single value, unlike delete.
            CurrBindingContext.Publish(TreatmentType.Update, null);
        }

        public async void SpeechToggled(object sender, EventArgs args)
        {
            // Set before the animation starts so its condition lambda reads true from the start.
            CurrBindingContext.SpeechToggleRunning = true;
            Label labelSender = sender as Label;

            // Stops repeated toggles from starting overlapping animations; the runner's callback
            // clears the flag when the animation ends.
            if (!SpeechAnimationRunning)
            {
                SpeechAnimationRunning = true;
                AnimationRunner animationRunner = new AnimationRunner(labelSender, () => SpeechAnimationRunning = false);
                animationRunner.RunScaleAnimation(() => CurrBindingContext.SpeechToggleRunning);
            }

            // The scale animation keeps running as long as SpeechToggleRunning returns true.
            await CurrBindingContext.SpeechToggledAsync();
        }

        public void ClosePopup(Object sender, EventArgs args)
        {
            Constants.ClosePopup();
        }
    }
}
