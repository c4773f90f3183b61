/*
 * An observable collection of selectable MobileDocumentPinVM items that carries one area name as
 * its group label.
 */
using System.Collections.ObjectModel;

namespace RenveTec.Logic.Grouping
{
    public class FolderByAreaGroup : ObservableCollection<SelectedItemObject<MobileDocumentPinVM>>
    {
        public string AreaName { get; set; }

        public FolderByAreaGroup(string areaName)
        {
            AreaName = areaName;
        }
    }
}
