using RenveTecCommon.Enum;
using RenveTecCommon.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenveTec.Logic.API
{
    /// <summary>
    /// Document and folder endpoints of one area, including the two-step upload and download
    /// through URLs returned by the service.
    /// </summary>
    class DocumentAPICaller : BaseAPICaller
    {
        /// <summary>
        /// Get a URL to upload a document on azure blob storage
        /// </summary>
        /// <param name="areaID">The area ID of the document</param>
        /// <param name="document">The document to upload</param>
        /// <returns>A URL to upload a file on FileSystem</returns>
        public async Task<HttpResponseConverted<string>> RequestForUpload(int areaID, MobileDocumentVM document)
        {
            // First step of an upload: the service returns the URL to which Upload then sends the
            // bytes.
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/requestForUpload";
            var jsonBody = Newtonsoft.Json.JsonConvert.SerializeObject(document);
            return await PostRequestAsync<string>(url, jsonBody);
        }

        public async Task<HttpResponseConverted<bool?>> Upload(string url, byte[] bytes)
        {
            // The bytes go as application/octet-stream with the bearer token and device headers
            // attached to the given URL.
            return await PostRequestAsync<bool?>(url, null, bytes);
        }

        /// <summary>
        /// Get a URL to download a document on azure blob storage
        /// </summary>
        /// <param name="areaID">The area ID of the document</param>
        /// <param name="documentID">The ID of the document</param>
        /// <returns>An HttpResponse with a download URL</returns>
        public async Task<string> RequestForDownload(int areaID, int documentID)
        {
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/requestForDownload/{documentID}";
            // First step of a download: the returned URL is passed to Download. Null is returned
            // if the request fails.
            return await GetRequestAsync<string>(url);
        }

        public async Task<HttpResponseConverted<byte[]>> Download(string url)
        {
            // The result reports the status and error, and carries the content whenever the
            // response has a body.
            return await GetRequestByteAsync(url);
        }

        /// <summary>
        /// Fetch a folder and its children
        /// </summary>
        /// <param name="areaID">The area ID of the folder</param>
        /// <param name="folderID">The ID of the folder</param>
        /// <returns>A folder with its children, subfolders and documents.</returns>
        public async Task<MobileDocumentListVM> GetDocumentsOf(int areaID, int folderID, bool isActionsFolder, bool isCommentsFolder, int actionID, int commentID)
        {
            // All filter flags and IDs are always sent, with booleans formatted as True or False.
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/documents?folderID={folderID}&isActionsFolder={isActionsFolder}&isCommentsFolder={isCommentsFolder}&actionID={actionID}&commentID={commentID}";
            return await GetRequestAsync<MobileDocumentListVM>(url);
        }

        /// <summary>
        /// Fetch a specific document from its ID
        /// </summary>
        /// <param name="areaID">The area ID of the document</param>
        /// <param name="documentID">The ID of the document</param>
        /// <returns>A document</returns>
        public async Task<MobileDocumentVM> GetDocument(int areaID, int documentID)
        {
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/documents/{documentID}";
            return await GetRequestAsync<MobileDocumentVM>(url);
        }

        /// <summary>
        /// Fetch the path to a document
        /// </summary>
        /// <param name="areaID">The area ID of the document</param>
        /// <param name="documentID">The document ID of the document</param>
        /// <returns>An array of document representing the path to the document</returns>
        public async Task<MobileDocumentListVM> GetDocumentPathFromRoot(int areaID, int documentID)
        {
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/documents/{documentID}/pathFromRoot";
            return await GetRequestAsync<MobileDocumentListVM>(url);
        }

        /// <summary>
        /// Fetch the document size from the ID
        /// </summary>
        /// <param name="areaID">The area ID of the document</param>
        /// <param name="documentID">The document ID of the document</param>
        /// <returns>The document size in octets as an integer</returns>
        public async Task<int?> GetDocumentSize(int areaID, int documentID)
        {
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/documents/{documentID}/size";
            return await GetRequestAsync<int?>(url);
        }

        /// <summary>
        /// Create a document from a document (folder or document)
        /// </summary>
        /// <param name="documentToCreate">The DocumentVM to create</param>
        /// <returns>An HttpResponse with the ID of the document created or an error</returns>
        public async Task<HttpResponseConverted<int?>> CreateDocument(int areaID, MobileDocumentVM documentToCreate, List<int> foldersToUploadIDs)
        {
            // The folder IDs are sent as repeated query parameters; an empty list leaves a bare
            // "?".
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/documents?{GetQueryFromIntArray("foldersToUploadIDs",foldersToUploadIDs)}";
            var jsonBody = Newtonsoft.Json.JsonConvert.SerializeObject(documentToCreate);

            return await PostRequestAsync<int?>(url, jsonBody);
        }

        /// <summary>
        /// Fetch a complete tree of folder for the document (including folders root refering subareas) 
        /// </summary>
        /// <param name="areaID">ID of the subarea of document admin</param>
        /// <returns>An object of array of document pins</returns>
        public async Task<MobileDocumentPinListVM> GetFolderTree(int areaID)
        {
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/documents/folderTree";
            return await GetRequestAsync<MobileDocumentPinListVM>(url);
        }

        /// <summary>
        /// Subscribe to a document
        /// </summary>
        /// <param name="areaID">Area ID of thie document id in database</param>
        /// <param name="documentID">Document ID of the document id in database</param>
        /// <returns>An HttpResponse with the state of the subscription</returns>
        public async Task<HttpResponseConverted<int?>> SubscribeToDocument(int areaID, int documentID)
        {
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/documents/{documentID}/subscribe";
            // PUT with an empty JSON string as body.
            return await PutRequestAsync<int?>(url);
        }

        /// <summary>
        /// Delete a document with its eventual children
        /// </summary>
        /// <param name="areaID">Area ID of the document</param> 
        /// <param name="documentID">Document ID of the document</param>
        /// <param name="deleteMode">Delete mode of the document</param>
        /// <returns>An HTTPResponse with the state of the modification</returns>
        public async Task<HttpResponseConverted<bool>> DeleteDocument(int areaID, int documentID, MobileDeleteMode deleteMode)
        {
            // The delete mode enum name is used as the last path segment.
            string url = $"https://im.api.company.example/renvetec/api/areas/{areaID}/documents/{documentID}/{deleteMode}";
            return await DeleteRequestAsync<bool>(url);
        }
    }
}
