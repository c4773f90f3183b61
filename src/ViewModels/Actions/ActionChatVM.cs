/*
 * Runs the message thread of one action. Load stores the action, copies the global taggable users,
 * starts a draft and fetches the action's messages; Refresh fetches them again. While the user
 * types, TryEnableTagging, FilterTag and TryDisableTagging look at the last space-separated word
 * and show a filtered user list while that word starts with '@'. Tag then replaces that word with
 * a user marker. SendMessage posts the draft, fetches the created message by its returned ID,
 * appends it and starts a new draft. Load must run before Refresh, SendMessage or ResetMessage,
 * because they read the stored action.
 */
using RenveTec.Logic.EntityCreation;
using RenveTec.Helpers;
using RenveTec.Logic;
using RenveTec.Logic.Enum;
using RenveTec.Logic.Services;
using RenveTec.Models;
using RenveTec.ViewModels.GlobalUser;
using RenveTecCommon.Models;
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;
using System.Linq;
using Xamarin.Forms.Xaml;

namespace RenveTec.ViewModels.Actions
{
    public class ActionChatVM : BaseVM
    {
        private ObservableCollection<ActionMessage> _messages = new ObservableCollection<ActionMessage>();
        public ObservableCollection<ActionMessage> Messages { get => _messages; set => Set(ref _messages, value); }

        private ObservableCollection<MobileUserVM> _taggableUsers = new();
        /// <summary>
        /// Replacing the list also raises a change for TagListHeight, because that height is
        /// computed from the list's count.
        /// </summary>
        public ObservableCollection<MobileUserVM> TaggableUsers { get => _taggableUsers; set { Set(ref _taggableUsers, value); OnPropertyChanged(nameof(TagListHeight)); } }
        private bool _isTagListVisible;
        public bool IsTagListVisible { get => _isTagListVisible; set => Set(ref _isTagListVisible, value); }
        private int _tagListHeight;
        /// <summary>
        /// The getter ignores the stored field and gives 60 per listed user, so three matches give
        /// 180.
        /// </summary>
        public int TagListHeight { get => 60 * _taggableUsers.Count; set => Set(ref _tagListHeight, value); }


        private MessageCreation _messageCreation;
        public MessageCreation MessageCreation { get => _messageCreation; set => Set(ref _messageCreation, value); }
        private bool _isSending;
        public bool IsSending { get => _isSending; set => Set(ref _isSending, value); }

        public ICommand SendMessageCommand { get; set; }
        public ICommand ScrollToLastMessageCommand { get; set; }
        public ICommand CreateCallbackCommand { get; set; }
        public ICommand RefreshCommand { get; set; }
        public ICommand TagCommand { get; set; }

        /// <summary>
        /// Each instance keeps its own service for the message fetch and create calls.
        /// </summary>
        ActionService ActionService = new();
        public Editor MessageEditor { get; set; }

        /// <summary>
        /// ScrollToLastMessageCommand and MessageEditor get no value here. Every use of the command
        /// is null-conditional, but Tag needs the editor to have been assigned.
        /// </summary>
        public ActionChatVM()
        {
            SendMessageCommand = new Command(() => SendMessage());
            RefreshCommand = new Command(() => Refresh());
            TagCommand = new Command<MobileUserVM>(user => Tag(user));
        }

        /// <summary>
        /// Set by Load and read by Refresh, SendMessage and ResetMessage.
        /// </summary>
        PCSAction Action;

        /// <summary>
        /// This is async void, so callers can't await it. IsLoading stays true until the fetch
        /// returns. If the fetch returns null, the current Messages are kept.
        /// </summary>
        public async void Load(PCSAction action)
        {
            IsLoading = true;
            var taggable = GlobalUserVM.Instance.TaggableUsers;
            TaggableUsers = new ObservableCollection<MobileUserVM>(taggable);
            Action = action;
            MessageCreation = new MessageCreation(GlobalUserVM.Instance.Info.FullName, action);

            var messages = await ActionService.GetActionMessages(Area, action.VM.ID);
            if (messages != null)
            {
                Messages = new ObservableCollection<ActionMessage>(messages);
            }
            ScrollToLastMessageCommand?.Execute(null);
            IsLoading = false;
        }

        public async void Refresh()
        {
            IsRefreshing = true;
            var messages = await ActionService.GetActionMessages(Area, Action.VM.ID);
            if (messages != null)
            {
                Messages = new ObservableCollection<ActionMessage>(messages);
            }
            ScrollToLastMessageCommand?.Execute(null);
            IsRefreshing = false;
        }

        public void Tag(MobileUserVM user)
        {

            // '\w*' also accepts zero characters, so a bare '@' is replaced too. With user SGID 7,
            // "hi @jo" becomes "hi {{7}} ".
            var pattern = @"@\w*";
            var replacement = "{{" + user.SGID + "}} ";
            // Only the last @ word, the one being typed, becomes the tag; an earlier @ (an e-mail address) stays.
            MessageCreation.Message = new Regex(pattern, RegexOptions.RightToLeft).Replace(MessageCreation.Message, replacement, 1);

            IsTagListVisible = false;

            this.MessageEditor.Focus();
        }

        public void TryEnableTagging(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                IsTagListVisible = false;
                return;
            }
            var taggable = GlobalUserVM.Instance.TaggableUsers;
            var words = message.Split(' ');

            if (words.Length > 0 && words[words.Length - 1].Length > 0 && words[words.Length - 1][0] == '@')////commence par @
            {
                IsTagListVisible = true;
            }
            else
            {
                TaggableUsers = new ObservableCollection<MobileUserVM>(taggable);
                IsTagListVisible = false;
            }
        }
        /// <summary>
        /// Unlike TryEnableTagging, this only hides the list and leaves its contents filtered. The
        /// list stays visible while the last word still starts with '@'.
        /// </summary>
        public void TryDisableTagging(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                IsTagListVisible = false;
                return;
            }
            var words = message.Split(' ');
            if (words.Length > 0 && words[words.Length - 1].Length > 0)
            {
                if (words[words.Length - 1][0] != '@')
                {
                    IsTagListVisible = false;
                }
            }
            else
            {
                IsTagListVisible = false;
            }
        }

        /// <summary>
        /// Matching ignores case and uses substring search on FullName. A lone "@" gives an empty
        /// filter, which matches every user.
        /// </summary>
        public void FilterTag(string message)
        {
            var taggable = GlobalUserVM.Instance.TaggableUsers;
            var words = message.Split(' ');

            if (words.Length > 0 && words[words.Length - 1].Length > 0 && words[words.Length - 1][0] == '@')////commence par @
            {
                var filter = words[words.Length - 1].Substring(1);
                Predicate<MobileUserVM> filterPredicate = (user) => user.FullName.ToLower().Contains(filter.ToLower());

                var filtered = taggable.Where((user) => filterPredicate(user)).ToList();
                TaggableUsers = new ObservableCollection<MobileUserVM>(filtered);
                IsTagListVisible = true;

            }
        }

        /// <summary>
        /// Only an OK response appends the message and clears the draft. On any other result the
        /// typed text stays in place for another try.
        /// </summary>
        public async void SendMessage()
        {
            IsSending = true;
            var responseCreateMessage = await ActionService.CreateActionMessage(Area, Action.VM.ID, MessageCreation.ConvertToMobileVM());
            if (responseCreateMessage != null && responseCreateMessage.Status == System.Net.HttpStatusCode.OK)
            {
                int messageID = responseCreateMessage.DeserializedContent.Value;
                var message = await ActionService.GetActionMessage(Area, Action.VM.ID, messageID);
                AddMessageToList(message);
                ResetMessage();
            }
            IsSending = false;
        }

        /// <summary>
        /// A null message fetched after creation is not added, but the view still scrolls to the
        /// end.
        /// </summary>
        private void AddMessageToList(ActionMessage message)
        {
            if (message != null)
            {
                Messages.Add(message);
            }
            ScrollToLastMessageCommand?.Execute(null);
        }

        public void ResetMessage()
        {
            MessageCreation = new MessageCreation(GlobalUserVM.Instance.Info.FullName, Action);
        }

    }
}
