using System.Windows.Controls;

namespace AOUtils.Libraries
{
    /// <summary>
    /// A grid of IconDockPanels, one for each slot. The XAML sets its rows and columns.
    /// </summary>
    public class EquipmentGrid : Grid
    {
        public void Clear()
        {
            foreach (IconDockPanel iconDockPanel in Children)
                iconDockPanel.Clear();
        }
    }
}
