using RenveTec.Models;
using RenveTec.Models.Dashboard;
using RenveTec.Tools;
using RenveTec.Translate;
using RenveTec.ViewModels;
using RenveTec.ViewModels.Dashboard;
using RenveTec.Views.Authentification;
using RenveTec.Views.TableauBord;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Dashboard
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[XamlFilePath("Views\\Dashboard\\Dashboard.xaml")]
	public partial class Dashboard : ContentPage
	{
		#region Private members

		private int refreshTime;

		#endregion Private members

		#region Constructor

		public Dashboard()
		{
			InitializeComponent();
			refreshTime = App.Settings.RefreshAfter;
			InitialiseDateTime();
			// A refresh interval of zero or less means no timer and no keep-screen-on; the date
			// label is still set once.
			if(refreshTime > 0)
			{
				Initialize();
			}
		}
		#endregion Constructor

		public void OpenValuePicker(object sender, EventArgs args)
		{
			/// Pour éviter l'erreur de IOS avec "Another controller is already presented"
			if (Settings.IsMandataire)
				return;
			// Only tiles whose binding context is a KpiCategoryItemResult open a popup; any other
			// sender is ignored.
			if(!(sender is View) ||(sender as View).BindingContext is not KpiCategoryItemResult kpiItemResult || kpiItemResult == null)
				return;


			switch(kpiItemResult.KpiItem.Type)
			{
				case TypeKpi.MULTIPLY_DEHOURS_IN_MINUTE_DURATION:
					new TimePickerPopup(TranslationManager.Instance.GetValueString(LocalisationService.SELECT_PERIOD, "Select Period"))
						.WithMinuteTime((_, duration) =>
						{
							// The tapped result is matched to the view model item by category id
							// and kpi id, so every item sharing both ids gets the new value. A
							// cancelled popup gives a null duration and changes nothing.
							var kpiCategoryList = (this.BindingContext as DashboardViewModel)
								.KPICategoryList;
							foreach (var category in kpiCategoryList)
							{
								if (kpiItemResult.KpiItem.IdCategoryKpi == category.IdCategoryKpi)
								{
									foreach (var item in category.KpiItemList)
									{
										if (item.Idkpi == kpiItemResult.KpiItem.Idkpi)
										{
											if (duration.HasValue)
											{
												item.Durationperiod = duration.Value;
											}
										}
									}
								}
							}
						})
						.Present();
					break;
				case TypeKpi.ADD_HOURS_IN_MINUTE:
					new TimePickerPopup("")
						.PresentDuration(duration =>
						{
							var kpiCategoryList = (this.BindingContext as DashboardViewModel)
								.KPICategoryList;
							foreach (var category in kpiCategoryList)
							{
								if (kpiItemResult.KpiItem.IdCategoryKpi == category.IdCategoryKpi)
								{
									foreach (var item in category.KpiItemList)
									{
										if (item.Idkpi == kpiItemResult.KpiItem.Idkpi)
										{
											if (duration.HasValue)
											{
												// Formats minutes then seconds, e.g. 7 minutes 5
												// seconds gives "07h:05".
												item.ValueString = duration.Value.ToString(@"mm\h\:ss");
											}
										}
									}
								}
							}
						});
					break;
				default:
					break;
			}
		}

		#region Private methods

		private View LoadKpiItemTemplate()
		{
			var tile = new ContentView();
			// A basis of 0.33 relative puts three tiles on each row.
			FlexLayout.SetBasis(tile, new FlexBasis(0.33f, true));

			object converter;
			// The page resources are checked first, then the application resources; if neither
			// holds the converter, the indexer throws.
			if (!Resources.TryGetValue("InverseBoolConverter", out converter))
				converter = Application.Current.Resources["InverseBoolConverter"];
			// The tile is enabled only while IsCumulEnable on RootContext is false.
			tile.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsCumulEnable",
				converter: (IValueConverter)converter,
				source: this.FindByName<object>("RootContext")));

			var tapGesture = new TapGestureRecognizer();
			tapGesture.Tapped += OpenValuePicker;
			// The tapped handler reads the tile's BindingContext, not this command parameter.
			tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			tile.GestureRecognizers.Add(tapGesture);

			var layout = new FlexLayout
			{
				Margin = new Thickness(0, 5, 0, 0),
				JustifyContent = FlexJustify.SpaceBetween,
				AlignContent = FlexAlignContent.Center
			};
			layout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("HexColor"));

			var iconLabel = new Label
			{
				FontFamily = "FontAwesomeSolid",
				TextColor = Color.Gray,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 20
			};
			FlexLayout.SetBasis(iconLabel, new FlexBasis(0.2f, true));
			iconLabel.SetBinding(Label.TextProperty, new Binding("Poste.Icon"));
			layout.Children.Add(iconLabel);

			var valueLabel = new Label
			{
				TextColor = Color.White,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 20
			};
			FlexLayout.SetBasis(valueLabel, new FlexBasis(0.6f, true));
			valueLabel.SetBinding(Label.TextProperty, new Binding("DisplayedValueString"));
			layout.Children.Add(valueLabel);

			var spacerLabel = new Label();
			FlexLayout.SetBasis(spacerLabel, new FlexBasis(0.2f, true));
			layout.Children.Add(spacerLabel);

			tile.Content = layout;
			return tile;
		}

		private void Initialize()
		{
			DeviceDisplay.KeepScreenOn = true;
			refreshTime = App.Settings.RefreshAfter;
			var viewModel = ((DashboardViewModel)this.BindingContext);
			// The interval is read once when the timer starts; when the setting changes, the tick
			// starts a new timer at the new interval and returns false so the old one stops, so
			// only one timer runs at a time.
			Device.StartTimer(TimeSpan.FromSeconds(App.Settings.RefreshAfter), () =>
			{
				// refreshTime is reset by Initialize, so a changed setting triggers exactly one
				// restart.
				if (refreshTime != App.Settings.RefreshAfter)
				{
					Initialize();
					return false;
				}

				InitialiseDateTime();
				// The timer callback may not be on the UI thread, so the refresh is marshalled
				// there.
				Device.BeginInvokeOnMainThread(async () =>
				{
					await viewModel.RefuchKPIValue();

				});

				return true;
			});
		}

		#endregion Private methods
		private void InitialiseDateTime()
		{
			var currentDate = TranslationManager.Instance.GetValueString($"date_{DateTime.Now.DayOfWeek.ToString().ToLower()}", DateTime.Now.DayOfWeek.ToString()) + " "
				+ DateTime.Now.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("de-DE")) + " - "
				+ TranslationManager.Instance.GetValueString("calendrier_semaine", "Semaine") + " " + DateTime.Now.GetCalendarWeek();

			LblDate.Text = currentDate;
		}
	}
}
