/*
 * Backs the macro editing page. It keeps the list of macro records (MacrosData), a parallel
 * collection of row models (MacroItems) that the page binds to, and the name of the selected
 * macro. A full list pushed through SetMacrosData rebuilds the rows and the selection. The GUI
 * commands (add, rename, clone, remove) instead edit the list in place and patch single rows
 * through UpdateMacroItem. Changes are reported outward through the public Action callbacks, and
 * row snapshots go to listeners added with Register. Per-type editors come from MacroItemFeature
 * objects, created lazily for each macro type, whose save, stop and recording callbacks route back
 * into this view model.
 */
#define QE_DEBUG_L1

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using QECommon;
using QuantumApp.Feature;
using QuantumApp.Views;

namespace QuantumApp.Macro
{
    public partial class MacroEditPageViewModel : ObservableObject
    {
        /// <summary>
        /// GetMacroIcon returns this row icon for keyboard macros only. Every other type gets
        /// URL_ITEM_IMAGE.
        /// </summary>
        private const string KEYBOARD_ITEM_IMAGE = "keyboard_item.png";
        private const string URL_ITEM_IMAGE = "url_item.png";
        /// <summary>
        /// Add and Clone refuse to create a macro once MacrosData holds this many entries, checked
        /// through IsAtMaxMacroCount.
        /// </summary>
        public const int MAX_MACRO_COUNT = 60;

        /// <summary>
        /// Outbound notification of each ADD, MODIFY, DELETE and STOP this view model performs.
        /// Each one carries a cloned MACRO_ITEM, or for STOP an item built from the macro name
        /// only.
        /// </summary>
        public Action<MACRO_ITEM_OPERATE>? MacroItemOperateAction;
        public Action<MACRO_RECORD_STATUS>? MacroRecordStatusAction;
        public Action<string>? ShowToastAction;
        public Action<string>? RefreshSelectedMacroViewAction;
        /// <summary>
        /// Multicast delegate fed by Register/Unregister. It receives a fresh List copy of
        /// MacroItems after a full rebuild and after each single-row update.
        /// </summary>
        private Action<List<MacroItemModel>>? OnMacroItemsAction;

        /// <summary>
        /// Used only for IsInOperation. While that returns true, the Add, Rename, Clone and Remove
        /// commands do nothing.
        /// </summary>
        private readonly ISafePropListenedSession m_SafeSession;
        /// <summary>
        /// Cache of one MacroItemFeature per MacroType, filled lazily by GetItemFeature under a
        /// lock on this dictionary.
        /// </summary>
        private readonly Dictionary<MacroType, MacroItemFeature> m_ItemFeatureMap;
        /// <summary>
        /// Clone of the selected macro as last seen. ShouldRefreshSelectedMacroView compares a new
        /// snapshot against it, so the open editor is refreshed only when the same macro's content
        /// changes. It is reset on every selection change and after a local save.
        /// </summary>
        private MACRO_ITEM? m_pPreviousSelectedMacroData;

        /// <summary>
        /// Uses &gt;= so the limit also holds if a pushed list already exceeds it. For example, 60
        /// items gives true, and then the opacity below is 0.5.
        /// </summary>
        public bool IsAtMaxMacroCount => MacrosData.Count >= MAX_MACRO_COUNT;

        public double CreateNewButtonOpacity => IsAtMaxMacroCount ? 0.5 : 1.0;

        public MacroEditPageViewModel(ISafePropListenedSession safeSession)
        {
            m_SafeSession = safeSession;
            m_ItemFeatureMap = new Dictionary<MacroType, MacroItemFeature>();
        }

        /// <summary>
        /// The toolkit generates the MacrosData property from this field. OnMacrosDataChanged runs
        /// only when a different list is assigned, not when this list is mutated in place, so the
        /// in-place edit paths raise their own notifications.
        /// </summary>
        [ObservableProperty]
        private List<MACRO_ITEM> m_MacrosData = [];
        [ObservableProperty]
        private string m_SelectedMacroName = string.Empty;
        [ObservableProperty]
        private ObservableCollection<MacroItemModel> m_MacroItems = new ObservableCollection<MacroItemModel>();
        /// <summary>
        /// Rebuilds every row model from the new list, keeping the selection when the selected name
        /// still exists. Otherwise it falls back to the first macro, or to no selection when the
        /// list is empty.
        /// </summary>
        partial void OnMacrosDataChanged(List<MACRO_ITEM> value)
        {
            QEDebug.Log.Info($"[Macro] MacrosData changed, total items: {value.Count}");
            RaiseMacroCountDerivedNotifications();
            // update macro items for UI display
            ObservableCollection<MacroItemModel> items = new ObservableCollection<MacroItemModel>();
            // Stays false when SelectedMacroName is not in the new list, so the stale name is
            // cleared below before the default selection is applied.
            bool isSelectedExist = false;
            foreach (var item in MacrosData)
            {
                MacroItemModel modelItem = new MacroItemModel
                {
                    MacroDisplayName = item.DisplayName,
                    MacroName = item.Name,
                    MacroType = item.Type,
                    MacroIcon = GetMacroIcon(item.Type),
                    IsLoop = item.IsLoop
                };
                // set selected state for the item
                if (item.Name == SelectedMacroName)
                {
                    modelItem.IsSelected = true;
                    isSelectedExist = true;
                }
                items.Add(modelItem);
            }
            // Replaces the whole collection rather than editing it. OnSelectedMacroNameChanged
            // looks up rows in MacroItems, so it has to point at the new rows before the selection
            // is changed below.
            MacroItems = items;
            if (!isSelectedExist)
            {
                SelectedMacroName = string.Empty;
            }
            // Setting SelectedMacroName through SetSelectedMacro triggers
            // OnSelectedMacroNameChanged. That marks the row and stores a fresh snapshot, so the
            // comparison below finds no difference for a newly chosen macro.
            if (string.IsNullOrEmpty(SelectedMacroName) && MacrosData.Count > 0)
            {
                // set the first item as selected by default
                SetSelectedMacro(MacrosData[0].Name);
            }

            OnPropertyChanged(nameof(IsEmpty));
            // Listeners get a List copy, so changes they make to it do not touch MacroItems.
            OnMacroItemsAction?.Invoke([.. MacroItems]);
            MACRO_ITEM? selectedMacroSnapshot = GetSelectedMacroDataSnapshot(value, SelectedMacroName);
            // refresh the selected macro view only when data has changed while keeping the same selection
            if (ShouldRefreshSelectedMacroView(selectedMacroSnapshot))
            {
                // The new snapshot becomes the baseline, so the same content pushed again later
                // does not refresh the view twice.
                m_pPreviousSelectedMacroData = selectedMacroSnapshot;
                RefreshSelectedMacroViewAction?.Invoke(SelectedMacroName);
            }
        }

        /// <summary>
        /// The toolkit calls this only when the name actually changes. Reselecting the current name
        /// keeps the old snapshot in place.
        /// </summary>
        partial void OnSelectedMacroNameChanged(string oldValue, string newValue)
        {
            QEDebug.Log.Info($"[Macro] SelectedMacroName changed: {oldValue} -> {newValue}");
            // A blank old name means nothing was selected, so there is no row to clear.
            if (!string.IsNullOrWhiteSpace(oldValue))
            {
                // LastOrDefault picks the last row with that name when the collection holds
                // duplicates. The same lookup is used throughout.
                MacroItemModel? oldData = MacroItems.LastOrDefault(x => x.MacroName == oldValue);
                if (oldData is not null)
                {
                    oldData.IsSelected = false;
                }
            }
            MacroItemModel? newData = MacroItems.LastOrDefault(x => x.MacroName == newValue);
            if (newData is null)
            {
                QEDebug.Log.Warning($"[Macro] Selected item view model not found. Name={newValue}");
                // not found
                m_pPreviousSelectedMacroData = null;
                return;
            }
            newData.IsSelected = true;
            // Taking the baseline at selection time means the first data push after a switch does
            // not count as a content change.
            m_pPreviousSelectedMacroData = GetSelectedMacroDataSnapshot(MacrosData, newValue);
        }
        public bool IsEmpty => MacrosData.Count == 0;
        // interface 
        public bool Register(Action<List<MacroItemModel>> action)
        {
            OnMacroItemsAction += action;
            action([.. MacroItems]);
            return true;
        }
        public void Unregister(Action<List<MacroItemModel>> action)
        {
            OnMacroItemsAction -= action;
        }
        /// <summary>
        /// An empty name, or a name not found in MacrosData, clears the selection instead of
        /// leaving it pointing at a missing macro.
        /// </summary>
        public void SetSelectedMacro(string macroName)
        {
            if (string.IsNullOrEmpty(macroName))
            {
                SelectedMacroName = string.Empty;
                return;
            }

            if (MacrosData.FindIndex(x => x.Name == macroName) < 0)
            {
                QEDebug.Log.Error("[Macro] Select item failed, not found. Name=" + macroName);
                SelectedMacroName = string.Empty;
                return;
            }
            SelectedMacroName = macroName;
            QEDebug.Log.Info($"[Macro] Selected item changed. Name=" + SelectedMacroName);

        }
        /// <summary>
        /// An update that is element-by-element equal to the current list is dropped, so rows and
        /// selection are not rebuilt. Otherwise a new list is assigned, which fires
        /// OnMacrosDataChanged.
        /// </summary>
        public void SetMacrosData(in MACRO_ITEM[] valueList)
        {
            QEDebug.Log.Info($"[Macro] SetMacrosData count: {valueList.Length}");
            if (IsSameMacrosData(valueList))
            {
                return;
            }
            MacrosData = valueList.ToList();
        }

        /// <summary>
        /// Returns true if the macro configuration limit has been reached.
        /// </summary>
        private bool RejectIfMaxMacroCountReached()
        {
            if (!IsAtMaxMacroCount)
            {
                return false;
            }

            QEDebug.Log.Warning($"[Macro] Max macro count ({MAX_MACRO_COUNT}) reached.");
            ShowToastAction?.Invoke(QECommon.Localization.Localized.Str("Reached maximum macro number"));
            return true;
        }

        /// <summary>
        /// Returns a Clone of the first macro whose Name matches. It returns null for a blank name
        /// or no match, which disables the refresh check.
        /// </summary>
        private static MACRO_ITEM? GetSelectedMacroDataSnapshot(IEnumerable<MACRO_ITEM> macroItems,
            string? selectedMacroName)
        {
            if (string.IsNullOrWhiteSpace(selectedMacroName))
            {
                return null;
            }

            foreach (MACRO_ITEM item in macroItems)
            {
                if (item.Name == selectedMacroName)
                {
                    return item.Clone();
                }
            }

            return null;
        }

        /// <summary>
        /// Refreshes only when both snapshots exist and differ by MACRO_ITEM.Equals. A missing
        /// baseline means the selection was just set or was invalid.
        /// </summary>
        private bool ShouldRefreshSelectedMacroView(MACRO_ITEM? selectedMacroSnapshot)
        {
            if (selectedMacroSnapshot == null || m_pPreviousSelectedMacroData == null)
            {
                return false;
            }
            // do not refresh if is same
            return !(m_pPreviousSelectedMacroData.Value.Equals(selectedMacroSnapshot.Value));
        }

        #region GUI Interface
        /// <summary>
        /// New macros get a fresh GUID as their internal Name, while DisplayName starts as "New
        /// Macro" and is made unique in AddItem.
        /// </summary>
        [RelayCommand]
        public void Add(MacroType type)
        {
            QEDebug.Log.Info($"[Macro] Add new item. Type={type}");
            if (!m_SafeSession.IsInOperation())
            {
                if (RejectIfMaxMacroCountReached())
                {
                    return;
                }
                MACRO_ITEM item = new MACRO_ITEM
                {
                    Type = type,
                    DisplayName = "New Macro",
                    Name = Guid.NewGuid().ToString(),
                    IsLoop = false,
                    IsStandardDelays = false,
                    StandardDelays = 50,
                    ActionList = [],
                };
                AddItem(item);
            }
        }

        /// <summary>
        /// The MODIFY notification is sent even when RenameItem found nothing, in which case it
        /// carries a default MACRO_ITEM.
        /// </summary>
        [RelayCommand]
        public void Rename(RenameMacroArgs args)
        {
            if (!m_SafeSession.IsInOperation())
            {
                QEDebug.Log.Info("[Macro] Rename:" + args.Name + ":" + args.DisplayName);
                RenameItem(args.Name, args.DisplayName);
                MacroItemOperateAction?.Invoke(new MACRO_ITEM_OPERATE { Type = MacroOperateType.MODIFY, Item = GetMacroData(args.Name) ?? new MACRO_ITEM() });
            }
        }

        /// <summary>
        /// The copy gets a new GUID name and a numbered display name from CloneMacro. It is
        /// appended without being selected, and it is announced as ADD after it has been added
        /// locally.
        /// </summary>
        [RelayCommand]
        private void Clone(string name)
        {
            if (!m_SafeSession.IsInOperation())
            {
                if (RejectIfMaxMacroCountReached())
                {
                    return;
                }
                QEDebug.Log.Info("[Macro] Clone:" + name);
                var item = CloneMacro(name);
                if (item.HasValue)
                {
                    MACRO_ITEM_OPERATE op = new MACRO_ITEM_OPERATE { Type = MacroOperateType.ADD, Item = item.Value.Clone() };
                    QEDebug.Log.Info("[Macro] Duplicate:" + op.Item.Name);
                    CopyMacro(name, op);
                    MacroItemOperateAction?.Invoke(op);
                }
            }
        }

        /// <summary>
        /// The record is read before removal because the IsLoop flag decides whether a STOP
        /// notification goes out ahead of DELETE.
        /// </summary>
        [RelayCommand]
        private void Remove(string name)
        {
            if (!m_SafeSession.IsInOperation())
            {
                QEDebug.Log.Info("[Macro] Remove:" + name);
                var item = GetMacroData(name);
                if (!item.HasValue)
                {
                    QEDebug.Log.Warning("Macro Not found " + name);
                    return;
                }
                RemoveMacro(name);
                if (item.Value.IsLoop)
                {
                    OnMacroStopped(name);
                }
                MacroItemOperateAction?.Invoke(new MACRO_ITEM_OPERATE { Type = MacroOperateType.DELETE, Item = item.Value.Clone() });
            }
        }

        /// <summary>
        /// The outgoing macro's editor view is destroyed before the incoming one is shown. The
        /// target row's IsModifying flag is passed along so the feature can restore an editing
        /// state.
        /// </summary>
        [RelayCommand]
        private void ShowItemView(MacroShowItemViewArguments args)
        {
            var originItem = GetMacroData(args.OldItemName);
            var targetItem = GetMacroData(args.NewItemName);
            if (originItem.HasValue)
            {
                GetItemFeature(originItem.Value.Type)?.DestroyItemView(originItem.Value);
            }
            if (targetItem.HasValue)
            {
                MacroItemFeature? feature = GetItemFeature(targetItem.Value.Type);
                var targetViewModelItem = MacroItems.LastOrDefault(x => x.MacroName == args.NewItemName);
                if (targetViewModelItem is null)
                {
                    QEDebug.Log.Error("[Macro] ShowItemViewCommand failed: item view model not found. Name=" + args.NewItemName);
                    return;
                }
                // The cast is safe here because HasValue was checked just above.
                feature?.ShowItemView((MACRO_ITEM)targetItem, targetViewModelItem.IsModifying);
            }
        }

        [RelayCommand]
        private void CreateMacroView(CreateMacroViewArguments args)
        {
            MacroItemFeature? feature = GetItemFeature(args.MacroType);
            args.Result = feature?.CreateContentView();
        }
        #endregion

        private static string GetMacroIcon(MacroType type)
        {
            if (type == MacroType.KEY_BOARD)
            {
                return KEYBOARD_ITEM_IMAGE;
            }
            // REDIRECT
            return URL_ITEM_IMAGE;
        }
        /// <summary>
        /// The comparison depends on order. The same macros in a different order count as a change
        /// and cause a full rebuild.
        /// </summary>
        private bool IsSameMacrosData(in MACRO_ITEM[] valueList)
        {
            if (MacrosData.Count != valueList.Length)
            {
                return false;
            }
            for (int i = 0; i < valueList.Length; i++)
            {
                if (!MacrosData[i].Equals(valueList[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns name unchanged when no DisplayName uses it. Otherwise it takes a prefix and a
        /// starting number from PresetNameHelper and tries "prefix (n)", raising n until that text
        /// is unused.
        /// </summary>
        public string GetValidName(string name)
        {
            if (MacrosData.Any(item => item.DisplayName == name) == false)
            {
                return name;
            }
            var (prefix, startNumber) = PresetNameHelper.GetNextNameCandidate(name);
            string newName;
            do
            {
                newName = $"{prefix} ({startNumber++})";
            } while (MacrosData.Any(p => p.DisplayName == newName));
            return newName;
        }

        /// <summary>
        /// Returns false for an unknown macro or an unsupported type, so leaving it never prompts.
        /// Otherwise the type's feature decides.
        /// </summary>
        public bool ShouldConfirmBeforeLeavingMacro(string macroName)
        {
            QEDebug.Log.Info("[Macro] ShouldConfirmBeforeLeavingMacro: " + macroName);
            var data = GetMacroData(macroName);
            if (!data.HasValue)
            {
                return false;
            }

            MacroItemFeature? feature = GetItemFeature(data.Value.Type);
            return feature != null && feature.ShouldConfirmBeforeLeaving();
        }

        /// <summary>
        /// The reminder result is applied to the macro being left before the selection moves,
        /// because ProcessLeaveMacroConfirmation looks that macro up by its old name.
        /// </summary>
        public void ProcessSwitchMacroConfirmation(in SWITCH_MACRO_REMINDER value, string oldName, string newName)
        {
            QEDebug.Log.Info($"[Macro] ProcessSwitchMacroConfirmation: {oldName} -> {newName}, status={value.Status}");
            ProcessLeaveMacroConfirmation(value, oldName);
            SetSelectedMacro(newName);
        }

        public void ProcessLeaveMacroConfirmation(in SWITCH_MACRO_REMINDER value, string macroName)
        {
            QEDebug.Log.Info($"[Macro] ProcessLeaveMacroConfirmation: {macroName}, status={value.Status}");
            var data = GetMacroData(macroName);
            if (!data.HasValue)
            {
                return;
            }

            MacroItemFeature? feature = GetItemFeature(data.Value.Type);
            feature?.ProcessLeaveConfirmation(value);
        }

        #region Macro VM controll
        /// <summary>
        /// Listeners are told about the ADD before the item is stored locally. The row is appended
        /// and the new macro is selected, and the property notifications are raised by hand because
        /// an in-place Add does not fire OnMacrosDataChanged.
        /// </summary>
        private void AddItem(MACRO_ITEM item)
        {
            item.DisplayName = GetValidName(item.DisplayName);
            MacroItemOperateAction?.Invoke(new MACRO_ITEM_OPERATE { Type = MacroOperateType.ADD, Item = item.Clone() });

            // MACRO_ITEM is a value type, so a later change to the local item would not reach the
            // stored copy. GetValidName is therefore applied above, before this Add.
            MacrosData.Add(item);
            UpdateMacroItem(item, MacroOperateType.ADD);
            SetSelectedMacro(item.Name);
            OnPropertyChanged(nameof(IsEmpty));
            RaiseMacroCountDerivedNotifications();
        }

        private void RaiseMacroCountDerivedNotifications()
        {
            OnPropertyChanged(nameof(IsAtMaxMacroCount));
            OnPropertyChanged(nameof(CreateNewButtonOpacity));
        }

        /// <summary>
        /// MACRO_ITEM is a value type, so the entry is copied out, changed and written back.
        /// Changing MacrosData[index].DisplayName directly would not update the list.
        /// </summary>
        private void RenameItem(string name, string displayName)
        {
            var index = MacrosData.FindIndex(i => i.Name == name);
            if (index < 0)
            {
                QEDebug.Log.Warning("Macro Not found " + name + ", displayName=" + displayName);
                return;
            }

            MACRO_ITEM value = MacrosData[index];
            value.DisplayName = displayName;
            MacrosData[index] = value;
            UpdateMacroItem(value, MacroOperateType.MODIFY);
        }

        /// <summary>
        /// Returns a copy of the stored struct, or null when the name is unknown. Callers change
        /// the list through its index, not through this result.
        /// </summary>
        private MACRO_ITEM? GetMacroData(string name)
        {
            var index = MacrosData.FindIndex(i => i.Name == name);
            if (index < 0)
            {
                return null;
            }
            return MacrosData[index];
        }

        /// <summary>
        /// Patches one row to match a change already made in MacrosData. Only after the row changes
        /// does it push the rows to listeners. A missing row on delete or modify, an existing row
        /// on add, or an unchanged row on modify returns early without notifying.
        /// </summary>
        private void UpdateMacroItem(MACRO_ITEM item, MacroOperateType type)
        {
            var viewModelItem = MacroItems.LastOrDefault(it => it.MacroName == item.Name);
            switch (type)
            {
                case MacroOperateType.DELETE:
                    if (viewModelItem is null)
                    {
                        QEDebug.Log.Error("Macro item view model not found for delete: " + item.Name);
                        return;
                    }
                    MacroItems.Remove(viewModelItem);
                    break;
                case MacroOperateType.ADD:
                    if (viewModelItem is not null)
                    {
                        QEDebug.Log.Error("Macro item view model already exists for add: " + item.Name);
                        return;
                    }
                    MacroItems.Add(new MacroItemModel
                    {
                        MacroDisplayName = item.DisplayName,
                        MacroName = item.Name,
                        MacroType = item.Type,
                        MacroIcon = GetMacroIcon(item.Type),
                        IsLoop = item.IsLoop
                    });
                    break;
                case MacroOperateType.MODIFY:
                    if (viewModelItem is null)
                    {
                        QEDebug.Log.Error("Macro item view model not found for modify: " + item.Name);
                        return;
                    }
                    if (IsSameMacroItemModel(viewModelItem, item))
                    {
                        QEDebug.Log.Warning("Macro item view model is the same, no need to update. Name: " + item.Name);
                        return;
                    }
                    viewModelItem.MacroDisplayName = item.DisplayName;
                    viewModelItem.MacroName = item.Name;
                    viewModelItem.MacroType = item.Type;
                    viewModelItem.MacroIcon = GetMacroIcon(item.Type);
                    viewModelItem.IsLoop = item.IsLoop;
                    break;
                default:
                    QEDebug.Log.Error($"Unsupported macro operate type for view update: {type}");
                    return;
            }
            OnMacroItemsAction?.Invoke([.. MacroItems]);
        }

        /// <summary>
        /// The icon check compares icons derived from the types, so it adds nothing beyond the type
        /// comparison on the line before it.
        /// </summary>
        private static bool IsSameMacroItemModel(MacroItemModel targetItem, MACRO_ITEM item)
        {
            return targetItem.MacroDisplayName == item.DisplayName
                && targetItem.MacroName == item.Name
                && targetItem.MacroType == item.Type
                && GetMacroIcon(targetItem.MacroType) == GetMacroIcon(item.Type)
                && targetItem.IsLoop == item.IsLoop;
        }


        /// <summary>
        /// Builds the copy without storing it. The display name starts from PresetNameHelper's
        /// prefix and number and is raised until unused, for example "prefix (3)" if "prefix (2)"
        /// is taken. The internal Name is always a fresh GUID.
        /// </summary>
        private MACRO_ITEM? CloneMacro(string name)
        {
            var source = GetMacroData(name);
            if (!source.HasValue)
            {
                QEDebug.Log.Warning("Macro Not found " + name);
                return null;
            }

            var (prefix, startNumber) = PresetNameHelper.GetNextNameCandidate(source.Value.DisplayName);
            string newName;
            do
            {
                newName = $"{prefix} ({startNumber++})";
            } while (MacrosData.Any(p => p.DisplayName == newName));
            // clone item
            MACRO_ITEM newItem = source.Value.Clone();
            newItem.DisplayName = newName;
            newItem.Name = Guid.NewGuid().ToString();
            return newItem;
        }


        private void CopyMacro(string sourceName, in MACRO_ITEM_OPERATE data)
        {
            // A copy whose Name is already present is ignored. This is unlikely given the fresh
            // GUID, but it keeps Name unique within MacrosData.
            if (IsExistMacroName(data.Item.Name))
            {
                QEDebug.Log.Warning("[Add] Macro exist.");
                return;
            }
            MacrosData.Add(data.Item);
            UpdateMacroItem(data.Item, MacroOperateType.ADD);
            OnPropertyChanged(nameof(IsEmpty));
            RaiseMacroCountDerivedNotifications();
        }

        /// <summary>
        /// After removal, the selection moves to the last remaining macro if the removed one was
        /// selected. Otherwise the current selection is reapplied.
        /// </summary>
        private void RemoveMacro(string name)
        {
            if (IsExistMacroName(name) == false)
            {
                QEDebug.Log.Warning("[Remove] Macro not found.");
                return;
            }
            var index = MacrosData.FindIndex(item => item.Name == name);
            if (index < 0)
            {
                QEDebug.Log.Warning("[Remove] Macro not found: " + name);
                return;
            }
            var removedItem = MacrosData[index];
            MacrosData.RemoveAt(index);
            UpdateMacroItem(removedItem, MacroOperateType.DELETE);
            // With no macros left, LastOrDefault yields a default item that carries no name, so
            // SetSelectedMacro clears the selection.
            string changeName = SelectedMacroName == name ? MacrosData.LastOrDefault().Name : SelectedMacroName;
            SetSelectedMacro(changeName);
            OnPropertyChanged(nameof(IsEmpty));
            RaiseMacroCountDerivedNotifications();
        }

        /// <summary>
        /// Compares against the internal Name, not DisplayName. Returns false for an empty list.
        /// </summary>
        public bool IsExistMacroName(string name)
        {
            var findItem = false;
            for (int i = 0; i < MacrosData.Count; i++)
            {
                if (MacrosData[i].Name == name)
                {
                    findItem = true;
                    break;
                }
            }
            return findItem;
        }

        /// <summary>
        /// Same linear search as IsExistMacroName, but on the user-visible DisplayName that
        /// GetValidName keeps unique.
        /// </summary>
        public bool IsExistMacroDisplayName(string name)
        {
            var findItem = false;
            for (int i = 0; i < MacrosData.Count; i++)
            {
                if (MacrosData[i].DisplayName == name)
                {
                    findItem = true;
                    break;
                }
            }
            return findItem;
        }
        #endregion

        #region Macro Item
        /// <summary>
        /// Returns null for any type other than KEY_BOARD or REDIRECT. The first request for a
        /// supported type creates the feature, wires its callbacks to this view model and caches
        /// it, so later calls reuse the same instance.
        /// </summary>
        private MacroItemFeature? GetItemFeature(MacroType type)
        {
            lock (m_ItemFeatureMap)
            {
                if (type != MacroType.KEY_BOARD && type != MacroType.REDIRECT)
                {
                    QEDebug.Log.Error($"Unsupported macro type: {type}");
                    return null;
                }
                if (!m_ItemFeatureMap.TryGetValue(type, out var feature))
                {
                    switch (type)
                    {
                        case MacroType.KEY_BOARD:
                            feature = new MacroKeyboardFeature();
                            break;
                        case MacroType.REDIRECT:
                            feature = new MacroRedirectFeature();
                            break;
                        default:
                            QEDebug.Log.Error($"Unsupported macro type: {type}");
                            break;
                    }
                    if (feature != null)
                    {
                        // These callbacks are attached only when the feature is created, so each
                        // cached feature is wired exactly once.
                        feature.SaveItemAction = MacroItemModify;
                        feature.StopRunningMacroAction = OnMacroStopped;
                        feature.RecordingStatus = OnRecordingStatus;
                        m_ItemFeatureMap[type] = feature;
                    }
                }
                return feature;
            }
        }

        /// <summary>
        /// Called through a feature's SaveItemAction when the user saves an editor. The saved
        /// content is merged into the stored macro, the row is patched, a metric is recorded, and
        /// MODIFY is announced.
        /// </summary>
        private void MacroItemModify(MACRO_ITEM item)
        {
            QEDebug.Log.Info("item did modify:" + item.Name);
            // The match uses the internal Name. A saved item whose macro was removed meanwhile is
            // logged and dropped.
            var targetIndex = MacrosData.FindIndex(x => x.Name == item.Name);
            if (targetIndex < 0)
            {
                QEDebug.Log.Error("[Macro] Select item failed, not found. Name=" + item.Name);
                return;
            }

            MACRO_ITEM modifiedMacro = MergeMacroContent(MacrosData[targetIndex], item);
            MacrosData[targetIndex] = modifiedMacro;
            // The snapshot is taken from the stored merged item so that when the device echoes this
            // save back through SetMacrosData, ShouldRefreshSelectedMacroView can compare against
            // it and skip a redundant refresh of the open editor.
            m_pPreviousSelectedMacroData = modifiedMacro.Clone();
            UpdateMacroItem(modifiedMacro, MacroOperateType.MODIFY);
            OnMacroConfigured(modifiedMacro);
            MacroItemOperateAction?.Invoke(new MACRO_ITEM_OPERATE { Type = MacroOperateType.MODIFY, Item = modifiedMacro.Clone() });
            QEDebug.Log.Info("[Macro] Item modified invoked:" + item.Name);
        }

        /// <summary>
        /// Only the loop flag, the delay settings and the action list come from the incoming item.
        /// Name, DisplayName and Type keep their stored values, so a save from the editor cannot
        /// rename or retype a macro.
        /// </summary>
        private MACRO_ITEM MergeMacroContent(in MACRO_ITEM currentItem, in MACRO_ITEM incomingItem)
        {
            MACRO_ITEM mergedItem = currentItem;
            mergedItem.IsLoop = incomingItem.IsLoop;
            mergedItem.IsStandardDelays = incomingItem.IsStandardDelays;
            mergedItem.StandardDelays = incomingItem.StandardDelays;
            // A new List holds the stored actions, so the stored macro does not share a list
            // instance with the editor's item. A null incoming list becomes an empty one.
            mergedItem.ActionList = incomingItem.ActionList != null
                ? new List<MACRO_ACTION>(incomingItem.ActionList)
                : new List<MACRO_ACTION>();
            return mergedItem;
        }

        /// <summary>
        /// Reached from Remove for looping macros and from a feature's StopRunningMacroAction. The
        /// STOP item carries only the macro name, with type MacroType.NONE.
        /// </summary>
        private void OnMacroStopped(string macroName)
        {
            QEDebug.Log.Info("Macro stopped: " + macroName);
            MacroItemOperateAction?.Invoke(new MACRO_ITEM_OPERATE { Type = MacroOperateType.STOP, Item = new MACRO_ITEM(MacroType.NONE, macroName ?? "", "") });
        }

        /// <summary>
        /// Relays the feature's recording state unchanged to MacroRecordStatusAction.
        /// </summary>
        private void OnRecordingStatus(bool bRecording)
        {
            QEDebug.Log.Info("[Macro] RecordingState: " + (bRecording ? "start" : "stop"));
            MacroRecordStatusAction?.Invoke(new MACRO_RECORD_STATUS { bIsRecording = bRecording });
        }

        /// <summary>
        /// Keyboard macros commit one "keyboard" event per save. Redirect macros commit one event
        /// per URL or app action, so a save with two URL actions and one app action commits three
        /// events. Other types commit nothing.
        /// </summary>
        private void OnMacroConfigured(MACRO_ITEM item)
        {
            if (item.Type == MacroType.KEY_BOARD)
            {
                new MacroEventMetrics("keyboard").Commit();
            }
            else if (item.Type == MacroType.REDIRECT)
            {
                foreach (MACRO_ACTION action in item.ActionList)
                {
                    if (action.Type == MacroActionType.REDIRECT_URL)
                    {
                        new MacroEventMetrics("url").Commit();
                    }
                    else if (action.Type == MacroActionType.REDIRECT_APP)
                    {
                        new MacroEventMetrics("application").Commit();
                    }
                }
            }
        }
        #endregion
    }
}
