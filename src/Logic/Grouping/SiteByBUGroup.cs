/*
 * An observable collection of single-selection MobileSiteVM items that carries one BUName string
 * as its group label.
 */
using System.Collections.ObjectModel;

namespace RenveTec.Logic.Grouping
{
    internal class SiteByBUGroup : ObservableCollection<SelectedItemObjectUnique<MobileSiteVM>>
    {
        public string BUName { get; set; }

        public SiteByBUGroup(string buName)
        {
            BUName = buName;
        }
    }
}
