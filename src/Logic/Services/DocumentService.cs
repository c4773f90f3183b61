/*
 * Moves documents between the device and the server in chunks of up to MAX_BUFFER bytes, and wraps
 * the other document endpoints through DocumentAPICaller. UploadDocument builds a document view
 * model from the media and asks the API for an upload URL template. It then reads the file in
 * chunks and posts each one, flagging the last through the template. DownloadDocument asks for the
 * size and a download URL template, then fetches chunks by byte offset and appends them to a local
 * file. Both call the callback with a fraction after each chunk and stop at the first failed
 * request.
 */
using RenveTec.Logic.API;
using RenveTec.Models;
using RenveTecCommon.Enum;
using RenveTecCommon.Models;
using RenveTecCommon.Response;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace RenveTec.Logic.Services
{
    public class DocumentService : BaseService
    {
        /// <summary>
        /// 3 × 1024 × 1024 = 3,145,728 bytes is both the size of each upload read and the divisor
        /// for chunk counts in both directions.
        /// </summary>
        private const int MAX_BUFFER = 1024 * 1024 * 3; // 3 mo

        public async Task<HttpResponseConverted<bool?>> UploadDocument(Area area, MediaInfo mediaInfo, Action<double> callback)
        {
            var api = new DocumentAPICaller();
            // With media metadatas, creates a MobileDocumentVM with the media datas to upload
            MobileDocumentVM documentVM = await mediaInfo.ConvertToDocumentVM(null, null, -1);
            // API call for an upload request
            HttpResponseConverted<string> uploadRequestResult = await api.RequestForUpload(area.VM.ID, documentVM);
            // A missing reply becomes a failed result with status ServiceUnavailable; otherwise
            // the reply's own status and error are copied.
            if (uploadRequestResult == null || uploadRequestResult.Status != HttpStatusCode.OK)
            {
                return new HttpResponseConverted<bool?>()
                {
                    DeserializedContent = false,
                    Error = uploadRequestResult?.Error,
                    Status = uploadRequestResult?.Status ?? HttpStatusCode.ServiceUnavailable,
                };
            }
            // Request result : string to format on media to upload url
            string urlToUpload = uploadRequestResult.DeserializedContent;
            // Determines the actions to do to upload the file
            long fileSize = documentVM.FileSize;
            // Example: a 7,000,000-byte file gives 7,000,000 / 3,145,728 ≈ 2.23, rounded up to 3
            // sends; 100 / 3 = 33 in integer division, so each callback gets 0.33. A file no
            // larger than MAX_BUFFER, including an empty one, counts as one send.
            int numberOfSends = (double)fileSize / MAX_BUFFER <= 1 ? 1 : (int)Math.Ceiling((double)fileSize / MAX_BUFFER);
            int percentToAccomplishPerSend = 100 / numberOfSends;
            double percentToAddPerSend = (double)percentToAccomplishPerSend / 100;
            // Starts as success, so an empty file, where the loop never runs, returns OK without
            // any upload.
            HttpResponseConverted<bool?> sendResult = new HttpResponseConverted<bool?>()
            {
                DeserializedContent = true,
                Error = "",
                Status = HttpStatusCode.OK,
            };
            byte[] buffer = new byte[MAX_BUFFER];
            int sendRemains = numberOfSends;
            using (FileStream fileStream = new FileStream(mediaInfo.Media.FullPath, FileMode.Open, FileAccess.Read))
            {
                int bytesRead;
                while ((bytesRead = fileStream.Read(buffer, 0, MAX_BUFFER)) != 0)
                {
                    sendRemains--;
                    // A chunk is last when the count taken from fileSize reaches zero, not when
                    // the read comes back short.
                    bool isLastBuffer = sendRemains == 0;
                    byte[] lastCopy = null;
                    if (isLastBuffer)
                    {
                        lastCopy = new byte[bytesRead];
                        Array.Copy(buffer, lastCopy, bytesRead);
                    }
                    // The upload URL template's placeholder receives the isLastBuffer value.
                    string formattedUrl = $"https://api.example/renvetec/api/{string.Format(urlToUpload, isLastBuffer)}";
                    // A short read is only expected on the last chunk, where lastCopy holds
                    // exactly bytesRead bytes; if an earlier read comes back short, lastCopy is
                    // null.
                    byte[] toSend = bytesRead < MAX_BUFFER ? lastCopy : buffer;
                    sendResult = await api.Upload(formattedUrl, toSend);
                    // A fresh buffer is allocated after each send, so the array just handed to
                    // Upload is not reused by the next read.
                    buffer = new byte[MAX_BUFFER];
                    GC.Collect();
                    // On a failed chunk, the method returns that chunk's result at once; chunks
                    // already sent stay sent, and the callback is not called for the failed one.
                    if (sendResult == null || sendResult.Status != HttpStatusCode.OK)
                    {
                        return sendResult;
                    }
                    callback?.Invoke(percentToAddPerSend);
                    fileStream.Flush();
                }
            }
            return sendResult;
        }

        public async Task<bool> DownloadDocument(Area area, int documentID, string filePath, Action<double> callback = null)
        {
            var api = new DocumentAPICaller();
            // A null size ends the download before any file is touched.
            int? docSize = await api.GetDocumentSize(area.VM.ID, documentID);
            if (docSize == null)
            {
                return false;
            }
            // Gives the chunk count, e.g. 7,000,000 bytes gives 3 receptions. A size of 0 still gets
            // one (empty) reception, so the file is made and the division on the next line holds.
            int receptionRemains = Math.Max(1, (int)Math.Ceiling((double)docSize / MAX_BUFFER));
            int percentToAccomplishPerReception = 100 / receptionRemains;
            double percentToAccomplishPerReceptionLocal = (double)percentToAccomplishPerReception / 100;
            string urlForDownload = await api.RequestForDownload(area.VM.ID, documentID);
            if (urlForDownload == null)
            {
                return false;
            }
            // receivedBytes is the offset of the next chunk. It grows by each chunk's actual
            // length, so full chunks give 0, then 3,145,728, then 6,291,456.
            int receivedBytes = 0;
            // The loop runs exactly as many times as the receptions computed from docSize,
            // whatever length each chunk has.
            while (receptionRemains != 0)
            {
                // The download URL from the server is a format string whose placeholder receives
                // receivedBytes.
                string formattedUrl = $"https://api.example/renvetec/api/{string.Format(urlForDownload, receivedBytes)}";
                HttpResponseConverted<byte[]> downloadResult = await api.Download(formattedUrl);
                // A failed chunk returns false at once, and chunks already appended stay in the
                // file.
                if (downloadResult == null || downloadResult.Status != HttpStatusCode.OK)
                {
                    return false;
                }
                var chunk = downloadResult.DeserializedContent;
                // Chunks are appended to filePath. A file already at that path keeps its old bytes in
                // front of the new ones.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Append, FileAccess.Write))
                {
                    fileStream.Write(chunk, 0, chunk.Length);
                    fileStream.Flush();
                }
                callback?.Invoke(percentToAccomplishPerReceptionLocal);
                receivedBytes += chunk.Length;
                receptionRemains--;
                chunk = new byte[0];
                GC.Collect();
            }
            return true;
        }

        /// <summary>
        /// Returns null when the API gives no reply; otherwise the DocumentsPin entries as a new
        /// list.
        /// </summary>
        public async Task<List<MobileDocumentPinVM>> GetFolderTree(Area area)
        {
            var api = new DocumentAPICaller();
            MobileDocumentPinListVM ret = await api.GetFolderTree(area.VM.ID);
            return ret?.DocumentsPin.ToList();
        }

        /// <summary>
        /// The -1 and false defaults are forwarded to the API unchanged, and actionID and commentID
        /// are passed by name.
        /// </summary>
        public async Task<List<Document>> GetDocumentsOf(Area area, int folderID = -1, bool isActionsFolder = false, bool isCommentsFolder = false, int actionID = -1, int commentID = -1)
        {
            var api = new DocumentAPICaller();
            MobileDocumentListVM ret = await api.GetDocumentsOf(area.VM.ID, folderID, isActionsFolder, isCommentsFolder, actionID: actionID, commentID: commentID);
            if (ret != null)
            {
                return ret.Documents.Select(d => { return new Document(d); }).ToList();
            }
            return null;
        }

        public async Task<HttpResponseConverted<int?>> CreateDocument(Area area, MobileDocumentVM mobileDocumentVM, List<int> foldersToUploadIn)
        {
            var api = new DocumentAPICaller();
            return await api.CreateDocument(area.VM.ID, mobileDocumentVM, foldersToUploadIn);
        }

        public async Task<Document> GetDocument(Area area, int id)
        {
            var api = new DocumentAPICaller();
            MobileDocumentVM mobileDocumentVM = await api.GetDocument(area.VM.ID, id);
            if (mobileDocumentVM != null)
            {
                return new Document(mobileDocumentVM);
            }
            return null;
        }

        /// <summary>
        /// Wraps each returned entry in a Document, in the order returned, or gives null when there
        /// is no reply.
        /// </summary>
        public async Task<List<Document>> GetDocumentPathFromRoot(Area area, int id)
        {
            var api = new DocumentAPICaller();
            MobileDocumentListVM ret = await api.GetDocumentPathFromRoot(area.VM.ID, id);
            if (ret != null)
            {
                return ret.Documents.Select(d => { return new Document(d); }).ToList();
            }
            return null;
        }

        public async Task<HttpResponseConverted<int?>> SubscribeToDocument(Area area, int id)
        {
            var api = new DocumentAPICaller();
            return await api.SubscribeToDocument(area.VM.ID, id);
        }

        public async Task<HttpResponseConverted<bool>> DeleteDocument(Area area, int id, MobileDeleteMode deleteMode)
        {
            var api = new DocumentAPICaller();
            return await api.DeleteDocument(area.VM.ID, id, deleteMode);
        }
    }
}
