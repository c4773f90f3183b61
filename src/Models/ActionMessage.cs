/*
 * Wraps a MobileActionMessageVM for display in Xamarin.Forms. Date text, alignment and background
 * are derived from the wrapped model, with messages authored by IXRORIO centred and tinted. The
 * constructor turns the message text into an HTML string: when the model is flagged as tagged,
 * each space-separated word that contains a {{...}} token is rendered bold and blue, and every
 * piece is HTML-encoded. HtmlMessage raises change notification through the base class, so bound
 * views refresh whenever SetMessagesWithTag is called again.
 */
using RenveTec.Logic;
using RenveTecCommon.Enum;
using RenveTecCommon.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace RenveTec.Models
{
    public class ActionMessage : BaseNotifyPropertyChanged
    {
        private string _htmlMessage;

        public MobileActionMessageVM VM { get; set; }

        public string FormattedDate
        {
            get
            {
                // Day, month, four-digit year, then 24-hour time.
                return VM.SendOn.ToString("dd/MM/yyyy HH:mm");
            }
        }

        public bool IsFromIXRORIO
        {
            get
            {
                // Only an exact, case-sensitive author match counts as a message from IXRORIO.
                return VM.Author == "IXRORIO";
            }
        }

        public TextAlignment HorizontalAlignment
        {
            get
            {
                return IsFromIXRORIO ? TextAlignment.Center : TextAlignment.Start;
            }
        }

        public Xamarin.Forms.Color BackgroundColor
        {
            get
            {
                // Tinted messages take their colour from the application resource
                // "IndicatorCardColor"; all others use white.
                return IsFromIXRORIO ? (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["IndicatorCardColor"] : Xamarin.Forms.Color.White;
            }
        }

        public string HtmlMessage
        {
            get
            {
                return _htmlMessage;
            }
            set
            {
                Set(ref _htmlMessage, value);
            }
        }

        public ActionMessage(MobileActionMessageVM vm)
        {
            VM = vm;
            // Builds the HTML right away, so HtmlMessage already holds text once the object
            // exists.
            SetMessagesWithTag(vm);
        }

        public void SetMessagesWithTag(MobileActionMessageVM vm)
        {
            List<TagMessage> messages = new List<TagMessage>();

            if (vm == null)
            {
                this.HtmlMessage = "";
                return;
            }

            if (VM.IsTag)
            {      
                // Matches double-brace tokens made of letters, digits, hyphens and underscores,
                // including an empty {{}}.
                var regex = new Regex(@"\{\{[a-zA-Z0-9-_]*\}\}"); 
                // Tag detection works on single space-separated words, so a token is recognised
                // only as part of one word.
                var messageStrings = VM.Message.Split(' ');

                foreach (var messageString in messageStrings)
                {
                    // The match is not anchored, so a word such as "{{Site}}," also counts as a
                    // tag.
                    var match = regex.Match(messageString);
                    var isTag = match.Success;
                    var message = new TagMessage(messageString, isTag);
                    messages.Add(message);
                }
            }
            else
            {
                var message = new TagMessage(VM.Message, false);
                messages.Add(message);
            }
            
            var htmlMessage = "";

            foreach (var tagMessage in messages)
            {
                if (tagMessage.IsTag)
                {
                    // Strips every brace in the whole word and turns underscores into spaces, so
                    // "{{Site_A}}" is shown as "Site A".
                    htmlMessage += "<strong><font color=\"#007bff\">" + WebUtility.HtmlEncode(tagMessage.Message.Replace("{", "").Replace("}", "").Replace('_', ' ')) + "</font></strong>";
                }
                else
                {
                    htmlMessage += WebUtility.HtmlEncode(tagMessage.Message);
                }
                // Each piece is followed by a space, so the result always ends with one trailing
                // space.
                htmlMessage += " ";
            }

            HtmlMessage = htmlMessage;
        }
    }

    public class TagMessage
    {
        public string Message { get; set; }
        public bool IsTag { get; set; }

        public TagMessage(string message, bool isTag)
        {
            Message = message;
            IsTag = isTag;
        }
    }
}
