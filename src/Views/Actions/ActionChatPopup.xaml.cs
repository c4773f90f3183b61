/*
 * Code-behind for a chat popup about a PCSAction. The constructor takes the view model from
 * BindingContext, gives it the editor and a scroll command, then loads the action. Text-change
 * handlers copy author and message into the view model's MessageCreation and show, hide or filter
 * the tag list. Close handlers call Constants.ClosePopup.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenveTec.Helpers;
using RenveTec.ViewModels.Actions;
using RenveTec.Models;

namespace RenveTec.Views.Actions {
    [XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ActionChatPopup : PopupBase {
        
        /// <summary>
        /// Lets only the first SizeChanged scroll to the newest message, so later resizes keep the
        /// user's scroll position.
        /// </summary>
        private bool FirstLoad = true;
        
        private ActionChatVM CurrBindingContext;
        
        protected void ScrollToLastMessage () {
            // Math.Max keeps the index at 0 when Messages is empty, where Count - 1 would give -1.
            int lastItemIndex = Math.Max(0, CurrBindingContext.Messages.Count - 1);
            MessageCollection.ScrollTo(lastItemIndex, -1, ScrollToPosition.End, true);
        }

        public ActionChatPopup(PCSAction action) {
            InitializeComponent();

            // BindingContext must already hold an ActionChatVM once InitializeComponent returns,
            // because the lines below use it without a check.
            CurrBindingContext = BindingContext as ActionChatVM;
            CurrBindingContext.MessageEditor = messageEditor;

            CurrBindingContext.ScrollToLastMessageCommand = new Command(() => {
                ScrollToLastMessage();
            });
            
            CurrBindingContext.Load(action);

            SizeChanged += (sender, e) =>
            {
                if (FirstLoad)
                {
                    ScrollToLastMessage();
                    FirstLoad = false;
                }
            };
        }
        
        public void AuthorChange (object sender, TextChangedEventArgs args) {
            string newAuthorName = args.NewTextValue;

            if(CurrBindingContext != null)
            {
                CurrBindingContext.MessageCreation.Author = newAuthorName;
            }
        }

        public void MessageChange (object sender, TextChangedEventArgs args) {
            string message = args.NewTextValue;

            if(CurrBindingContext != null)
            {
                CurrBindingContext.MessageCreation.Message = message;
            }

            // TryDisableTagging may hide the list, so visibility is checked again before filtering
            // by the new text.
            if (CurrBindingContext.IsTagListVisible)
            {
                CurrBindingContext.TryDisableTagging(message);

                if (CurrBindingContext.IsTagListVisible)
                {
                    CurrBindingContext.FilterTag(message);
                }
            }
            else
            {
                CurrBindingContext.TryEnableTagging(message);
            }
        }

        public void ClosePopup (object sender, EventArgs args) {
            
            Constants.ClosePopup();
        }

        public void ClosePopupSlide() {
            Constants.ClosePopup();
        }
    }
}
