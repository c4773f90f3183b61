namespace RenveTec.Logic.EntityCreation
{
    /// <summary>
    /// Fields of a comment being created or edited. The ID is kept from the edited comment.
    /// </summary>
    public class CommentForm : BaseForm
    {
        private string _content;

        public int ID { get; set; }
        public string Content { get => _content; set { Set(ref _content, value); OnPropertyChanged(nameof(CanCreateComment)); } }
        public ObjectSelection<DomainObject> DomainSelection { get; set; }
        public ObjectSelection<PosteObject> PosteSelection { get; set; }

        public bool CanCreateComment => DomainSelection.Selected != null && !string.IsNullOrWhiteSpace(Content) && IsValidMedia;

        public CommentForm()
        {
            DomainSelection = new ObjectSelection<DomainObject>(Domains());
            var postes = System.Enum.GetNames(typeof(MobilePoste)).Select(n => new PosteObject(n)).ToList();
            PosteSelection = new ObjectSelection<PosteObject>(postes);
            StorageChecking.PropertyChanged += (sender, args) => OnPropertyChanged(nameof(CanCreateComment));
        }

        public void SetValues(Comment comment)
        {
            if (comment == null) return;
            ID = comment.VM.ID;
            DomainSelection.SetSelectedKey(comment.Domain.Name);
            PosteSelection.SetSelectedKey(comment.Poste.Name);
            Content = comment.VM.Content;
        }

        /// <summary>
        /// The poste "None" is sent as no poste. The server does not change the poste of an edited comment.
        /// </summary>
        public MobileCommentVM ConvertToMobileVM()
        {
            string poste = PosteSelection.Selected.ObjectItem.Name;
            return new MobileCommentVM
            {
                ID = ID,
                Domain = DomainSelection.Selected.ObjectItem.Name,
                Poste = poste == "None" ? null : (MobilePoste)System.Enum.Parse(typeof(MobilePoste), poste),
                Content = Content
            };
        }
    }
}
