/*
 * Wraps a MobileDocumentVM for the document list and derives its icons, display name and
 * permission flags from it on each read. The first constructor takes the file-type icon from
 * FileConstants by reflection and builds a DomainObject when VM.Domain is set. The second builds a
 * placeholder folder, named from the Lang resources when it is the virtual Actions or Comments
 * folder.
 */
using RenveTecCommon.Enum;
using RenveTecCommon.Models;
using System;
using System.Linq;
using System.Reflection;

namespace RenveTec.Models
{
    public class Document
    {
        public MobileDocumentVM VM { get; set; }

        public string Icon { get; set; }

        /// <summary>
        /// Folders get one glyph and every other file type gets the other.
        /// </summary>
        public string ReachIcon
        {
            get
            {
                if (this.VM.FileType == MobileFileType.Folder)
                {
                    return "\uF054";
                }
                else
                {
                    return "\uF06E";
                }
            }
        }

        /// <summary>
        /// Warning: For folders, TranslatedName is modified with the number of elements inside
        /// </summary>
        public DomainObject Domain { get; set; } = null;
        public string TranslatedName
        {
            // Uses the domain's translated name when a domain exists, otherwise the raw VM name,
            // so a regular folder named Reports holding 3 elements reads "Reports (3)".
            get { return (Domain == null ? VM.Name : Domain.TranslatedName) + ElementsInside; }
        }

        public string DomainIcon
        {
            get
            {
                if (Domain != null)
                {
                    return Domain.Icon;
                }
                return "";
            }
        }

        public string DomainIconColor
        {
            get
            {
                if (Domain != null)
                {
                    return Domain.HexColor;
                }
                return "White";
            }
        }

        public string ElementsInside
        {
            // Only real folders get the count suffix; the virtual Actions and Comments folders,
            // built with ElementsInside -1, show no count.
            get { return VM.FileType != MobileFileType.Folder || IsActionFolder || IsCommentFolder ? "" : " (" + VM.ElementsInside + ")"; }
        }

        public bool IsToolsEnable
        {
            get { return VM.FileType != MobileFileType.Link || (VM.FileType == MobileFileType.Link && VM.IsLinkValidated); }
        }

        public bool CanBeDownloaded
        {
            get { return VM.FileType != MobileFileType.Folder && VM.FileType != MobileFileType.Link && VM.FileType != MobileFileType.Youtube; }
        }

        public bool CanBeDeleted
        {
            // A folder can be deleted only when it is empty, because its FileType fails the first
            // test; a file also needs a FolderID other than -1.
            get { return (VM.FolderID != -1 && VM.FileType != MobileFileType.Folder) || VM.ElementsInside == 0; }
        }

        public bool IsCommentFolder { get; set; } = false;
        public bool IsActionFolder { get; set; } = false;
        public bool IsInCommentFolder { get { return VM.CommentID != null; } }
        public bool IsInActionFolder { get { return VM.ActionID != null; } }

        public Document(MobileDocumentVM vm)
        {
            VM = vm;
            // Needs exactly one public static field named after the file type plus "_icon", e.g.
            // Folder_icon. Otherwise SingleOrDefault yields null and the GetValue call throws.
            FieldInfo[] fields = typeof(FileConstants).GetFields(BindingFlags.Public | BindingFlags.Static);
            this.Icon = (string)fields.SingleOrDefault(c => c.Name == VM.FileType.ToString() + "_icon").GetValue(null);

            if (VM.Domain != null)
            {
                this.Domain = new DomainObject(VM.Domain.ToString());
            }
        }

        public Document(int id, bool isActionFolder = false, bool isCommentFolder = false)
        {
            // ID and FolderID both take the given id. ElementsInside is -1, so CanBeDeleted stays
            // false for this placeholder.
            this.VM = new MobileDocumentVM()
            {
                ID = id,
                FolderID = id,
                FilePath = "",
                Name = "",
                FileType = MobileFileType.Folder,
                Domain = null,
                IsSubscribe = false,
                ElementsInside = -1,
            };
            var lang = new System.Resources.ResourceManager(typeof(Translate.Lang));

            // When neither flag is set the name stays empty; when both are passed, the action flag
            // wins.
            if (isActionFolder)
            {
                this.VM.Name = lang.GetString("Actions");
                this.IsActionFolder = true;
            }
            else if (isCommentFolder)
            {
                this.VM.Name = lang.GetString("Comments");
                this.IsCommentFolder = true;
            }
            this.Icon = FileConstants.Folder_icon;
        }
    }
}
