using RenveTecCommon.Enum;
using RenveTecCommon.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace RenveTec.Logic.API
{
    /// <summary>
    /// Indicator and indicator-value endpoints of one area.
    /// </summary>
    class IndicatorAPICaller : BaseAPICaller
    {
        /// <summary>
        /// Fetch all indicators of area
        /// </summary>
        /// <param name="areaID">The ID of the chosen area</param>
        /// <returns>An object with an array of indicator</returns>
        public async Task<MobileIndicatorListVM> GetIndicatorsOfArea(int areaID)
        {
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/indicators";

            // Null comes back when the request fails, when the token is missing, or when the body
            // is "[]".
            return await GetRequestAsync<MobileIndicatorListVM>(url);
        }

        /// <summary>
        /// Fetch indicators from their ID
        /// </summary>
        /// <param name="areaID">The area ID of the indicator</param>
        /// <param name="indicatorIDs">An array of indicator ID</param>
        /// <returns>An object with an array of indicator</returns>
        public async Task<MobileIndicatorListVM> GetIndicatorsFromIDs(int areaID, List<int> indicatorIDs)
        {
            // IDs are turned into strings so the string query helper can be reused.
            List<string> indicatorIDsString = indicatorIDs.ConvertAll(id => id.ToString());            
            string urlIndicatorIDs = GetQueryFromArray("indicatorIDs", indicatorIDsString);
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/indicatorsFromIDs?{urlIndicatorIDs}";
            return await GetRequestAsync<MobileIndicatorListVM>(url);
        }

        /// <summary>
        /// Fetch values of indicators from their ID
        /// </summary>
        /// <param name="areaID">The area ID of the indicator</param>
        /// <param name="endDate">The end date of the time window</param>
        /// <param name="aggregatePeriod">The aggregate period of the time window</param>
        /// <param name="isCalendar">The time mode of the indicator</param>
        /// <param name="indicatorIDs">An array of indicator ID</param>
        /// <returns>An object with an array of indicator values</returns>
        public async Task<MobileIndicatorValueListVM> GetValuesOfIndicators(int areaID, DateTime endDate, MobileAggregationScale aggregatePeriod, bool isCalendar, List<string> indicatorIDs)
        {
            // The enum name is sent as currentPeriod, and isCalendar is sent as True or False.
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/values?endDate={endDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}&currentPeriod={aggregatePeriod.ToString()}&isCalendar={isCalendar.ToString()}&{GetQueryFromArray("indicatorIDs", indicatorIDs)}";
            return await GetRequestAsync<MobileIndicatorValueListVM>(url);
        }

        /// <summary>
        /// Fetch related values from an indicator ID and a specific poste
        /// </summary>
        /// <param name="areaID">The area ID of the indicator</param>
        /// <param name="indicatorID">The indicator ID of the indicator</param>
        /// <param name="poste">The poste of the indicator</param>
        /// <param name="date">The date of the desired values</param>
        /// <returns>An indicator value list of the specified indicator</returns>
        public async Task<MobileIndicatorValueListVM> GetRelationValuesOfIndicator(int areaID, int indicatorID, MobilePoste poste, DateTime date)
        {
            // The poste enum name and the date, as yyyy-MM-dd, go in the query.
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/indicator/{indicatorID}/relationValues?poste={poste}&date={date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}";
            return await GetRequestAsync<MobileIndicatorValueListVM>(url);
        }

        /// <summary>
        /// Update an indicator value with a new value
        /// </summary>
        /// <param name="areaID">The area ID of the indicator which the value refers</param>
        /// <param name="indicatorID">The ID of the indicator which the value refers</param>
        /// <param name="valueID">The ID of the value to update</param>
        /// <param name="mobileIndicatorValueVM">The new indicator</param>
        /// <returns>An HttpResponse with an error or none</returns>
        public async Task<HttpResponseConverted<int?>> UpdateIndicatorValue(int areaID, int indicatorID, int valueID, MobileIndicatorValueVM mobileIndicatorValueVM)
        {
            // Update and delete share this URL and differ only by HTTP method.
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/indicator/{indicatorID}/value/{valueID}";
            string jsonBody = Newtonsoft.Json.JsonConvert.SerializeObject(mobileIndicatorValueVM);
            return await PutRequestAsync<int?>(url, jsonBody);
        }

        /// <summary>
        /// Delete a specific value in the database from the id area and the its ID
        /// </summary>
        /// <param name="areaID">The area ID of the indicator which the value refers</param>
        /// <param name="indicatorID">The ID of the indicator whose the value refers</param>
        /// <param name="valueID">The ID of the value to delete</param>
        /// <returns>An HttpResponse with an error or none</returns>
        public async Task<HttpResponseConverted<int?>> DeleteIndicatorValue(int areaID, int indicatorID, int valueID)
        {
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/indicator/{indicatorID}/value/{valueID}";

            return await DeleteRequestAsync<int?>(url);
        }
    }
}
