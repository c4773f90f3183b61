using RenveTecCommon.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;

namespace RenveTec.Logic.API
{
    /// <summary>
    /// Comment endpoints of one area.
    /// </summary>
    class CommentAPICaller : BaseAPICaller
    {
        /// <summary>
        /// Fetch all comments of area for a specific area and time period
        /// </summary>
        /// <param name="areaID">The ID of the chosen area</param>
        /// <param name="startDate">The beginning of the time period</param>
        /// <param name="endDate">The end of the time period</param>
        /// <param name="subAreaIDs">An array of sub areas where the comment has been created</param>
        /// <returns>An object with an array of comment</returns>
        public async Task<MobileCommentListVM> GetCommentsOfArea(int areaID, DateTime startDate, DateTime endDate, List<string> subAreaIDs)
        {
            // Dates are sent as Gregorian yyyy-MM-dd without a time part, and the sub-area IDs follow as
            // repeated subAreaIDs parameters.
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/comments?startDate={startDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}&endDate={endDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}&{GetQueryFromArray("subAreaIDs", subAreaIDs)}";
            return await GetRequestAsync<MobileCommentListVM>(url);
        }

        /// <summary>
        /// Fetch a specific comment from its ID
        /// </summary>
        /// <param name="areaID">The area ID of the comment</param>
        /// <param name="commentID">The ID of the comment</param>
        /// <returns>A comment</returns>
        public async Task<MobileCommentVM> GetComment(int areaID, int commentID)
        {
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/comments/{commentID}";
            return await GetRequestAsync<MobileCommentVM>(url);
        }

        /// <summary>
        /// Create a comment from a commentVM
        /// </summary>
        /// <param name="areaID">The area ID of the comment</param>
        /// <param name="commentToCreate">The commentVM to create</param>
        /// <returns>An HttpResponse with the ID of the comment created or an error</returns>
        public async Task<HttpResponseConverted<int?>> CreateComment(int areaID, MobileCommentVM commentToCreate)
        {
            // POST of the serialized comment; the result holds the new comment ID only when the
            // server answers 200 OK.
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/comments";
            var jsonBody = Newtonsoft.Json.JsonConvert.SerializeObject(commentToCreate);

            return await PostRequestAsync<int?>(url, jsonBody);
        }

        /// <summary>
        /// Update a comment by modifying its area or subarea
        /// </summary>
        /// <param name="areaID">The area ID where the comment is available</param>
        /// <param name="commentEdited">The comment edited</param>
        /// <returns>An HttpResponse with the ID of the comment edited or an error</returns>
        public async Task<HttpResponseConverted<int?>> UpdateComment(int areaID, MobileCommentVM commentEdited)
        {
            // The comment ID in the URL comes from the edited comment itself, and the full object
            // is sent as the PUT body.
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/comments/{commentEdited.ID}";
            var jsonBody = Newtonsoft.Json.JsonConvert.SerializeObject(commentEdited);

            return await PutRequestAsync<int?>(url, jsonBody);
        }
    }
}
