/*
 * Data holders for the two document jobs the treatment queue runs. An upload carries the media,
 * the target folder and optional comment or action IDs, and a download carries the document to
 * fetch and open. The queue reads these fields when it starts a job.
 */
using RenveTec.Logic;
using RenveTec.Media.Helpers;
using RenveTec.Models;
using System.Collections.Generic;
using System.Windows.Input;

namespace RenveTec.ViewModels
{
    public class DocumentUploadTreatment : Treatment
    {
        public MediaInfo MediaInfo { get; set; }

        public int? CommentID { get; set; }
        public int? ActionID { get; set; }
        public int FolderID { get; set; } = -1;
        public List<int> PinnedFolderIDs { get; set; }

        public ICommand DocumentResultCommand { get; set; }

        /// <summary>
        /// The queue sets this once the created document is fetched; when it has a value, a retry
        /// skips creating the document again.
        /// </summary>
        public int? ReturnedDocumentIDForRetry { get; set; }

        public DocumentUploadTreatment(string label, Area area, MediaInfo mediaInfo = null, int folderID = -1, List<int> pinnedFolderIDs = null, ICommand documentResultCommand = null) : base(label, area)
        {
            MediaInfo = mediaInfo;
            FolderID = folderID;
            PinnedFolderIDs = pinnedFolderIDs == null ? new List<int>() : pinnedFolderIDs;
            DocumentResultCommand = documentResultCommand;
        }
    }

    public class DocumentDownloadTreatment : Treatment
    {
        public Document Document { get; set; }

        public DocumentDownloadTreatment(string label, Area area, Document document) : base(label, area, "\uf33d")
        {
            Document = document;
        }
    }
}
