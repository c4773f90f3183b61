/*
 * Keeps the notification list, the unread badge and the read actions in step with the server. A
 * load runs at construction, and a timer repeats the fetch every 60 seconds. Each load replaces
 * the whole list and recounts unread items into GlobalUserVM.NotificationNumber. Reading one or
 * all notifications sends the request and swaps the returned items into the list by ID. For a
 * single notification, it then navigates to the task, action, chat, workflow or document that the
 * notification points to.
 */
using RenveTec.Logic.Services;
using RenveTec.Models;
using RenveTec.ViewModels.GlobalUser;
using RenveTecCommon.Enum;
using RenveTecCommon.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace RenveTec.ViewModels.Notifications
{
	public class NotificationsVM : BaseVM
	{
		#region Command
		public ICommand ReadAllCommand { get; set; }
		public ICommand RefreshCommand { get; set; }
		public ICommand ReadNotificationCommand { get; set; }
		#endregion

		#region Properties
		private ObservableCollection<Notification> _notifications = new ObservableCollection<Notification>();
		public ObservableCollection<Notification> Notifications
		{
			get { return _notifications; }
			set { Set(ref _notifications, value); }
		}
        #endregion

        #region Services
        private readonly NotificationService NotificationService = new NotificationService();
		private readonly DocumentService DocumentService = new DocumentService();
		private readonly ActionService ActionService = new ActionService();
		#endregion

		public NotificationsVM()
		{
			// Init Command 
			ReadAllCommand = new Command(() => ReadAllNotifications());
			RefreshCommand = new Command(() => RefreshNotification());
			ReadNotificationCommand = new Command<Notification>((Notification notification) => ReadNotification(notification));

			LoadNotifications();

			//Setup timer to get notifications from server
			Device.StartTimer(TimeSpan.FromMilliseconds(60 * 1000), () =>
			{
				// Each tick fetches on a pool thread, and only the list swap and the count run
				// back on the main thread. Returning true keeps the timer repeating.
				_ = Task.Run(async () =>
				{
					//Update from server
					List<Notification> notifications = await GetNotifications();
					Device.BeginInvokeOnMainThread(() =>
					{
						SetNotifications(notifications);
						CountNotifications();
					});
				});
				return true;
			});
		}

		#region Method   

		/// <summary>
		/// IsLoading is cleared once the fetch finishes; the constructor does not wait for it.
		/// </summary>
		public async Task LoadNotifications()
		{
			IsLoading = true;

            SetNotifications(await GetNotifications());
			CountNotifications();

			IsLoading = false;
		}

		public async Task<List<Notification>> GetNotifications()
		{
            return await NotificationService.GetNotifications();
        }

		public void SetNotifications(List<Notification> notifications)
        {
            // A null fetch result leaves the current list in place rather than emptying it.
            if (notifications != null)
            {
                this.Notifications = new ObservableCollection<Notification>(notifications);
            }
        }

		public async void RefreshNotification()
		{
			// IsRefreshing goes back to false once the reload has ended.
			this.IsRefreshing = true;

			await LoadNotifications();

			this.IsRefreshing = false;
		}

		public async void ReadAllNotifications()
		{
			var response = await NotificationService.ReadAllNotifications();

			if (response != null && response.Status == HttpStatusCode.OK)
			{
				// Each updated notification from the server replaces the local item with the same
				// ID at the same position, so the list order is kept.
				var notificationsList = response.DeserializedContent.Notifications.Select(n => new Notification(n)).ToList();

				foreach (Notification notification in notificationsList)
				{
					var oldNotification = this.Notifications.Where(d => d.VM.ID == notification.VM.ID).FirstOrDefault();
					var index = this.Notifications.IndexOf(oldNotification);

					// A returned ID not in the local list (index -1) waits for the next load.
					if (index >= 0)
						this.Notifications[index] = notification;
				}
			}

			// Recounted even when the request fails, so the badge always matches the list
			// currently held.
			CountNotifications();

			return;
		}

		public async void ReadNotification(Notification notification)
		{
			//Close Popup while reading notification
			await Constants.ClosePopup();

			var response = await NotificationService.ReadNotification(notification.VM.ID);

			//If update is good, update Notifications
			if (response != null && response.Status == HttpStatusCode.OK)
			{
				// The response carries the ID to fetch. The fresh copy from the server then
				// replaces the local item at that item's position.
				int notificationIdToReturn = response.DeserializedContent.Value;
				Notification notificationFromServeur = await NotificationService.GetNotification(notificationIdToReturn);

				var oldNotification = this.Notifications.Where(d => d.VM.ID == notificationFromServeur.VM.ID).FirstOrDefault();
				var index = this.Notifications.IndexOf(oldNotification);

				this.Notifications[index] = notificationFromServeur;


				//Redirect on good AreaTasks / AreaDocuments
				MobileNotificationOrigin origin = notificationFromServeur.VM.Origin;
				int? notifEntityId = notificationFromServeur.VM.EntityID;

				// An AreaTask, Action, Chat or Workflow notification needs EntityID to have a value.
				if ((origin == MobileNotificationOrigin.AreaTask || origin == MobileNotificationOrigin.Action || origin == MobileNotificationOrigin.Chat || origin == MobileNotificationOrigin.Workflow) && notifEntityId.HasValue)
				{
					PCSAction action = await this.ActionService.GetAction(this.Area, notifEntityId!.Value);
					if (action != null)
					{
						// A task whose end date has passed is marked as archived for the navigation
						// target.
						bool isArchived = action.VM.EndDate < DateTime.Now;
						var navInfo = new NavigateToScopeInfo(origin, action.VM.AreaID, action.VM.ID, isArchived, false, false);

						// NavigateToScope is async void, so this method goes on to the recount
						// without waiting for navigation to finish.
						GlobalUserVM.Instance.NavigateToScope(navInfo);
					}
				}
				else if (origin == MobileNotificationOrigin.Document && notifEntityId.HasValue)
				{
					Document document = await this.DocumentService.GetDocument(this.Area, notifEntityId!.Value);
					// For documents, the archived flag is always false, and the last two flags
					// come from whether the document sits in a comment folder or an action folder.
					var navInfo = new NavigateToScopeInfo(origin, document.VM.AreaID, document.VM.ID, false, document.IsInCommentFolder, document.IsInActionFolder);

					GlobalUserVM.Instance.NavigateToScope(navInfo);
				}
			}

			CountNotifications();
		}

		/// <summary>
		/// Counts the items whose Read is false. For example, 3 unread out of 10 sets the badge to
		/// 3, which also refreshes its label with the "99+" cap.
		/// </summary>
		public void CountNotifications()
		{
			if (this.Notifications != null)
			{
				var notifCount = this.Notifications.Where(n => n.VM.Read == false).Count();
				GlobalUserVM.Instance.NotificationNumber = notifCount;
			}
		}

		#endregion    
	}
}
