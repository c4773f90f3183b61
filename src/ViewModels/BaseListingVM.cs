/*
 * Base for listing view models: holds command slots for search, create, edit and expand-all, plus
 * one expanded flag that drives the expand button's icon and rotation.
 */
using RenveTec.Logic;
using System.Windows.Input;

namespace RenveTec.ViewModels
{
    public class BaseListingVM : BaseVM
    {
        #region Public Fields

        public ICommand FilterBySearchCommand { get; protected set; }
        public ICommand CreateConfirmCommand { get; protected set; }
        public ICommand EditConfirmCommand { get; protected set; }
        public ICommand ExpandAllCommand { get; set; }

        #endregion


        #region Private Fields

        private bool _isAllExpand;

        #endregion

        #region Properties

        public bool IsAllExpand
        {
            get => _isAllExpand;
            set
            {
                Set(ref _isAllExpand, value);
                // Icon and rotation are derived from the flag without setters, so bound views
                // refresh only through these notifications.
                OnPropertyChanged(nameof(ExpandAllIcon));
                OnPropertyChanged(nameof(ExpandAllRotation));
            }
        }

        public string ExpandAllIcon => IsAllExpand ? "\uF2D0" : "\uF2D1";
        public int ExpandAllRotation => !IsAllExpand ? 180 : 0;

        #endregion
    }
}
