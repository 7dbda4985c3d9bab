/*
 * A WPF panel for one equipment slot that shows the slot name in bold above the chosen item's
 * name. Its context menu holds the slot's candidates, each MenuItem carrying its OptimizedItem in
 * Tag. SelectedIndex tracks the candidate in play so HasNextItem and NextItem can step to the one
 * after it. Clicking a candidate sets both and raises SelectedItemChangedHandler, and Clear drops
 * the menu and resets the selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AOUtils.Libraries
{
    /// <summary>
    /// One slot: shows the slot's name and the name of its selected item. Its context menu lists
    /// the candidates in the order added, and clicking one selects it.
    /// </summary>
    public class IconDockPanel : DockPanel
    {
        Slot slot;
        OptimizedItem selectedItem;
        TextBlock slotTextBlock = new TextBlock();
        TextBlock itemTextBlock = new TextBlock();

        public event EventHandler<ItemChangedEventArgs> SelectedItemChangedHandler;

        public IconDockPanel()
        {
            Background = SystemColors.ControlBrush;
            Margin = new Thickness(2);
            slotTextBlock.FontWeight = FontWeights.Bold;
            itemTextBlock.TextWrapping = TextWrapping.Wrap;
            // Docking the slot name to the top lets the last child, the item name, fill the rest
            // of the panel.
            DockPanel.SetDock(slotTextBlock, Dock.Top);
            Children.Add(slotTextBlock);
            Children.Add(itemTextBlock);
        }

        public Slot Slot
        {
            get { return slot; }
            set
            {
                slot = value;
                slotTextBlock.Text = value.ToString();
            }
        }

        public OptimizedItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                // Setting null, as Clear does, blanks the text and still raises the event.
                itemTextBlock.Text = value == null ? string.Empty : value.Name;
                if (SelectedItemChangedHandler != null)
                    SelectedItemChangedHandler(this, new ItemChangedEventArgs());
            }
        }

        /// <summary>
        /// The context menu position of the candidate in play.
        /// </summary>
        public int SelectedIndex { get; set; }

        public bool HasNextItem
        {
            // False when no candidate was added; with three candidates and SelectedIndex 2 there
            // is no next one.
            get { return ContextMenu != null && SelectedIndex + 1 < ContextMenu.Items.Count; }
        }

        public OptimizedItem NextItem
        {
            // Needs HasNextItem to be true first, or the menu is null or the index is out of
            // range.
            get { return (OptimizedItem)((MenuItem)ContextMenu.Items[SelectedIndex + 1]).Tag; }
        }

        public void AddItem(MenuItem menuItem)
        {
            if (ContextMenu == null)
                ContextMenu = new ContextMenu();
            menuItem.Click += new RoutedEventHandler(MenuItem_Click);
            ContextMenu.Items.Add(menuItem);
        }

        public void Clear()
        {
            ContextMenu = null;
            SelectedIndex = 0;
            SelectedItem = null;
        }

        void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            SelectedIndex = ContextMenu.Items.IndexOf(menuItem);
            SelectedItem = (OptimizedItem)menuItem.Tag;
        }
    }
}
