/*
 * Shows the macro list beside an editor area for the selected macro, and keeps the two in step.
 * Each change of SelectedMacroName swaps the editor content and schedules a delayed scroll that
 * brings the selected item into view. Editor views come from CreateMacroViewDelegate and are
 * cached per macro type. Item views add themselves to a set when loaded, which is later used to
 * hide their toolbars. Switching macros, creating a new one or going back first passes through a
 * confirmation popup when the view model asks for one, and going back unhooks bindings and events
 * before the cached views are torn down on the dispatcher.
 */
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuantumApp.Views;
using QuantumApp.Controls;
using System.Windows.Input;
using Microsoft.Maui.Platform;
using QECommon;
using Microsoft.Maui.Graphics;
using QuantumApp.Localization;
using QECommon.Localization;
using System.Runtime.CompilerServices;
using QuantumApp.Common;

namespace QuantumApp.Macro
{
    public partial class MacroEditPageView : PageView
    {
        /// <summary>
        /// Two-way bound. On every change it swaps the editor content, passing both the old and the
        /// new name so ShowItemViewDelegate learns which item was left. It then queues a scroll so
        /// the newly selected list item becomes visible.
        /// </summary>
        public static readonly BindableProperty SelectedMacroNameProperty =
            BindableProperty.Create(
                nameof(SelectedMacroName),
                typeof(string),
                typeof(MacroEditPageView),
                string.Empty,
                BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var pageView = (MacroEditPageView)bindable;
                    pageView.UpdateItemContentView(oldValue as string, newValue as string);
                    pageView.ScrollToMacroItemView();
                });

        public string SelectedMacroName
        {
            get => (string)GetValue(SelectedMacroNameProperty);
            set => SetValue(SelectedMacroNameProperty, value);
        }

        /// <summary>
        /// Command executed with a MacroShowItemViewArguments on every call to
        /// UpdateItemContentView, whether or not an editor view was found.
        /// </summary>
        public static readonly BindableProperty ShowItemViewDelegateProperty =
            BindableProperty.Create(nameof(ShowItemViewDelegate), typeof(ICommand), typeof(MacroEditPageView), default(ICommand), BindingMode.TwoWay);

        public ICommand ShowItemViewDelegate
        {
            get => (ICommand)GetValue(ShowItemViewDelegateProperty);
            set => SetValue(ShowItemViewDelegateProperty, value);
        }

        /// <summary>
        /// Command expected to fill CreateMacroViewArguments.Result with an editor view for the
        /// given MacroType. If Result stays null, nothing is cached and the editor area ends up
        /// empty.
        /// </summary>
        public static readonly BindableProperty CreateMacroViewDelegateProperty =
            BindableProperty.Create(nameof(CreateMacroViewDelegate), typeof(ICommand), typeof(MacroEditPageView), default(ICommand), BindingMode.TwoWay);

        public ICommand CreateMacroViewDelegate
        {
            get => (ICommand)GetValue(CreateMacroViewDelegateProperty);
            set => SetValue(CreateMacroViewDelegateProperty, value);
        }

        /// <summary>
        /// Resource keys set with SetDynamicResource, so the button background follows resource
        /// changes rather than holding a fixed colour.
        /// </summary>
        private const string CREATE_NEW_BUTTON_BACKGROUND_COLOR_KEY = "fg3";
        private const string CREATE_NEW_BUTTON_HOVER_BACKGROUND_COLOR_KEY = "bg6";

        /// <summary>
        /// One editor view per macro type, so switching between two macros of the same type reuses
        /// the same view.
        /// </summary>
        private Dictionary<MacroType, View> m_MacroViews = new Dictionary<MacroType, View>();
        /// <summary>
        /// Cancellation counter for delayed scrolls. Each scroll captures the value it set and
        /// gives up if the counter has moved on during its delay.
        /// </summary>
        private int m_ScrollToMacroItemRequestId;
        /// <summary>
        /// Item views that are currently loaded. RefreshCard walks this set, and OnPreBackward uses
        /// it to unhook the load handlers.
        /// </summary>
        private readonly HashSet<MacroItemView> m_LoadedMacroItemViews = new HashSet<MacroItemView>();

        public MacroEditPageView(RouterView view, string pageName)
            : base(view, pageName)
        {
            InitializeComponent();
            HasContentAreaScroll = true;

            // Hover highlight for the create-new button. Pointer events only swap its background
            // resource.
            PointerGestureRecognizer pointerGestureRecognizer = new PointerGestureRecognizer();
            pointerGestureRecognizer.PointerEntered += OnCreateNewButtonPointerEntered;
            pointerGestureRecognizer.PointerExited += OnCreateNewButtonPointerExited;
            CreateNewButtonBorder.GestureRecognizers.Add(pointerGestureRecognizer);

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        protected override void OnPreBackward()
        {
            // Invalidates any pending scroll before the list and bindings are taken down.
            m_ScrollToMacroItemRequestId++;

            var viewModel = BindingContext as MacroEditPageViewModel;
            if (viewModel != null)
            {
                viewModel.RefreshSelectedMacroViewAction = null;
            }

            // Notifies ShowItemViewDelegate that the selected item is being left and replaces the
            // editor content with whatever the empty name resolves to.
            UpdateItemContentView(SelectedMacroName, string.Empty);
            // The list source is detached before the binding context is cleared below.
            MacroItemList.ClearValue(ItemsView.ItemsSourceProperty);

            foreach (var item in m_MacroViews.Values)
            {
                item.BindingContext = null;
            }
            BindingContext = null;

            // Unhooks the Loaded and Unloaded handlers from every item view still tracked, then
            // empties the set.
            foreach (var item in m_LoadedMacroItemViews)
            {
                var view = (VisualElement)item;
                view.Loaded -= OnMacroItemViewLoaded;
                view.Unloaded -= OnMacroItemViewUnloaded;
            }
            m_LoadedMacroItemViews.Clear();
        }

        protected override void OnPostBackward()
        {
            // Copies the cached views before clearing the dictionary, because the teardown runs
            // later in a dispatched callback, not during this call.
            var detached = m_MacroViews.Values.ToList();
            m_MacroViews.Clear();
            Dispatcher.Dispatch(() =>
            {
                foreach (var item in detached)
                {
                    ViewTeardown.Apply(item);
                }
                ViewTeardown.Apply(this);
            });
        }

        /// <summary>
        /// A newly loaded item starts with its toolbar hidden. If it is the selected macro, the
        /// scroll is retried, since this item may be realized only after an earlier scroll attempt
        /// gave up.
        /// </summary>
        private void OnMacroItemViewLoaded(object sender, EventArgs e)
        {
            if (sender is MacroItemView view)
            {
                m_LoadedMacroItemViews.Add(view);
                view.SetToolbarVisible(false);
                if (view.MacroName == SelectedMacroName)
                {
                    ScrollToMacroItemView();
                }
            }
        }

        private void OnMacroItemViewUnloaded(object sender, EventArgs e)
        {
            if (sender is MacroItemView view)
            {
                m_LoadedMacroItemViews.Remove(view);
            }
        }

        /// <summary>
        /// Attaches the tips area to the create-new button and registers the refresh callback that
        /// the view model uses to rebuild the editor.
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            TipsArea.AttachTarget(CreateNewButtonBorder, TipsRootGrid);
            TipsArea.CreateNewTapped += OnTipsCreateNewTapped;

            var viewModel = ViewModel();
            if (viewModel != null)
            {
                viewModel.RefreshSelectedMacroViewAction = RefreshSelectedMacroView;
            }
        }

        private void OnUnloaded(object sender, EventArgs e)
        {
            m_ScrollToMacroItemRequestId++;
            TipsArea.CreateNewTapped -= OnTipsCreateNewTapped;
            TipsArea.DetachTarget();

            var viewModel = ViewModel();
            // Delegate equality compares target and method, so the callback is cleared only while
            // it still points to this page instance's method.
            if (viewModel != null && viewModel.RefreshSelectedMacroViewAction == new Action<string>(RefreshSelectedMacroView))
            {
                viewModel.RefreshSelectedMacroViewAction = null;
            }
        }

        /// <summary>
        /// Acts only for the currently selected name. Passing the same old and new name re-executes
        /// ShowItemViewDelegate and reapplies the cached editor view.
        /// </summary>
        private void RefreshSelectedMacroView(string macroName)
        {
            if (string.IsNullOrWhiteSpace(macroName) || macroName != SelectedMacroName)
            {
                return;
            }

            UpdateItemContentView(macroName, macroName);
        }

        private void OnMacroItemListLoaded(object sender, EventArgs e)
        {
            ScrollToMacroItemView();
        }

        private void OnTipsCreateNewTapped(object sender, EventArgs e)
        {
            OpenCreateNewPopup();
        }

        private void OnBackgroundTapped(object sender, EventArgs e)
        {
            RefreshCard();
        }

        /// <summary>
        /// Tapping the macro that is already selected only hides toolbars. Otherwise, when
        /// confirmation is needed, the popup's callback hands the user's choice to the view model
        /// together with the current and target names. Without confirmation the selection changes
        /// at once. Toolbars are hidden in both cases, before any popup answer arrives.
        /// </summary>
        private void OnMacroItemTapped(object sender, string name, MacroType type)
        {
            if (!(sender is MacroItemView))
            {
                QEDebug.Log.Error("Sender is not MacroItemView in OnMacroItemTapped.");
                return;
            }

            var viewModel = ViewModel();
            if (viewModel == null)
            {
                QEDebug.Log.Error("ViewModel is null in OnMacroItemTapped.");
                return;
            }

            if (name == SelectedMacroName)
            {
                RefreshCard();
                return;
            }

            if (!TryConfirmLeavingSelectedMacro(value =>
                {
                    viewModel.ProcessSwitchMacroConfirmation(value, SelectedMacroName, name);
                }))
            {
                viewModel.SetSelectedMacro(name);
            }

            RefreshCard();
        }

        /// <summary>
        /// When a confirmation popup is shown, the create-new popup opens only after the user
        /// confirms. Otherwise it opens at once.
        /// </summary>
        private void OnCreateNewTapped(object sender, EventArgs e)
        {
            RefreshCard();

            var viewModel = ViewModel();
            if (viewModel == null)
            {
                QEDebug.Log.Error("ViewModel is null in OnCreateNewTapped.");
                return;
            }

            if (TryConfirmLeavingSelectedMacro(value =>
            {
                viewModel.ProcessLeaveMacroConfirmation(value, SelectedMacroName);
                OpenCreateNewPopup();
            }))
            {
                return;
            }

            OpenCreateNewPopup();
        }

        /// <summary>
        /// At the maximum macro count there is no hover highlight, so the button keeps its normal
        /// background.
        /// </summary>
        private void OnCreateNewButtonPointerEntered(object sender, PointerEventArgs e)
        {
            var viewModel = ViewModel();
            if (viewModel == null || viewModel.IsAtMaxMacroCount)
            {
                return;
            }

            CreateNewButtonBorder.SetDynamicResource(BackgroundColorProperty, CREATE_NEW_BUTTON_HOVER_BACKGROUND_COLOR_KEY);
        }

        private void OnCreateNewButtonPointerExited(object sender, PointerEventArgs e)
        {
            CreateNewButtonBorder.SetDynamicResource(BackgroundColorProperty, CREATE_NEW_BUTTON_BACKGROUND_COLOR_KEY);
        }

        /// <summary>
        /// At the maximum count an info tip is shown instead of the popup. The popup shares this
        /// page's binding context, and its callback re-checks that context because the page may
        /// have been torn down while the popup was open.
        /// </summary>
        private void OpenCreateNewPopup()
        {
            var viewModel = ViewModel();
            if (viewModel == null)
            {
                QEDebug.Log.Error("ViewModel is null in OpenCreateNewPopup.");
                return;
            }

            if (viewModel.IsAtMaxMacroCount)
            {
                var mainPage = Microsoft.Maui.Controls.Application.Current?.MainPage as MainPage;
                mainPage?.ActivateInfoTips(Localized.Str("Reached maximum macro number"), 2000);
                return;
            }

            var popup = new MacroPopup(type =>
            {
                if (!(BindingContext is MacroEditPageViewModel))
                {
                    QEDebug.Log.Error("BindingContext is not MacroEditPageViewModel in MacroPopup callback.");
                    return;
                }
                ViewModel()?.AddCommand.Execute(type);
            })
            { BindingContext = BindingContext };

            popup.Open();
        }

        /// <summary>
        /// The scroll targets SelectedMacroName, so it brings the selected item into view, which is
        /// not necessarily the clone.
        /// </summary>
        private void OnDuplicateClicked(object sender, string name)
        {
            ViewModel()?.CloneCommand.Execute(name);
            ScrollToMacroItemView();
        }

        private void OnDeleteClicked(object sender, string name, string displayName)
        {
            // The macro is removed only when the popup reports Remove. Any other result leaves it
            // in place.
            var popup = new DeleteMacroPopup(displayName, result =>
            {
                if (result == DeleteMacroPopupResult.Remove)
                {
                    ViewModel()?.RemoveCommand.Execute(name);
                    ScrollToMacroItemView();
                }
            });
            popup.Open();
        }

        private void OnRenameClicked(object sender, string name, string displayName)
        {
            // Toolbars are hidden before the rename command runs. The scroll happens even when
            // there is no view model, but it then returns early.
            var viewModel = ViewModel();
            if (viewModel != null)
            {
                RefreshCard();
                viewModel.RenameCommand.Execute(new RenameMacroArgs { Name = name, DisplayName = displayName });
            }
            ScrollToMacroItemView();
        }

        /// <summary>
        /// Name-clash check for display names. It answers false when there is no view model.
        /// </summary>
        private bool OnIsExistDisplayName(string name)
        {
            var viewModel = ViewModel();
            return viewModel != null && viewModel.IsExistMacroDisplayName(name);
        }

        /// <summary>
        /// Hides the toolbars of every other loaded item and leaves the toolbar of the item whose
        /// More button was pressed untouched.
        /// </summary>
        private void OnMoreClicked(object sender, string name)
        {
            RefreshCard(false, name);
        }

        /// <summary>
        /// Logs an error and returns null whenever the binding context is not the expected view
        /// model, so every caller has to handle null.
        /// </summary>
        private MacroEditPageViewModel ViewModel()
        {
            if (!(BindingContext is MacroEditPageViewModel viewModel))
            {
                QEDebug.Log.Error("BindingContext is not MacroEditPageViewModel.");
                return null;
            }
            return viewModel;
        }

        /// <summary>
        /// For example, RefreshCard(false, "A") hides the toolbars of all loaded items except the
        /// one named A. Items that are not loaded are never touched.
        /// </summary>
        private void RefreshCard(bool toolbarVisible = false, string ignoreName = "")
        {
            foreach (var item in m_LoadedMacroItemViews)
            {
                if (item.MacroName != ignoreName)
                {
                    item.SetToolbarVisible(toolbarVisible);
                }
            }
        }

        /// <summary>
        /// Finds the model by the new name, then takes the editor view for its type from the cache
        /// or creates and caches it through the delegate. The content is reassigned only when it
        /// differs, and it becomes null when no model matches or creation fails.
        /// </summary>
        private void UpdateItemContentView(string oldName, string newName)
        {
            var viewModel = ViewModel();
            var model = viewModel?.MacroItems.FirstOrDefault(m => m.MacroName == newName);

            View view = null;
            if (model != null)
            {
                if (!m_MacroViews.TryGetValue(model.MacroType, out view) || view == null)
                {
                    CreateMacroViewArguments arguments = new CreateMacroViewArguments { MacroType = model.MacroType };
                    CreateMacroViewDelegate?.Execute(arguments);
                    if (arguments.Result != null)
                    {
                        view = arguments.Result;
                        m_MacroViews[model.MacroType] = view;
                    }
                }
            }

            MacroShowItemViewArguments itemViewArguments = new MacroShowItemViewArguments()
            {
                OldItemName = oldName,
                NewItemName = newName,
            };
            ShowItemViewDelegate?.Execute(itemViewArguments);

            if (ItemContentView.Content != view)
            {
                ItemContentView.Content = view;
            }
        }

        /// <summary>
        /// Example: two calls in quick succession set the counter to 5 and then 6. After the 100
        /// delay the first call sees 6 and stops. An early return on an empty name still bumps the
        /// counter and so cancels earlier pending scrolls. The index is computed before the delay,
        /// and after it the code re-checks that the list is loaded, the view model exists and the
        /// index is still within the item count.
        /// </summary>
        private async void ScrollToMacroItemView()
        {
            int requestId = ++m_ScrollToMacroItemRequestId;
            if (string.IsNullOrWhiteSpace(SelectedMacroName))
            {
                return;
            }

            var viewModel = ViewModel();
            if (viewModel == null)
            {
                return;
            }

            int targetIndex = viewModel.MacroItems.ToList().FindIndex(item => item.MacroName == SelectedMacroName);
            if (targetIndex < 0)
            {
                return;
            }

            await Task.Delay(100);
            if (requestId != m_ScrollToMacroItemRequestId)
            {
                return;
            }

            if (!MacroItemList.IsLoaded)
            {
                return;
            }

            viewModel = ViewModel();
            if (viewModel == null)
            {
                return;
            }

            if (requestId != m_ScrollToMacroItemRequestId || targetIndex >= viewModel.MacroItems.Count)
            {
                return;
            }
            // Passes -1 as the group index and scrolls without animation.
            MacroItemList.ScrollTo(targetIndex, -1, ScrollToPosition.MakeVisible, false);
        }

        /// <summary>
        /// Returns true at once when no confirmation is needed. Otherwise the task completes with
        /// true after the choice is processed, or with false on cancel. TrySetResult keeps a second
        /// completion from throwing.
        /// </summary>
        protected override Task<bool> OnBackwardRequestedAsync()
        {
            var viewModel = ViewModel();
            if (viewModel == null ||
                string.IsNullOrWhiteSpace(SelectedMacroName) ||
                !viewModel.ShouldConfirmBeforeLeavingMacro(SelectedMacroName))
            {
                return Task.FromResult(true);
            }

            var tcs = new TaskCompletionSource<bool>();
            ShowLeaveMacroConfirmationPopup(
                value =>
                {
                    viewModel.ProcessLeaveMacroConfirmation(value, SelectedMacroName);
                    tcs.TrySetResult(true);
                },
                () =>
                {
                    tcs.TrySetResult(false);
                });

            return tcs.Task;
        }

        /// <summary>
        /// True means a popup was shown and the caller must defer its action to onConfirmed. False
        /// means the caller goes ahead now. A cancel is not passed back, so the current selection
        /// stays.
        /// </summary>
        private bool TryConfirmLeavingSelectedMacro(Action<SWITCH_MACRO_REMINDER> onConfirmed)
        {
            var viewModel = ViewModel();
            if (viewModel == null ||
                string.IsNullOrWhiteSpace(SelectedMacroName) ||
                !viewModel.ShouldConfirmBeforeLeavingMacro(SelectedMacroName))
            {
                return false;
            }

            ShowLeaveMacroConfirmationPopup(onConfirmed);
            return true;
        }

        /// <summary>
        /// The cancel action is optional and does nothing when it is not given.
        /// </summary>
        private void ShowLeaveMacroConfirmationPopup(Action<SWITCH_MACRO_REMINDER> onConfirmed, Action onCanceled = null)
        {
            var popup = new SwitchMacroPopup(
                value => onConfirmed(value),
                () => onCanceled?.Invoke());

            popup.Open();
        }
    }
}
