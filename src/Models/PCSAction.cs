/*
 * Presents a MobileActionVM as an expandable item, deriving a date string, a text color, a
 * strike-through and a status color from it, and holds the item's expanded state.
 */
using RenveTec.Logic;
using RenveTecCommon.Models;
using System;
using Xamarin.Forms;

namespace RenveTec.Models
{
    public class PCSAction : BaseNotifyPropertyChanged
    {
        public MobileActionVM VM { get; set; }

        public DomainObject Domain { get; set; }

        private bool _isExpanded = false;

        public string FormattedDate
        {
            get { return this.VM.CreationDate.ToString("yyyy-MM-dd"); }
        }

        public Color TextColor
        {
            get
            {
                // The checks run in priority order. An acted action is green even when overdue,
                // and a canceled one is gray. Only after those is an end date earlier than the
                // current local time shown red; anything else is white.
                if(this.VM.Status.IsAct)
                {
                    return Constants.GetColor("FadGreen");
                }
                if (this.VM.Status.IsCanceled)
                {
                    return Color.Gray;
                }
                if (DateTime.Now > this.VM.EndDate)
                {
                    return Constants.GetColor("FadRed");
                }
                return Color.White;
            }
        }

        public TextDecorations TextDecoration
        {
            get
            {
                if (this.VM.Status.IsCanceled)
                {
                    return TextDecorations.Strikethrough;
                }
                return TextDecorations.None;
            }
        }

        public Color StatusColor
        {
            get
            {
                return Color.FromHex(this.VM.Status.Color);
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // ChevronRotation is derived from this flag, so its change is raised too: 180 when
                // expanded, 0 when collapsed.
                Set(ref _isExpanded, value);
                OnPropertyChanged(nameof(ChevronRotation));
            }
        }

        public int ChevronRotation
        {
            get
            {
                return _isExpanded ? 180 : 0;
            }
        }

        public PCSAction(MobileActionVM vm)
        {
            this.VM = vm;
            this.Domain = new DomainObject(vm.Domain.ToString());
        }
    }
}
