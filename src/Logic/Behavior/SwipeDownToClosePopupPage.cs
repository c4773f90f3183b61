/*
 * A pan recognizer is added to the attached view and removed on detach. While the finger moves, it
 * shifts ParentView rather than the view itself, and on release it either closes the page or
 * springs back.
 */
namespace RenveTec.Logic.Behavior
{
    /// <summary>
    /// Dragging the view down moves ParentView with the finger; released far enough down, the
    /// public method named CloseAction of the page holding the view is called, otherwise the view
    /// springs back.
    /// </summary>
    public class SwipeDownToClosePopupPage : Behavior<View>
    {
        private const double CloseDistance = 150;
        private readonly PanGestureRecognizer pan = new PanGestureRecognizer();
        private View view;

        public string CloseAction { get; set; }
        public View ParentView { get; set; }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            view = bindable;
            pan.PanUpdated += OnPanUpdated;
            bindable.GestureRecognizers.Add(pan);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            pan.PanUpdated -= OnPanUpdated;
            bindable.GestureRecognizers.Remove(pan);
            base.OnDetachingFrom(bindable);
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            View moved = ParentView;
            if (e.StatusType == GestureStatus.Running)
            {
                // Math.Max keeps the panel from moving above its place: an upward drag with a
                // TotalY of -40 gives 0.
                moved.TranslationY = Math.Max(0, e.TotalY);
            }
            else if (e.StatusType == GestureStatus.Completed || e.StatusType == GestureStatus.Canceled)
            {
                // A release at TranslationY 160 passes the 150 threshold and closes; a release at
                // 120 animates back over 100 ms.
                if (moved.TranslationY > CloseDistance)
                {
                    Element page = view;
                    while (page != null && !(page is Page)) page = page.Parent;
                    page?.GetType().GetMethod(CloseAction, Type.EmptyTypes)?.Invoke(page, null);
                    moved.TranslationY = 0;
                }
                else
                {
                    moved.TranslateTo(0, 0, 100);
                }
            }
        }
    }
}
