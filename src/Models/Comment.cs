/*
 * Wraps a MobileCommentVM for display, turning its domain and poste values into DomainObject and
 * PosteObject instances and keeping an expand/collapse state for the view. Expanding or collapsing
 * also notifies the chevron rotation so the arrow turns with it. CommentCreationFields and
 * CommentEditFields carry the values entered when creating or editing a comment; the edit form
 * identifies the comment by ID and carries no poste.
 */
using RenveTec.Logic;
using RenveTecCommon.Models;

namespace RenveTec.Models
{
    public class Comment : BaseNotifyPropertyChanged
    {
        private bool _isExpanded;
        public MobileCommentVM VM { get; set; }


        public DomainObject Domain { get; set; }
        public PosteObject Poste { get; set; }

        public string FormattedDate
        {
            get
            {
                // Year-month-day form, with no time part.
                return VM.Date.ToString("yyyy-MM-dd");
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                Set(ref _isExpanded, value);
                // ChevronRotation is derived from _isExpanded, so it must be announced here or
                // bound views keep the old angle.
                OnPropertyChanged(nameof(ChevronRotation));
            }
        }

        public int ChevronRotation
        {
            get
            {
                // Turns the chevron upside down while expanded.
                if (_isExpanded) 
                    return 180;
                return 0;
            }
        }

        public Comment(MobileCommentVM vm)
        {
            VM = vm;
            // The domain value is passed to DomainObject as its string form.
            Domain = new DomainObject(vm.Domain.ToString());
            // Poste is nullable on the model; a missing value becomes a PosteObject built from
            // "None" instead of leaving Poste null.
            if (!vm.Poste.HasValue)
            {
                Poste = new PosteObject("None");
                return;
            }
            Poste = new PosteObject(vm.Poste.ToString());
        }
    }

    public class CommentCreationFields
    {
        public DomainObject Domain { get; set; }
        public PosteObject Poste { get; set; }
        public string Content { get; set; }

        public CommentCreationFields(DomainObject domain, PosteObject poste, string content)
        {
            Domain = domain;
            Poste = poste;
            Content = content;
        }
    }

    public class CommentEditFields
    {
        public int ID { get; set; }
        public DomainObject Domain { get; set; }
        public string Content { get; set; }

        public CommentEditFields(int id, DomainObject domain, string content)
        {
            ID = id;
            Domain = domain;
            Content = content;
        }
    }
}
