/*
 * Extends the MAUI image button with one string State, "Normal", "Hover", "Selected" or
 * "Disabled", computed from IsEnabled, the bindable Selected flag and a pointer hover flag. A
 * pointer gesture recognizer reports the hover, and hover changes, IsEnabled changes and Selected
 * changes all call UpdateVisualState to recompute State. A Selected change also calls
 * SelectChanged after State is refreshed.
 */
using ELBELIA.Debug;
using Microsoft.Maui.Controls;

namespace ELBELIA.Components.Maui.Controls
{
    public class ImageButton : Microsoft.Maui.Controls.ImageButton
    {
        public ImageButton()
        {
            // Attached in the constructor, so every instance tracks hover.
            Microsoft.Maui.Controls.PointerGestureRecognizer Recognizer = new Microsoft.Maui.Controls.PointerGestureRecognizer();
            Recognizer.PointerEntered += OnPointerEntered;
            Recognizer.PointerExited  += OnPointerExited ;
            GestureRecognizers.Add(Recognizer);
        }
        /// <summary>
        /// Cleared when the button is disabled, so re-enabling it does not show a stale hover.
        /// </summary>
        private bool m_bHover = false;
        private void OnPointerEntered(object? sender, Microsoft.Maui.Controls.PointerEventArgs e)
        {
            // Pointer events are ignored while disabled, so after re-enabling, Hover appears only
            // once the pointer enters again.
            if(IsEnabled==false) 
                return;


            m_bHover = true;
            UpdateVisualState();
        }
        private void OnPointerExited(object? sender, Microsoft.Maui.Controls.PointerEventArgs e)
        {
            if(IsEnabled==false) 
                return;

            m_bHover = false;
            UpdateVisualState();
        }
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Only IsEnabled is handled here, because Selected has its own changed callback.
            if (propertyName == nameof(IsEnabled))
            {
                if( IsEnabled == false) 
                    m_bHover = false;

                UpdateVisualState();
            }
        }

        //-------------------------------------------------------------------------------------
        // Public Interface
        //------------------

        #region Public Interface

        public static readonly BindableProperty SelectedProperty =
            BindableProperty.Create( nameof(Selected), typeof(bool), typeof(ImageButton), false, BindingMode.OneWay, null
                            , (bindable, oldvalue, newvalue) => {
                                   // Runs when a new value differs from the old one, which
                                   // refreshes State and then notifies SelectChanged.
                                   HMDebug.Verify(bindable is ImageButton);
                                   ((ImageButton)bindable).InvalidateSelected();
                              },null);
        public bool Selected
        {
            get
            {
                HMDebug.Verify(GetValue(SelectedProperty) is bool);
                return (bool)GetValue(SelectedProperty) ;
            }
            set
            {
                SetValue(SelectedProperty, value);
            }
        }

        #endregion

        #region Public - Select Invalidate

		public void InvalidateSelected()
		{
			UpdateVisualState();
        
            // Called after UpdateVisualState, so the handler sees the new State; the argument is
            // the current Selected value.
            SelectChanged?.Invoke(Selected);
			
        }

        /// <summary>
        /// A public field holding the callback that receives Selected.
        /// </summary>
        public System.Action<bool>? SelectChanged;

        #endregion

        #region State visual

        public static readonly BindableProperty  StateProperty =
                    BindableProperty.Create(nameof(State), typeof(string), typeof(ImageButton), "Normal");

        public string State
        {
            get { HMDebug.Verify( GetValue(StateProperty) is string ); return (string)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// Disabled wins over Selected, and Selected wins over Hover. For example, enabled,
        /// selected and hovered gives "Selected", and disabled and selected gives "Disabled".
        /// </summary>
        public void UpdateVisualState()
        {
            if( IsEnabled == true )
            {
                if(Selected==true)
                {
                    State = "Selected";
                }
                else
                {
                    if(m_bHover==true)
                        State = "Hover";
                    else
                        State = "Normal";
                }
            }
            else
            {
                State  = "Disabled";
            }
        }

        #endregion

    }
}
