/*
 * Holds the author and text of a chat message for one action and turns them into a
 * MobileActionMessageVM. The Author and Message setters re-raise CanCreateMessage so a send button
 * follows the input, and the action passed in supplies the ID the message is sent under.
 */
namespace RenveTec.Logic.EntityCreation
{
    /// <summary>
    /// Message being written in an action's chat. Tags are written as {{SGID}}.
    /// </summary>
    public class MessageCreation : BaseNotifyPropertyChanged
    {
        private readonly PCSAction action;

        private string _author;
        public string Author { get => _author; set { Set(ref _author, value); OnPropertyChanged(nameof(CanCreateMessage)); } }

        private string _message;
        public string Message { get => _message; set { Set(ref _message, value); OnPropertyChanged(nameof(CanCreateMessage)); } }

        public bool CanCreateMessage => !string.IsNullOrWhiteSpace(Author) && !string.IsNullOrWhiteSpace(Message);

        public MessageCreation(string author, PCSAction action)
        {
            Author = author;
            this.action = action;
        }

        public MobileActionMessageVM ConvertToMobileVM()
        {
            // SendOn is the device's local time at conversion, and IsTag is true when "{{" appears
            // anywhere in the text, e.g. "see {{AB12}}".
            return new MobileActionMessageVM
            {
                ActionID = action.VM.ID,
                Author = Author,
                Message = Message,
                SendOn = DateTime.Now,
                IsTag = Message.Contains("{{")
            };
        }
    }
}
