/*
 * Exposes named input views built from its definitions and turns them on and off according to the
 * global filter and player claims. CheckInputActiveState makes the map active when the activation
 * filter passes and input is either global or claimed by a player. It asks InputSystem to enable
 * or disable the map only when that result differs from m_IsInputActive. The OnInputEnable and
 * OnInputDisable callbacks set that flag and enable or disable every view, and InputUpdate passes
 * the current player ID to each view. GenerateViews builds the views lazily before any lookup,
 * update or toggle.
 */
using UnityEngine;
using System.Collections.Generic;
using Discord;

namespace Discord
{
    public class InputMap : InputMonoBehaviour
    {
        public List<InputMapDefinition> m_Definitions;
		public bool m_GlobalInput = false;
		/// <summary>
		/// Passed to InputSystem.Filter.IsActiveFilter. A null or empty value passes unless the
		/// filter has exclusive entries.
		/// </summary>
		public string m_ActivationFilter;

		/// <summary>
		/// Set only in OnInputEnable and OnInputDisable. CheckInputActiveState compares against it
		/// to skip redundant enable or disable requests.
		/// </summary>
		bool m_IsInputActive;
        List<InputView> m_Views = new List<InputView>();

        public InputMap() { }

        // GETTERS/SETTERS ---
        public T GetInput<T>( string name ) where T : InputView
        {
            // Returns the first view whose name matches and whose type is T. A name match of
            // another type is skipped and the search continues; null is returned when nothing
            // fits.
            GenerateViews();
            for ( int c = m_Views.Count, i = 0; i < c; ++i )
            {
                var view = m_Views[i];
                if ( view != null && view.m_Name.Equals( name ) )
                {
                    T rtn = view as T;
                    if ( rtn != null ) return rtn;
                }
            }
            return null;
        }

        public void ListenForPressed( string name, StringDelegate call )
        {
            var button = GetInput<InputView>( name );
            if (button != null)
            {
                button.ListenForPressed( call );
            }
        }

        public void StopListeningForPressed( string name, StringDelegate call )
        {
            var button = GetInput<InputView>( name );
            if (button != null)
            {
                button.StopListeningForPressed( call );
            }
        }

        public void ListenForReleased( string name, StringDelegate call )
        {
            var button = GetInput<InputView>( name );
            if (button != null)
            {
                button.ListenForReleased( call );
            }
        }

        public void StopListeningForReleased( string name, StringDelegate call )
        {
            var button = GetInput<InputView>(name);
            if (button != null)
            {
                button.StopListeningForReleased( call );
            }
		}

		void CheckInputActiveState()
		{
			// Without an InputSystem instance, the state is left unchanged.
			if (Singleton<InputSystem>.Exists)
			{
				bool inputState = m_IsInputActive;
				if (InputSystem.Filter.IsActiveFilter( m_ActivationFilter ) )
				{
					// When the filter passes, global maps are active regardless of claims, and
					// other maps need IsClaimed.
					if ( m_GlobalInput )
					{
						inputState = true;
					}
					else if ( IsClaimed )
					{
						inputState = true;
					}
					else
					{
						inputState = false;
					}
				}
				else
				{
					inputState = false;
				}

				if ( inputState != m_IsInputActive )
				{
					if ( inputState )
					{
						InputSystem.EnableInput( this );
					}
					else
					{
						InputSystem.DisableInput( this );
					}
				}
			}
		}

		protected override void OnClaimedByPlayer( PlayerSession player )
		{
			CheckInputActiveState();
		}

		protected override void OnReleasedByPlayer( int playerID )
		{
			CheckInputActiveState();
		}

		public override void OnFilterChange()
		{
			// Disabled components skip the check, so filter changes cannot activate them.
			if ( enabled ) CheckInputActiveState();
		}

        public override void OnEnable()
        {
            // Before boot, neither the base enable nor the state check runs.
            if (BootLoader.Booted)
            {
                base.OnEnable();
				CheckInputActiveState();
			}
        }

        public override void OnDisable()
        {
            // Goes through InputSystem only if this map is recorded as active.
            if (m_IsInputActive)
            {
                InputSystem.DisableInput( this );
            }
            base.OnDisable();
        }
        
        public override void InputUpdate()
        {
            GenerateViews();
            for (int c = m_Views.Count, i = 0; i < c; ++i )
            {
                m_Views[i].UpdateState(PlayerID);
            }
        }

        public override void OnInputEnable()
        {
            GenerateViews();
            for (int c = m_Views.Count, i = 0; i < c; ++i )
            {
                m_Views[i].Enable();
            }
			m_IsInputActive = true;
        }

        public override void OnInputDisable()
        {
            GenerateViews();
			// The flag is cleared before the views are disabled, whereas OnInputEnable sets it
			// only after all views are enabled.
			m_IsInputActive = false;
			for (int c = m_Views.Count, i = 0; i < c; ++i )
            {
                m_Views[i].Disable();
            }
        }

        // PUBLIC INTERFACE ---
        public void AddInputView( InputView view )
        {
            m_Views.Add( view );
        }

        // PRIVATE UTIL ---
        private void GenerateViews()
        {
            // Generate the input views if needed
            if (m_Views.Count == 0 && m_Definitions.Count > 0)
            {
                // Runs only while the view list is empty. Once any view exists, including one
                // added through AddInputView, the definitions are not generated again. Null
                // entries are skipped.
                for (int c = m_Definitions.Count, i = 0; i < c; ++i )
                {
                    if (m_Definitions[i] != null)
                    {
                        m_Definitions[i].Generate( this );
                    }
                }
            }
        }
    }
}
