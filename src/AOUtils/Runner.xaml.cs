/*
 * Drives an equipment search window. Once the window loads, item data is read on a worker thread
 * and the skill list is filled when it finishes. The search button then starts a second worker
 * that reports each matching item, which is added as a context-menu choice on every grid panel
 * whose slot it fits. When the search ends, each grid picks one choice per panel so a unique item
 * is not used twice, the two weapon panels settle on a dual-wield pair or a single weapon, and the
 * summed skill bonuses are written in three columns. Every method that touches controls checks
 * Dispatcher access and, when called from another thread, requeues itself with BeginInvoke, so
 * worker events may call it directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using AOUtils.Libraries;
using System.Windows.Threading;

namespace AOUtils
{
    public partial class Runner : Window
    {
        /// <summary>
        /// Signatures that the UI methods below pass to Dispatcher.BeginInvoke when they are called
        /// from a worker thread, so each method can requeue itself on the UI thread with the same
        /// arguments.
        /// </summary>
        delegate void EnableControlsHandler(bool state);
        delegate void PlaceItemOnGridHandler(OptimizedItem item, Grid grid);
        delegate void UpdateProgressBarHandler(long i);
        delegate void ItemSourceHandler(ItemsControl control, IEnumerable itemsSource);
        delegate void UpdateTextBoxHandler(string message, bool append);
        delegate void ProgressReported(int percent);
        delegate void CreateStatsHandler();
        delegate void OptimizeSelectionHandler(Grid grid);
        delegate void OptimizeWeaponSelectionHandler();

        /// <summary>
        /// Maps each equipment page to the grid that shows it. ItemFound indexes it by the page an
        /// item reports, so a page missing here would throw. Both implant pages share implantGrid,
        /// which is why CreateStats and SearchFinished read only ImplantPsychic: reading both would
        /// visit the same panels twice.
        /// </summary>
        Dictionary<EquipmentPage, EquipmentGrid> grids = new Dictionary<EquipmentPage, EquipmentGrid>();

        /// <summary>
        /// Loads resources on the thread started in Window_Loaded and raises ProgressUpdate and
        /// ResourcesLoaded from there. Its Skills and Xml are read only after loading.
        /// </summary>
        ItemsHandler itemshandler = new ItemsHandler();
        /// <summary>
        /// Runs on the thread started by searchButton_Click and raises ProgressUpdate, ItemFound
        /// and SearchFinished from that thread, so those handlers reach controls only through the
        /// Dispatcher checks.
        /// </summary>
        ItemSearcher searcher = new ItemSearcher();

        public Runner()
        {
            InitializeComponent();
            grids.Add(EquipmentPage.Clothing, clothingGrid);
            grids.Add(EquipmentPage.Weapons, weaponGrid);
            grids.Add(EquipmentPage.ImplantPsychic, implantGrid);
            grids.Add(EquipmentPage.ImplantDeck, implantGrid);
            // Handlers are attached in the constructor, before Window_Loaded starts any worker, so
            // every event from the loader or the searcher has a listener.
            itemshandler.ProgressUpdate += new EventHandler<ProgressUpdateEventArgs>(ProgressUpdate);
            itemshandler.ResourcesLoaded += new EventHandler<EventArgs>(ResourcesLoaded);
            searcher.ProgressUpdate += new EventHandler<ProgressUpdateEventArgs>(ProgressUpdate);
            searcher.ItemFound += new EventHandler<ItemFoundEventArgs>(ItemFound);
            searcher.SearchFinished += new EventHandler<EventArgs>(SearchFinished);
        }

        void SearchFinished(object sender, EventArgs e)
        {
            // Runs on the search thread, so each call below posts itself to the Dispatcher.
            // OptimizeSelection, OptimizeWeaponSelection and CreateStats use Background priority,
            // which is lower than the Normal priority of PlaceItemOnGrid, so item placements still
            // queued from ItemFound are carried out before any panel is chosen. Weapons get the
            // general pass first, then the dual-wield check overrides the two hand panels, and
            // stats are summed last over the final choices.
            EnableControls(true);
            OptimizeSelection(grids[EquipmentPage.Clothing]);
            OptimizeSelection(grids[EquipmentPage.Weapons]);
            OptimizeSelection(grids[EquipmentPage.ImplantPsychic]);
            OptimizeWeaponSelection();
            CreateStats();
        }

        /// <summary>
        /// Chooses between a dual-wield pair and a single weapon for the two hand panels of
        /// weaponGrid. From each panel's context menu it takes, in menu order, the first
        /// dual-wieldable melee item, the first dual-wieldable ranged item and the first item that
        /// is not dual-wieldable. Each pair is scored as the sum of both sides' absolute sort-skill
        /// values. A pair wins only when its sum is strictly greater than both the other pair and
        /// the best single item, so ties go to the single weapon.
        /// </summary>
        void OptimizeWeaponSelection()
        {
            if (Dispatcher.CheckAccess())
            {
                // Children 2 and 12 are read as the two hand panels. The casts throw if the grid
                // layout puts another element at either position.
                IconDockPanel primaryWeapon = (IconDockPanel)weaponGrid.Children[2];
                IconDockPanel secondaryWeapon = (IconDockPanel)weaponGrid.Children[12];

                // There is nothing to weigh unless both hands already hold a selection from
                // OptimizeSelection.
                if (primaryWeapon.SelectedItem == null || secondaryWeapon.SelectedItem == null) return;
                // && binds tighter than ||, so this reads as two whole groups. The choice is left
                // alone when both held items are dual-wieldable with MultiMelee above zero, or
                // both are dual-wieldable with MultiRanged above zero.
                if (primaryWeapon.SelectedItem.IsDualWieldable && primaryWeapon.SelectedItem.MultiMelee > 0 &&
                    secondaryWeapon.SelectedItem.IsDualWieldable && secondaryWeapon.SelectedItem.MultiMelee > 0 ||
                    primaryWeapon.SelectedItem.IsDualWieldable && primaryWeapon.SelectedItem.MultiRanged > 0 &&
                    secondaryWeapon.SelectedItem.IsDualWieldable && secondaryWeapon.SelectedItem.MultiRanged > 0)
                    return;

                OptimizedItem meleePrimary = null;
                OptimizedItem meleeSecondary = null;
                OptimizedItem rangedPrimary = null;
                OptimizedItem rangedSecondary = null;
                OptimizedItem primary = null;
                OptimizedItem secondary = null;

                bool gotMeleePri = false;
                bool gotMeleeSec = false;
                bool gotRangedPri = false;
                bool gotRangedSec = false;
                bool gotSingleItem = false;

                OptimizedItem temp;

                // Each flag stops its slot at the first match, so the candidates are the earliest
                // entries in menu order, not the ones with the highest values.
                for (int i = 0; i < primaryWeapon.ContextMenu.Items.Count; i++)
                {
                    temp = ((MenuItem)primaryWeapon.ContextMenu.Items[i]).Tag as OptimizedItem;
                    if (!gotMeleePri && temp.IsDualWieldable && temp.WeaponType == WeaponType.Melee)
                    {
                        meleePrimary = temp;
                        gotMeleePri = true;
                    }
                    if (!gotRangedPri && temp.IsDualWieldable && temp.WeaponType == WeaponType.Ranged)
                    {
                        rangedPrimary = temp;
                        gotRangedPri = true;
                    }
                    if (!gotSingleItem && !temp.IsDualWieldable)
                    {
                        primary = temp;
                        gotSingleItem = true;
                    }
                }

                // Only the single-item flag is reset for the second panel, because the melee and
                // ranged flags already have separate primary and secondary versions.
                gotSingleItem = false;

                for (int i = 0; i < secondaryWeapon.ContextMenu.Items.Count; i++)
                {
                    temp = ((MenuItem)secondaryWeapon.ContextMenu.Items[i]).Tag as OptimizedItem;
                    if (!gotMeleeSec && temp.IsDualWieldable && temp.WeaponType == WeaponType.Melee)
                    {
                        meleeSecondary = temp;
                        gotMeleeSec = true;
                    }
                    if (!gotRangedSec && temp.IsDualWieldable && temp.WeaponType == WeaponType.Ranged)
                    {
                        rangedSecondary = temp;
                        gotRangedSec = true;
                    }
                    if (!gotSingleItem && !temp.IsDualWieldable)
                    {
                        secondary = temp;
                        gotSingleItem = true;
                    }
                }

                int meleeCombo = 0;
                int rangedCombo = 0;
                int singleBest = 0;
                bool singlePrimary = true;

                // A pair may be half filled, since a missing side adds nothing. For example, one
                // dual-wieldable melee item worth 30 still gives meleeCombo 30.
                if (meleePrimary != null)
                    meleeCombo += meleePrimary.GetAbsoluteSkillValues()[meleePrimary.SortSkill];
                if (meleeSecondary != null)
                    meleeCombo += meleeSecondary.GetAbsoluteSkillValues()[meleeSecondary.SortSkill];
                if (rangedPrimary != null)
                    rangedCombo += rangedPrimary.GetAbsoluteSkillValues()[rangedPrimary.SortSkill];
                if (rangedSecondary != null)
                    rangedCombo += rangedSecondary.GetAbsoluteSkillValues()[rangedSecondary.SortSkill];
                // singleBest is the larger of the two single candidates, with ties going to the
                // primary panel. singlePrimary records which panel it came from, so the other
                // panel can be emptied.
                if (primary != null && secondary == null)
                    singleBest = primary.GetAbsoluteSkillValues()[primary.SortSkill];
                else if (primary == null && secondary != null)
                    singleBest = secondary.GetAbsoluteSkillValues()[secondary.SortSkill];
                else if (primary != null && secondary != null)
                {
                    int priTemp = primary.GetAbsoluteSkillValues()[primary.SortSkill];
                    int secTemp = secondary.GetAbsoluteSkillValues()[secondary.SortSkill];
                    if (priTemp >= secTemp)
                        singleBest = priTemp;
                    else
                    {
                        singleBest = secTemp;
                        singlePrimary = false;
                    }
                }

                // Example: melee 30 + 25 = 55, ranged 40 and single 50 select the melee pair. With
                // melee 50 and single 50, the strict comparison falls through to the single
                // weapon.
                if (meleeCombo > rangedCombo && meleeCombo > singleBest)
                {
                    primaryWeapon.SelectedItem = meleePrimary;
                    secondaryWeapon.SelectedItem = meleeSecondary;
                }
                else
                    if (rangedCombo > meleeCombo && rangedCombo > singleBest)
                    {
                        primaryWeapon.SelectedItem = rangedPrimary;
                        secondaryWeapon.SelectedItem = rangedSecondary;
                    }
                    else
                        if (singlePrimary)
                        {
                            // When the single weapon wins, only its own panel keeps a selection
                            // and the other hand is cleared. If no candidate was found at all,
                            // both panels end up null.
                            primaryWeapon.SelectedItem = primary;
                            secondaryWeapon.SelectedItem = null;
                        }
                        else
                        {
                            primaryWeapon.SelectedItem = null;
                            secondaryWeapon.SelectedItem = secondary;
                        }
            }
            else
            {
                // From a worker thread the whole method is requeued at Background priority and
                // runs later on the UI thread.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new OptimizeWeaponSelectionHandler(OptimizeWeaponSelection));
            }
        }

        /// <summary>
        /// Sums the skill bonuses of every selected item in the clothing, implant and weapon grids
        /// and writes them as a three-column table into outputTextBox, replacing any log text. The
        /// layout is column-major: with n names there are n/3 full rows, and the first columns take
        /// any extra names. For n = 7, the rows show keys 0,3,5 and 1,4,6, then a last row with key
        /// 2. For n = 8, the rows show 0,3,6 and 1,4,7, then a last row with keys 2 and 5.
        /// </summary>
        void CreateStats()
        {
            // items holds the running total for each skill name; keys lists the same names once
            // each so they can be sorted and addressed by position.
            SortedDictionary<string, int> items = new SortedDictionary<string, int>();
            List<string> keys = new List<string>();
            if (Dispatcher.CheckAccess())
            {
                OptimizedItem tempItem;

                foreach (IconDockPanel iconDockPanel in grids[EquipmentPage.Clothing].Children)
                {
                    // Panels with no selection are skipped. A name met for the first time starts
                    // its total and later ones add to it, so two items that each give +10 to a
                    // skill show 20.
                    tempItem = iconDockPanel.SelectedItem;
                    if (tempItem != null)
                        foreach (KeyValuePair<string, int> kvp in tempItem.GetSkillValues())
                            if (!items.ContainsKey(kvp.Key))
                            {
                                keys.Add(kvp.Key);
                                items.Add(kvp.Key, kvp.Value);
                            }
                            else
                                items[kvp.Key] += kvp.Value;
                }

                // ImplantPsychic and ImplantDeck map to the same grid, so reading one of them
                // covers all implant panels.
                foreach (IconDockPanel iconDockPanel in grids[EquipmentPage.ImplantPsychic].Children)
                {
                    tempItem = iconDockPanel.SelectedItem;
                    if (tempItem != null)
                        foreach (KeyValuePair<string, int> kvp in tempItem.GetSkillValues())
                            if (!items.ContainsKey(kvp.Key))
                            {
                                keys.Add(kvp.Key);
                                items.Add(kvp.Key, kvp.Value);
                            }
                            else
                                items[kvp.Key] += kvp.Value;
                }

                foreach (IconDockPanel iconDockPanel in grids[EquipmentPage.Weapons].Children)
                {
                    tempItem = iconDockPanel.SelectedItem;
                    if (tempItem != null)
                        foreach (KeyValuePair<string, int> kvp in tempItem.GetSkillValues())
                            if (!items.ContainsKey(kvp.Key))
                            {
                                keys.Add(kvp.Key);
                                items.Add(kvp.Key, kvp.Value);
                            }
                            else
                                items[kvp.Key] += kvp.Value;
                }

                // Sorting gives each name a fixed position. The row loop addresses names by that
                // position and looks up their totals by name.
                keys.Sort();

                StringBuilder sb = new StringBuilder();

                // Each full row takes one name from each column. Column starts are 0, n/3 and 2n/3
                // when n divides by 3, and they shift by one or two when the first columns hold an
                // extra name. {0,-25} left-aligns the name in 25 characters and {1,7} right-aligns
                // the total in 7.
                for (int i = 0; i < items.Count / 3; i++)
                {
                    if (items.Count % 3 == 0)
                        sb.AppendFormat("{0,-25}:{1,7} | {2,-25}:{3,7} | {4,-25}:{5,7}" + Environment.NewLine, keys[i], items[keys[i]], keys[i + items.Count / 3], items[keys[i + items.Count / 3]], keys[i + items.Count / 3 * 2], items[keys[i + items.Count / 3 * 2]]);

                    else if (items.Count % 3 == 1)
                        sb.AppendFormat("{0,-25}:{1,7} | {2,-25}:{3,7} | {4,-25}:{5,7}" + Environment.NewLine, keys[i], items[keys[i]], keys[i + items.Count / 3 + 1], items[keys[i + items.Count / 3 + 1]], keys[i + (items.Count / 3 * 2) + 1], items[keys[i + (items.Count / 3 * 2) + 1]]);

                    else
                        sb.AppendFormat("{0,-25}:{1,7} | {2,-25}:{3,7} | {4,-25}:{5,7}" + Environment.NewLine, keys[i], items[keys[i]], keys[i + items.Count / 3 + 1], items[keys[i + items.Count / 3 + 1]], keys[i + (items.Count / 3 * 2) + 2], items[keys[i + (items.Count / 3 * 2) + 2]]);
                }

                // Leftover names go in a final row with no line break. One extra name sits at the
                // end of the first column; two extras sit at the ends of the first and second
                // columns.
                if (items.Count % 3 == 1)
                    sb.AppendFormat("{0,-25}:{1,7}", keys[items.Count / 3], items[keys[items.Count / 3]]);

                if (items.Count % 3 == 2)
                    sb.AppendFormat("{0,-25}:{1,7} | {2,-25}:{3,7}", keys[(items.Count / 3)], items[keys[(items.Count / 3)]], keys[(items.Count / 3 * 2) + 1], items[keys[(items.Count / 3 * 2) + 1]]);

                // The text is replaced, so progress messages written by UpdateTextBox are gone
                // once the stats are shown.
                outputTextBox.Text = sb.ToString();
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new CreateStatsHandler(CreateStats));
            }
        }

        void ItemFound(object sender, ItemFoundEventArgs e)
        {
            // Raised on the search thread. The item goes to the grid for its own equipment page,
            // and PlaceItemOnGrid moves the work to the UI thread.
            PlaceItemOnGrid(e.Item, grids[e.Item.EquipmentPage]);
        }

        void ResourcesLoaded(object sender, EventArgs e)
        {
            // Raised by the loader thread after loading. The skill list is bound and the controls
            // are re-enabled, and both steps are posted to the UI thread.
            SetItemSource(skillsListBox, itemshandler.Skills);
            EnableControls(true);
        }

        void SetItemSource(ItemsControl control, IEnumerable itemsSource)
        {
            if (Dispatcher.CheckAccess())
            {
                control.ItemsSource = itemsSource;
            }
            else
            {
                // From a worker the binding is queued at Normal priority with the same control and
                // source.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ItemSourceHandler(SetItemSource), control, itemsSource);
            }
        }

        void ProgressUpdate(object sender, ProgressUpdateEventArgs e)
        {
            // Progress events from both workers share this handler: the message is appended to the
            // log and e.Number drives the progress bar.
            UpdateTextBox(e.Message, true);
            UpdateProgressBar(e.Number);
        }

        void UpdateTextBox(string message, bool append)
        {
            if (Dispatcher.CheckAccess())
            {
                // An empty message leaves the text unchanged, so an update may move only the
                // progress bar.
                if (message != string.Empty)
                {
                    if (append)
                        outputTextBox.Text += message + Environment.NewLine;
                    else
                        outputTextBox.Text = message + Environment.NewLine;
                }
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateTextBoxHandler(UpdateTextBox), message, append);
            }
        }

        void UpdateProgressBar(long i)
        {
            if (Dispatcher.CheckAccess())
            {
                progressBar.Value = i;
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateProgressBarHandler(UpdateProgressBar), i);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Controls stay disabled until ResourcesLoaded, so no search can start before
            // itemshandler.Xml and Skills are ready. Loading runs on its own thread to keep the
            // window responsive.
            EnableControls(false);
            Thread thread = new Thread(itemshandler.LoadResources);
            thread.Start();
        }

        /// <summary>
        /// Enables or disables all search inputs together. They are re-enabled after loading and
        /// after each search, and from a worker the call is posted at Background priority.
        /// </summary>
        void EnableControls(bool state)
        {
            if (Dispatcher.CheckAccess())
            {
                searchButton.IsEnabled = state;
                clearButton.IsEnabled = state;
                professionComboBox.IsEnabled = state;
                breedComboBox.IsEnabled = state;
                skillsListBox.IsEnabled = state;
                factionComboBox.IsEnabled = state;
                useSocialArmorCheckBox.IsEnabled = state;
                levelNumericUpDown.IsEnabled = state;
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new EnableControlsHandler(EnableControls), state);
            }
        }

        private void searchButton_Click(object sender, RoutedEventArgs e)
        {
            // The form is cleared even when the skill check below fails, so a missing skill still
            // empties the previous results.
            ClearForm();
            if (skillsListBox.SelectedValue == null)
            {
                MessageBox.Show("No skill selected", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            EnableControls(false);
            // Criteria are copied from the controls here on the UI thread, so the search thread
            // never reads controls. The object is handed to Search through Thread.Start.
            SearchCriteria criteria = new SearchCriteria();

            criteria.Breed = (Breed)breedComboBox.SelectedValue;
            criteria.Profession = (Professions)professionComboBox.SelectedValue;
            criteria.Faction = (Faction)factionComboBox.SelectedValue;
            criteria.Skill = skillsListBox.SelectedValue.ToString();
            criteria.Level = levelNumericUpDown.Value;
            criteria.UseSocial = (bool)useSocialArmorCheckBox.IsChecked;
            criteria.Xml = itemshandler.Xml;

            Thread thread = new Thread(searcher.Search);
            thread.Start(criteria);
        }

        /// <summary>
        /// Tries to select item in the panel at currentGridIndex, comparing it with earlier panels
        /// so a unique item is not selected twice. compareGridIndex walks from 0 up to maxIndex. A
        /// non-unique item, or a unique one that has passed every earlier panel, is selected as
        /// soon as its Slot shares a bit with the current panel's Slot. When an earlier panel
        /// already holds an item of the same name, one of the two panels moves to its next
        /// candidate, advancing its SelectedIndex and restarting its comparison at 0.
        /// </summary>
        void SelectPlacement(OptimizedItem item, Grid grid, int currentGridIndex, int compareGridIndex, int maxIndex, int currentContextMenuIndex)
        {
            // Items with no positive value in the sort skill are never placed, so a panel whose
            // best choice scores 0 stays empty.
            if (item.GetAbsoluteSkillValues()[item.SortSkill] <= 0)
            {
                return;
            }

            // Ends the recursion once either index runs past the last panel.
            if (currentGridIndex >= grid.Children.Count || compareGridIndex >= grid.Children.Count)
            {
                return;
            }

            IconDockPanel currentItem = grid.Children[currentGridIndex] as IconDockPanel;
            IconDockPanel compareItem = grid.Children[compareGridIndex] as IconDockPanel;

            // When compareGridIndex equals maxIndex, the panel being compared is the current one,
            // which means every earlier panel has been checked.
            if (!item.Unique || compareGridIndex == maxIndex)
            {
                if ((item.Slot & currentItem.Slot) != 0)
                {
                    currentItem.SelectedItem = item;

                    return;
                }
            }

            // An earlier panel that cannot hold this slot, or that holds a different item, poses
            // no conflict, so the walk moves on to the next index.
            if ((item.Slot & compareItem.Slot) == 0)
            {
                SelectPlacement(item, grid, currentGridIndex, ++compareGridIndex, maxIndex, currentContextMenuIndex);
            }
            else if (compareItem.SelectedItem == null || !compareItem.SelectedItem.Name.Equals(item.Name))
            {
                SelectPlacement(item, grid, currentGridIndex, ++compareGridIndex, maxIndex, currentContextMenuIndex);
            }
            else if (compareItem.SelectedItem != null && compareItem.SelectedItem.Name.Equals(item.Name))
            {
                // The same unique item is in both panels. If only the current panel has another
                // candidate, the current panel falls back to it and rechecks from index 0.
                if (currentItem.HasNextItem && !compareItem.HasNextItem)
                {
                    SelectPlacement(currentItem.NextItem, grid, currentGridIndex, 0, maxIndex, ++currentItem.SelectedIndex);
                }
                else if (!currentItem.HasNextItem && compareItem.HasNextItem)
                {
                    // If only the earlier panel has another candidate, this item continues toward
                    // its own placement, and then the earlier panel takes its next candidate.
                    // compareGridIndex - 1 undoes the increment so it addresses that earlier
                    // panel.
                    SelectPlacement(item, grid, currentGridIndex, ++compareGridIndex, maxIndex, currentItem.SelectedIndex);
                    if (compareItem.HasNextItem)
                    {
                        SelectPlacement(compareItem.NextItem, grid, compareGridIndex - 1, 0, maxIndex, ++compareItem.SelectedIndex);
                    }
                }
                else if (currentItem.HasNextItem && compareItem.HasNextItem)
                {
                    // With candidates on both sides, the panel whose next candidate compares
                    // greater under OptimizedItem's operators gives up the shared item. On an
                    // equal ranking the current panel moves.
                    if (currentItem.NextItem > compareItem.NextItem)
                    {
                        SelectPlacement(currentItem.NextItem, grid, currentGridIndex, 0, maxIndex, ++currentItem.SelectedIndex);
                    }
                    else if (currentItem.NextItem < compareItem.NextItem)
                    {
                        SelectPlacement(item, grid, currentGridIndex, ++compareGridIndex, maxIndex, currentItem.SelectedIndex);
                        if (compareItem.HasNextItem)
                        {
                            SelectPlacement(compareItem.NextItem, grid, compareGridIndex - 1, 0, maxIndex, ++compareItem.SelectedIndex);
                        }
                    }
                    else if (currentItem.NextItem == currentItem.NextItem)
                    {
                        SelectPlacement(currentItem.NextItem, grid, currentGridIndex, 0, maxIndex, ++currentItem.SelectedIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Runs one placement pass over a grid. For every panel with a context menu, the first menu
        /// entry is offered to SelectPlacement with the panel's own index as maxIndex, so it is
        /// checked only against panels before it. Panels are handled in child order, so for unique
        /// items an earlier panel keeps its choice unless SelectPlacement moves it on.
        /// </summary>
        public void OptimizeSelection(Grid grid)
        {
            if (Dispatcher.CheckAccess())
            {
                IconDockPanel tempIconDockPanel;
                OptimizedItem tempMenuItem;
                MenuItem tempMenuTag;

                for (int i = 0; i < grid.Children.Count; i++)
                {
                    tempIconDockPanel = (IconDockPanel)grid.Children[i];
                    if (tempIconDockPanel.ContextMenu != null)
                    {
                        // Entry 0 is the panel's starting candidate, so a panel's menu, when it
                        // exists, must hold at least one entry.
                        tempMenuTag = (MenuItem)tempIconDockPanel.ContextMenu.Items[0];
                        tempMenuItem = (OptimizedItem)tempMenuTag.Tag;
                        SelectPlacement(tempMenuItem, grid, i, 0, i, 0);
                    }
                }
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new OptimizeSelectionHandler(OptimizeSelection), grid);
            }
        }

        /// <summary>
        /// Builds one context-menu entry for an item. Tag holds the item so the selection code can
        /// read it back. The header shows the name with its sort-skill value from GetSkillValues,
        /// and the tooltip lists quality, flags and the item's on-wear modifiers.
        /// </summary>
        MenuItem CreateMenuItem(OptimizedItem item)
        {
            MenuItem menuItem = new MenuItem();
            menuItem.Tag = item;

            menuItem.Header = item.Name + " (" + item.GetSkillValues()[item.SortSkill] + ")";
            menuItem.ToolTip = item.Name + Environment.NewLine + "Ql " + item.Ql + Environment.NewLine;

            if (item.Unique) menuItem.ToolTip += "Unique" + Environment.NewLine;
            if (item.NoDrop) menuItem.ToolTip += "NoDrop" + Environment.NewLine;
            if (item.Social) menuItem.ToolTip += "Social" + Environment.NewLine;

            menuItem.ToolTip += Environment.NewLine;

            // Modifier arguments come in pairs, a skill followed by its amount, so the loop steps
            // by 2. Any requirements on the skill are printed above its tab-indented line, and the
            // same listing is repeated for Self targets below.
            if (item.OnWear.Functions[FunctionType.Modify].Targets.Contains(TargetType.Character))
                for (int i = 0; i < item.OnWear.Functions[FunctionType.Modify].Targets[TargetType.Character].Arguments.Count; i += 2)
                {
                    OptimizedArgument skill = item.OnWear.Functions[FunctionType.Modify].Targets[TargetType.Character].Arguments[i];
                    OptimizedArgument modify = item.OnWear.Functions[FunctionType.Modify].Targets[TargetType.Character].Arguments[i + 1];

                    if (skill.Requirements.Count > 0)
                        foreach (OptimizedRequirement or in skill.Requirements)
                            menuItem.ToolTip += or.Statistic + " " + or.Operator.ToString() + " " + or.Value + " " + or.ChildOp + Environment.NewLine;
                    menuItem.ToolTip += "\t" + skill.Value + " " + modify.Value + Environment.NewLine;
                }
            if (item.OnWear.Functions[FunctionType.Modify].Targets.Contains(TargetType.Self))
                for (int i = 0; i < item.OnWear.Functions[FunctionType.Modify].Targets[TargetType.Self].Arguments.Count; i += 2)
                {
                    OptimizedArgument skill = item.OnWear.Functions[FunctionType.Modify].Targets[TargetType.Self].Arguments[i];
                    OptimizedArgument modify = item.OnWear.Functions[FunctionType.Modify].Targets[TargetType.Self].Arguments[i + 1];

                    if (skill.Requirements.Count > 0)
                        foreach (OptimizedRequirement or in skill.Requirements)
                            menuItem.ToolTip += or.Statistic + " " + or.Operator.ToString() + " " + or.Value + " " + or.ChildOp + Environment.NewLine;
                    menuItem.ToolTip += "\t" + skill.Value + " " + modify.Value + Environment.NewLine;
                }

            return menuItem;
        }

        /// <summary>
        /// Adds the item to every panel whose Slot shares a bit with the item's Slot, so an item
        /// that fits several slots appears in each of them. A new MenuItem is built for each panel
        /// because a WPF element can have only one parent.
        /// </summary>
        void PlaceItemOnGrid(OptimizedItem item, Grid grid)
        {
            if (Dispatcher.CheckAccess())
            {
                foreach (IconDockPanel icd in grid.Children)
                {
                    if ((item.Slot & icd.Slot) > 0)
                    {
                        icd.AddItem(CreateMenuItem(item));
                    }
                }
            }
            else
            {
                // From the search thread this is posted at Normal priority, ahead of the
                // Background optimization calls queued by SearchFinished.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new PlaceItemOnGridHandler(PlaceItemOnGrid), item, grid);
            }
        }

        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            ClearForm();
        }

        /// <summary>
        /// Resets the log and all three grids; both the Clear button and a new search call this.
        /// </summary>
        void ClearForm()
        {
            outputTextBox.Text = string.Empty;
            weaponGrid.Clear();
            clothingGrid.Clear();
            implantGrid.Clear();
        }

        private void SelectedItemChangedHandler(object sender, ItemChangedEventArgs e)
        {
            // Any change of a panel's selection redraws the stats table, so manual picks update
            // the totals.
            CreateStats();
        }

        private void ExportAunoClick(object sender, RoutedEventArgs e)
        {
            // The address built from the current selections is handed to Process.Start.
            string url = BuildAunoUrl();
            ProcessStartInfo startInfo = new ProcessStartInfo(url);
            Process.Start(startInfo);
        }

        /// <summary>
        /// Builds a query address from the current selections. Each grid has its own table from
        /// Slot to the number written into the parameter names. Each grid also gets an index of 1,
        /// 2 or 3 so that parameters from different grids stay apart.
        /// </summary>
        private string BuildAunoUrl()
        {
            // Every panel with a selection must have its Slot as a key here, or the lookup in
            // BuildAunoUrlPart throws KeyNotFoundException.
            Dictionary<Slot, int> weaponGridMap = new Dictionary<Slot, int>();
            weaponGridMap.Add(Slot.Hud1, 2);
            weaponGridMap.Add(Slot.Hud2, 32768);
            weaponGridMap.Add(Slot.Hud3, 4);
            weaponGridMap.Add(Slot.Util1, 8);
            weaponGridMap.Add(Slot.Util2, 16);
            weaponGridMap.Add(Slot.Util3, 32);
            weaponGridMap.Add(Slot.RightHand, 64);
            weaponGridMap.Add(Slot.Deck, 128);
            weaponGridMap.Add(Slot.LeftHand, 256);
            weaponGridMap.Add(Slot.Deck1, 512);
            weaponGridMap.Add(Slot.Deck2, 1024);
            weaponGridMap.Add(Slot.Deck3, 2048);
            weaponGridMap.Add(Slot.Deck4, 4096);
            weaponGridMap.Add(Slot.Deck5, 8192);
            weaponGridMap.Add(Slot.Deck6, 16384);

            Dictionary<Slot, int> clothingGridMap = new Dictionary<Slot, int>();
            clothingGridMap.Add(Slot.Neck, 2);
            clothingGridMap.Add(Slot.Head, 4);
            clothingGridMap.Add(Slot.Back, 8);
            clothingGridMap.Add(Slot.RightShoulder, 16);
            clothingGridMap.Add(Slot.Chest, 32);
            clothingGridMap.Add(Slot.LeftShoulder, 64);
            clothingGridMap.Add(Slot.RightArm, 128);
            clothingGridMap.Add(Slot.Hands, 256);
            clothingGridMap.Add(Slot.LeftArm, 512);
            clothingGridMap.Add(Slot.RightWrist, 1024);
            clothingGridMap.Add(Slot.Legs, 2048);
            clothingGridMap.Add(Slot.LeftWrist, 4096);
            clothingGridMap.Add(Slot.RightFinger, 8192);
            clothingGridMap.Add(Slot.Feet, 16384);
            clothingGridMap.Add(Slot.LeftFinger, 32768);

            Dictionary<Slot, int> implantGridMap = new Dictionary<Slot, int>();
            implantGridMap.Add(Slot.Eyes, 2);
            implantGridMap.Add(Slot.Head, 4);
            implantGridMap.Add(Slot.Ears, 8);
            implantGridMap.Add(Slot.RightArm, 16);
            implantGridMap.Add(Slot.Chest, 32);
            implantGridMap.Add(Slot.LeftArm, 64);
            implantGridMap.Add(Slot.RightWrist, 128);
            implantGridMap.Add(Slot.Waist, 256);
            implantGridMap.Add(Slot.LeftWrist, 512);
            implantGridMap.Add(Slot.RightHand, 1024);
            implantGridMap.Add(Slot.Legs, 2048);
            implantGridMap.Add(Slot.LeftHand, 4096);
            implantGridMap.Add(Slot.Feet, 8192);

            StringBuilder sbResult = new StringBuilder("http://auno.org/ao/equip.php?noedit=1");

            sbResult.Append(BuildAunoUrlPart(weaponGridMap, weaponGrid, 1));
            sbResult.Append(BuildAunoUrlPart(clothingGridMap, clothingGrid, 2));
            sbResult.Append(BuildAunoUrlPart(implantGridMap, implantGrid, 3));

            return sbResult.ToString();
        }

        /// <summary>
        /// Appends an id and a ql parameter for each selected panel, named from the grid index and
        /// the panel's mapped slot number. Example: index 2 and a panel whose slot maps to 8,
        /// holding item Id 1234 at Ql 200, add &amp;id2-8=1234&amp;ql2-8=200. Panels without a
        /// selection add nothing, so an empty grid yields an empty string.
        /// </summary>
        private string BuildAunoUrlPart(Dictionary<Slot, int> map, EquipmentGrid grid, int index)
        {
            StringBuilder sb = new StringBuilder();
            foreach (IconDockPanel icd in grid.Children)
                if (icd.SelectedItem != null)
                    sb.AppendFormat("&id{3}-{0}={1}&ql{3}-{0}={2}", map[icd.Slot], icd.SelectedItem.Id, icd.SelectedItem.Ql, index);

            return sb.ToString();
        }
    }
}
