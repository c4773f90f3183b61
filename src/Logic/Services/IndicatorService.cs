/*
 * Fetches indicators and their values through a new IndicatorAPICaller per call and turns the
 * returned view models into Indicator and IndicatorValue objects. GetValuesOfIndicators folds raw
 * value rows into a dictionary keyed by indicator ID, then by poste, with one aggregated
 * IndicatorValue per pair. That is the shape taken by IndicatorByDomainGroup.SetDisplayedValues.
 * The update and delete calls return the API's converted response unchanged.
 */
namespace RenveTec.Logic.Services
{
    internal class IndicatorService
    {
        /// <summary>
        /// Get indicators of an area
        /// </summary>
        /// <param name="areaID"></param>
        /// <returns></returns>
        public async Task<List<Indicator>> GetIndicatorsOfArea(int areaID)
        {
            IndicatorAPICaller api = new IndicatorAPICaller();
            MobileIndicatorListVM result = await api.GetIndicatorsOfArea(areaID);
            if (result is not null)
            {
                // A null response gives null, while a response without an indicator list gives an
                // empty list, so callers can tell the two cases apart. Each indicator starts with
                // an empty value collection.
                if (result.Indicators is null) return new List<Indicator>();
                return result.Indicators.Select(i => new Indicator(i, new ObservableCollection<IndicatorValue>())).ToList();
            }
            return null;
        }
        public async Task<List<Indicator>> GetIndicatorsFromIDs(int areaID, List<int> indicatorIDs)
        {
            IndicatorAPICaller api = new IndicatorAPICaller();
            MobileIndicatorListVM result = await api.GetIndicatorsFromIDs(areaID, indicatorIDs);
            if (result is not null)
            {
                if (result.Indicators is null) return new List<Indicator>();
                return result.Indicators.Select(i => new Indicator(i, new ObservableCollection<IndicatorValue>())).ToList();
            }
            return null;
        }

        /// <summary>
        /// Indicator IDs go to the API as strings, while the result is keyed by the integer
        /// IndicatorID of each returned row.
        /// </summary>
        public async Task<Dictionary<int, Dictionary<MobilePoste, IndicatorValue>>> GetValuesOfIndicators(int areaID, DateTime endDate, MobileAggregationScale aggregatePeriod, bool isCalendar, List<string> indicatorIDs)
        {
            IndicatorAPICaller api = new IndicatorAPICaller();
            MobileIndicatorValueListVM result = await api.GetValuesOfIndicators(areaID, endDate, aggregatePeriod, isCalendar, indicatorIDs);
            if (result is not null)
            {
                Dictionary<int, Dictionary<MobilePoste, IndicatorValue>> resultDico = new Dictionary<int, Dictionary<MobilePoste, IndicatorValue>>();
                foreach (MobileIndicatorValueVM value in result.Values.ToList())
                {
                    // Add Indicator Values if doesn't exist
                    if (!resultDico.TryGetValue(value.IndicatorID, out Dictionary<MobilePoste, IndicatorValue> indicatorValues))
                    {
                        resultDico.Add(value.IndicatorID, new Dictionary<MobilePoste, IndicatorValue>());
                        // indicatorValues now points at the inner dictionary stored in resultDico,
                        // so writes through it below land in the result.
                        indicatorValues = resultDico[value.IndicatorID];
                    }

                    // Create IndicatorValue
                    MobilePoste poste = (MobilePoste)value.Poste!; 
                    // Only the first row of an indicator and poste creates the IndicatorValue,
                    // coloured with the IndicatorNoValue resource. Later rows just update its
                    // aggregates.
                    if (!resultDico[value.IndicatorID].TryGetValue(poste, out var actualValue))
                    {
                        Color defaultColor = (Color)Application.Current.Resources["IndicatorNoValue"];
                        resultDico[value.IndicatorID].Add(poste, new IndicatorValue(value, poste, defaultColor));
                    }

                    // Add value
                    if (value.Value is not null)
                    {
                        if (indicatorValues[poste].SumValue is null) indicatorValues[poste].SumValue = 0;
                        indicatorValues[poste].SumValue += value.Value;

                        if (indicatorValues[poste].MinValue is null || value.Value < indicatorValues[poste].MinValue)
                            indicatorValues[poste].MinValue = value.Value;
                        if (indicatorValues[poste].MaxValue is null || value.Value > indicatorValues[poste].MaxValue)
                            indicatorValues[poste].MaxValue = value.Value;
                        // The row flagged IsCurrent supplies CurrentValue and replaces VM. Rows
                        // with a null value never do this, and if several rows are flagged the
                        // last one wins.
                        if (value.IsCurrent)
                        {
                            indicatorValues[poste].CurrentValue = value.Value;
                            indicatorValues[poste].VM = value;
                        }
                    }
                }

                // Calcul average value
                foreach (int indicatorID in resultDico.Keys)
                {
                    foreach (MobilePoste poste in resultDico[indicatorID].Keys)
                    {
                        // Only non-null values count, as in the sum.
                        int nbValuesPoste = result.Values.Where(v => v.IndicatorID == indicatorID && v.Poste == poste && v.Value != null).Count();
                        // Example: rows 4, null and 6 for one poste give sum 10, min 4, max 6, a
                        // count of 2 and an average of 5.
                        resultDico[indicatorID][poste].AverageValue = resultDico[indicatorID][poste].SumValue / nbValuesPoste;
                    }
                }

                return resultDico;
            }
            return null;
        }
        /// <summary>
        /// Unlike the other fetches, a missing response or value list gives an empty list rather
        /// than null.
        /// </summary>
        public async Task<List<IndicatorValue>> GetRelationValuesOfIndicator(int areaID, int indicatorID, MobilePoste poste, DateTime date)
        {
            IndicatorAPICaller api = new IndicatorAPICaller();
            MobileIndicatorValueListVM result = await api.GetRelationValuesOfIndicator(areaID, indicatorID, poste, date);
            if (result is not null && result.Values is not null)
            {
                Color defaultColor = (Color)Application.Current.Resources["IndicatorNoValue"];
                return result.Values.Select(v => new IndicatorValue(v, (MobilePoste)v.Poste!, defaultColor)).ToList();
            }
            return new List<IndicatorValue>();
        }

        /// <summary>
        /// The whole area is passed in, but only its VM's ID reaches the API.
        /// </summary>
        public async Task<HttpResponseConverted<int?>> UpdateIndicatorValue(Area area ,int indicatorID, int valueID, MobileIndicatorValueVM mobileIndicatorValueVM)
        {
            IndicatorAPICaller api = new IndicatorAPICaller();
            return await api.UpdateIndicatorValue(area.VM.ID, indicatorID, valueID, mobileIndicatorValueVM);
        }
        public async Task<HttpResponseConverted<int?>> DeleteIndicatorValue(Area area ,int indicatorID, int valueID)
        {
            IndicatorAPICaller api = new IndicatorAPICaller();
            return await api.DeleteIndicatorValue(area.VM.ID, indicatorID, valueID);
        }
    }
}
