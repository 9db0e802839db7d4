/*
 * Keeps every open menu in one list, grouped by an integer layer. Opening into a new layer
 * deactivates the current layer's menus but keeps them listed. Static entry points forward to the
 * singleton instance, which places each menu according to a MenuOpenBehavior. Closes rebuild or
 * clear the list and then call ValidateCurrentLayer, which picks the layer to focus and re-enables
 * it. Menus can be tied to a PlayerSession, so hides and closes can be limited to one player's
 * menus. The class also relays cancel, confirmation and selection events to registered
 * VoidDelegate listeners.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace Discord{
	public class MenuManager : DiscordSystem<MenuManager>{

		/// <summary>
		/// Holds all open menus, including deactivated ones on lower layers; a close removes them
		/// from this list and either destroys them or, for pooled menus, leaves them deactivated.
		/// </summary>
		List<MenuHandler> m_ActiveMenus = new List<MenuHandler>();
		/// <summary>
		/// Layer index of the menus that take focus; it stays unchanged when m_ActiveMenus is
		/// empty, because ValidateCurrentLayer skips an empty list.
		/// </summary>
		int m_CurrentLayer;

		VoidDelegate m_OnMenuCancel;
		VoidDelegate m_OnMenuSelectionChanged;
		VoidDelegate m_OnMenuSwitchSelection;
		VoidDelegate m_OnMenuConfirmation;



		/// <summary>
		/// Removing before adding keeps a delegate from being registered twice, so repeated calls
		/// still invoke it once per event; removing a delegate that is not present does nothing.
		/// </summary>
		public static void AddCallOnMenuCancel(VoidDelegate call){
			Singleton<MenuManager>.Instance.m_OnMenuCancel -= call;
			Singleton<MenuManager>.Instance.m_OnMenuCancel += call;
		}
		public static void AddCallOnMenuSelectionChanged(VoidDelegate call){
			Singleton<MenuManager>.Instance.m_OnMenuSelectionChanged -= call;
			Singleton<MenuManager>.Instance.m_OnMenuSelectionChanged += call;
		}
		public static void AddCallOnMenuSwitchSelection(VoidDelegate call){
			Singleton<MenuManager>.Instance.m_OnMenuSwitchSelection -= call;
			Singleton<MenuManager>.Instance.m_OnMenuSwitchSelection += call;
		}
		public static void AddCallOnMenuConfirmation(VoidDelegate call){
			Singleton<MenuManager>.Instance.m_OnMenuConfirmation -= call;
			Singleton<MenuManager>.Instance.m_OnMenuConfirmation += call;
		}


		/// <summary>
		/// Removing a delegate that was never added leaves the invocation list as it was.
		/// </summary>
		public static void RemoveCallOnMenuCancel(VoidDelegate call){
			Singleton<MenuManager>.Instance.m_OnMenuCancel -= call;
		}
		public static void RemoveCallOnMenuSelectionChanged(VoidDelegate call){
			Singleton<MenuManager>.Instance.m_OnMenuSelectionChanged -= call;
		}
		public static void RemoveCallOnMenuSwitchSelection(VoidDelegate call){
			Singleton<MenuManager>.Instance.m_OnMenuSwitchSelection -= call;
		}
		public static void RemoveCallOnMenuConfirmation(VoidDelegate call){
			Singleton<MenuManager>.Instance.m_OnMenuConfirmation -= call;
		}



		/// <summary>
		/// The default replaceAll closes and destroys every open menu before showing this one.
		/// </summary>
		public static void OpenMenu(MenuHandler menu, MenuOpenBehavior addBehaviour = MenuOpenBehavior.replaceAll){
			Singleton<MenuManager>.Instance.OpenMenuInternal(menu,addBehaviour);
		}
		public static void OpenPlayerMenu(MenuHandler menu, PlayerSession player, MenuOpenBehavior addBehaviour = MenuOpenBehavior.replaceAll){
			Singleton<MenuManager>.Instance.OpenMenuInternal(menu,addBehaviour,player);
		}

		/// <summary>
		/// Spawns the prefab under the manager's transform and opens it. If spawning gives null, or
		/// the spawned object has no MenuHandler, null is returned, and in the second case the
		/// spawned object is destroyed.
		/// </summary>
		public static MenuHandler OpenMenu(GameObject menuPrefab, MenuOpenBehavior addBehaviour = MenuOpenBehavior.replaceAll){
			GameObject spawnedMenu = InstantiateExtensions.InstantiateNested(Singleton<MenuManager>.Instance.gameObject.transform, menuPrefab, default(Vector3), Quaternion.identity);
			if(spawnedMenu != null){
				MenuHandler handler = spawnedMenu.GetComponent<MenuHandler>();
				if(handler != null){
					MenuManager.OpenMenu(handler,addBehaviour);
					return handler;
				}
				//else we couldn't find a handler
				GameObject.Destroy(spawnedMenu);
			}//else we couldn't find the spawned object, pool issue? 
			return null;
		}

		/// <summary>
		/// The menu is opened even when it is not a HandlerType, and the as cast then returns null.
		/// </summary>
		public static HandlerType OpenAndGetPlayerMenu<HandlerType>(GameObject menuPrefab, PlayerSession player, MenuOpenBehavior addBehaviour = MenuOpenBehavior.replaceAll) where HandlerType : MenuHandler{
			MenuHandler handler = OpenPlayerMenu(menuPrefab, player,addBehaviour);
			return (handler as HandlerType);
		}
		/// <summary>
		/// Same spawn-and-check flow as OpenMenu, but the handler is also assigned to the player.
		/// </summary>
		public static MenuHandler OpenPlayerMenu(GameObject menuPrefab, PlayerSession player, MenuOpenBehavior addBehaviour = MenuOpenBehavior.replaceAll){
			GameObject spawnedMenu = InstantiateExtensions.InstantiateNested(Singleton<MenuManager>.Instance.gameObject.transform, menuPrefab, default(Vector3), Quaternion.identity);
			if(spawnedMenu != null){
				MenuHandler handler = spawnedMenu.GetComponent<MenuHandler>();
				if(handler != null){
					MenuManager.OpenPlayerMenu(handler,player,addBehaviour);
					return handler;
				}
				//else we couldn't find a handler
				GameObject.Destroy(spawnedMenu);
			}//else we couldn't find the spawned object, pool issue? 
			return null;
		}

		/// <summary>
		/// A null menu is ignored; any other menu is closed and destroyed whatever its layer or
		/// player.
		/// </summary>
		public static void CloseMenu(MenuHandler menu){
			if(menu != null){
				Singleton<MenuManager>.Instance.CloseMenuInternal(menu);
			}//else no menu, do nothing
		}
		public static void ClosePlayerMenus(PlayerSession player){
			Singleton<MenuManager>.Instance.ClosePlayerMenusInternal(player);
		}
		public static void CloseCurrrentLayer(){
			Singleton<MenuManager>.Instance.CloseCurrrentLayerInternal();
		}
		public static void CloseAllMenus(){
			Singleton<MenuManager>.Instance.CloseAllMenusInternal();
		}

		/// <summary>
		/// True as soon as any non-null menu that is active in the hierarchy reports selectables,
		/// so menus on hidden layers are not asked.
		/// </summary>
		public static bool ContainsSelectables{
			get{
				int count = Singleton<MenuManager>.Instance.m_ActiveMenus.Count;
				for (int i = 0;i<count;i++){
					MenuHandler menu = Singleton<MenuManager>.Instance.m_ActiveMenus [i];
					if (menu != null) {
						if (menu.gameObject.activeInHierarchy) {
							if (menu.ContainsSelectables ()) {
								return true;
							}
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Every active menu gets OnCancel, because |= evaluates the call even after an earlier
		/// menu returned true; listeners then fire once if any menu handled it.
		/// </summary>
		public void SignalCancelEvent(){
			bool cancelHandled = false;
			int count = m_ActiveMenus.Count;
			for (int i = 0;i<count;i++){
				MenuHandler menu = m_ActiveMenus [i];
				if (menu != null) {
					if (menu.gameObject.activeInHierarchy) {
						cancelHandled |= menu.OnCancel ();
					}
				}
			}

			if (cancelHandled && m_OnMenuCancel != null) {
				m_OnMenuCancel.Invoke ();
			}
		}
		void AssignMenuToPlayer(MenuHandler menu, PlayerSession player){
			// Both arguments must be set; with a null player the menu is left unowned.
			if(menu != null && player != null){
				player.AssignGameObject(menu.gameObject);
			}
		}




//=============================================================================
//=  Handle any kind of menu control event sent from a display class or button
//=============================================================================

		public static void HandleButtonClick(string name){
			if(Singleton<MenuManager>.Instance.m_OnMenuConfirmation != null){
				Singleton<MenuManager>.Instance.m_OnMenuConfirmation.Invoke ();
			}
		}

		public static void HandleNewSelection(GameObject selection ){
			if(Singleton<MenuManager>.Instance.m_OnMenuSelectionChanged != null){
				Singleton<MenuManager>.Instance.m_OnMenuSelectionChanged.Invoke ();
			}
		}

		public static void HandleSwitchSelectionChanged(){
			if(Singleton<MenuManager>.Instance.m_OnMenuSwitchSelection != null){
				Singleton<MenuManager>.Instance.m_OnMenuSwitchSelection.Invoke ();
			}
		}


//=============================================================================
//=  Internal functions to allow for open and closing of slides. Only call from within manager
//=============================================================================

		void OpenMenuInternal(MenuHandler menu, MenuOpenBehavior addBehaviour, PlayerSession player = null){
			// A playerID of -1 means no player and matches every menu in the layer filters below.
			int playerID = player != null ? player.PlayerID : -1;
			// Callbacks, localisation and ownership are set up before the menu is placed and
			// activated.
			menu.InjectButtonCallbacks();
			LocaliseMenu(menu.gameObject);
			AssignMenuToPlayer(menu, player);



			// replaceAll empties the list first, so the menu joins the unchanged m_CurrentLayer.
			// replaceCurrentLayer hides only this player's menus on the current layer and opens
			// one layer above. addToPreviousLayer destroys the current layer, whose validation
			// drops m_CurrentLayer to the highest remaining layer, and the menu then joins that
			// layer.
			switch(addBehaviour){
			case MenuOpenBehavior.replaceAll:
				CloseAllMenusInternal();
				OpenMenuIntoCurrentLayer(menu);
				break;
			case MenuOpenBehavior.addToNewLayer:
				OpenMenuIntoNewLayer(menu);
				break;
			case MenuOpenBehavior.addToCurrentLayer:
				OpenMenuIntoCurrentLayer(menu);
				break;
			case MenuOpenBehavior.replaceCurrentLayer:
				OpenMenuIntoNewLayer(menu, playerID);
				break;
			case MenuOpenBehavior.addToPreviousLayer:
				CloseAllOnCurrentLayer();
				OpenMenuIntoCurrentLayer(menu);
				break;
			case MenuOpenBehavior.replacePreviousLayer:
				// Two closes take down the current layer and then the layer that validation fell
				// back to. Example: layers 0, 1 and 2 open with the current layer at 2 leave only
				// layer 0, and the menu then opens at layer 1.
				CloseAllOnCurrentLayer();
				CloseAllOnCurrentLayer();
				OpenMenuIntoNewLayer(menu);
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Moves m_CurrentLayer to the highest layer that has an active menu, or down to the
		/// highest listed layer when the current layer has no menus left, and re-enables that
		/// layer. Example: menus on layer 0 (hidden) and layer 1 (active) with the current layer at
		/// 1; closing layer 1 leaves layerLimit 0 &lt; 1, so the current layer becomes 0 and layer
		/// 0 is shown again.
		/// </summary>
		void ValidateCurrentLayer(){
			int newLayer = 0;
			//The highest layer, whether or not it is active
			int layerLimit = 0;
			int count = m_ActiveMenus.Count;
			if(count > 0){
				for (int i = 0;i<count;i++){
					MenuHandler menu = m_ActiveMenus [i];
					layerLimit = Mathf.Max (menu.LayerID,layerLimit);
					if (menu.gameObject.activeInHierarchy) {
						newLayer = Mathf.Max (menu.LayerID,newLayer);
					}	
				}
				//No point trying to find a new celection layer if we have nothing to select from. Hog greedy
				if (layerLimit < m_CurrentLayer) {
					//If after a search of enabled items we cannot find the current layer, we need to fall back on a new layer.
					m_CurrentLayer = layerLimit;
					EnableAllOnCurrentLayer ();
				} else if(newLayer != m_CurrentLayer) {
					// Reached when the highest active layer differs from the current one, for
					// example right after OpenMenuIntoNewLayer activated a menu one layer above
					// m_CurrentLayer.
					m_CurrentLayer = newLayer;
					EnableAllOnCurrentLayer ();
				}
			}
		}


		/// <summary>
		/// Hides but keeps the current layer's menus, filtered to playerID unless it is -1. The
		/// menu goes one layer above, and ValidateCurrentLayer advances m_CurrentLayer to that
		/// layer.
		/// </summary>
		void OpenMenuIntoNewLayer(MenuHandler menu, int playerID = -1){
			DisableAllOnCurrentLayer (playerID);
			//We need another layer for the newly opened menu
			menu.LayerID = m_CurrentLayer + 1;
			m_ActiveMenus.Add(menu);
			menu.gameObject.SetActive(true);
			menu.AllowClickHandling();
			menu.OnMenuOpen();
			if(menu.m_DefaultSelection != null){
				// Each open overwrites the EventSystem selection, so the most recently opened
				// menu's default selection wins.
				EventSystem.current.SetSelectedGameObject(menu.m_DefaultSelection);
			}
			// This must run after the menu is activated; otherwise the new layer has no active
			// menu and the current layer would not advance.
			ValidateCurrentLayer ();
		}

		/// <summary>
		/// Does not validate, so the menu simply joins m_CurrentLayer.
		/// </summary>
		void OpenMenuIntoCurrentLayer(MenuHandler menu){
			menu.LayerID = m_CurrentLayer;
			m_ActiveMenus.Add(menu);
			menu.gameObject.SetActive(true);
			menu.AllowClickHandling();
			menu.OnMenuOpen();
			if(menu.m_DefaultSelection != null){
				EventSystem.current.SetSelectedGameObject(menu.m_DefaultSelection);
			}
		}


		/// <summary>
		/// Menus are deactivated after OnMenuLooseFocus but stay listed, so EnableAllOnCurrentLayer
		/// can bring them back with OnMenuGainFocus.
		/// </summary>
		void DisableAllOnCurrentLayer(int playerID = -1){
			int count = m_ActiveMenus.Count;
			for (int i = 0;i<count;i++){
				MenuHandler menu = m_ActiveMenus [i];
				if (menu.gameObject.activeInHierarchy) {
					if (menu.LayerID == m_CurrentLayer) {
						if (playerID == -1 || menu.PlayerID == playerID) {
							//only disable the layers if they match our given player ID, or our player ID is null.
							menu.OnMenuLooseFocus ();
							menu.gameObject.SetActive (false);
						}
					}
				}
			}
		}

		void CloseAllOnCurrentLayer(int playerID = -1){
			// A rebuilt list avoids removing from m_ActiveMenus while indexing it. It keeps menus
			// on other layers and menus owned by other players.
			List<MenuHandler> updatedMenus = new List<MenuHandler>();
			int count = m_ActiveMenus.Count;
			for (int i = 0;i<count;i++){
				MenuHandler menu = m_ActiveMenus [i];
				if (menu.LayerID == m_CurrentLayer) {
					if (playerID == -1 || menu.PlayerID == playerID) {
						//only disable the layers if they match our given player ID, or our player ID is null.
						if (menu.gameObject.activeInHierarchy) {
							menu.OnMenuClose ();
							menu.gameObject.SetActive (false);
						}
						DestroyMenu (menu);
					} else {
						updatedMenus.Add (menu);
					}
				} else {
					updatedMenus.Add (menu);
				}
			}
			m_ActiveMenus = updatedMenus;
			// Runs after the swap, so the layer choice sees only the surviving menus.
			ValidateCurrentLayer ();
		}


		//Alternative to close&destroy that does not rely on currentlayer and active playerIDs
		void CloseAndDestroy(MenuHandler menu){
			if (menu != null) {
				List<MenuHandler> updatedMenus = new List<MenuHandler> ();
				int count = m_ActiveMenus.Count;
				for (int i = 0; i < count; i++) {
					MenuHandler activeMenu = m_ActiveMenus [i];
					// Matches by reference, so every listed entry of this menu is removed.
					if (activeMenu == menu) {
						if (activeMenu.gameObject.activeInHierarchy) {
							activeMenu.OnMenuClose ();
							activeMenu.gameObject.SetActive (false);
						}
						DestroyMenu (activeMenu);
					} else {
						updatedMenus.Add (activeMenu);
					}
				}
				m_ActiveMenus = updatedMenus;
				ValidateCurrentLayer ();
			}
		}


		/// <summary>
		/// Only inactive menus on the current layer are relocalised, activated and told they gained
		/// focus, so calling this again has no further effect.
		/// </summary>
		void EnableAllOnCurrentLayer(){
			int count = m_ActiveMenus.Count;
			for (int i = 0;i<count;i++){
				MenuHandler menu = m_ActiveMenus [i];
				if (!menu.gameObject.activeInHierarchy && menu.LayerID == m_CurrentLayer) {
					LocaliseMenu(menu.gameObject);
					menu.gameObject.SetActive (true);
					menu.OnMenuGainFocus ();
				}
			}
		}

		void CloseMenuInternal(MenuHandler menu){
			CloseAndDestroy(menu);
		}
		void ClosePlayerMenusInternal(PlayerSession player){
			List<MenuHandler> updatedMenus = new List<MenuHandler>();
			int count = m_ActiveMenus.Count;
			for (int i = 0;i<count;i++){
				MenuHandler menu = m_ActiveMenus [i];
				// player must be non-null whenever any menu is listed, because its PlayerID is
				// read for each menu.
				if (menu.PlayerID == player.PlayerID) {
					if (menu.gameObject.activeInHierarchy) {
						menu.OnMenuClose ();
						menu.gameObject.SetActive (false);
					}
					DestroyMenu (menu);
				}else{
					updatedMenus.Add (menu);
				}
			}
			m_ActiveMenus = updatedMenus;
			ValidateCurrentLayer ();
			// Covers the case where validation leaves m_CurrentLayer unchanged and so enables
			// nothing.
			EnableAllOnCurrentLayer ();
		}
		void CloseCurrrentLayerInternal(){
			// CloseAllOnCurrentLayer's validation already moves down to the layer below.
			CloseAllOnCurrentLayer();
		}
		void CloseAllMenusInternal(){
			int count = m_ActiveMenus.Count;
			for (int i = 0;i<count;i++){
				MenuHandler menu = m_ActiveMenus [i];
				if (menu.gameObject.activeInHierarchy) {
					menu.OnMenuClose ();
					menu.gameObject.SetActive (false);
				}
				DestroyMenu (menu);
			}
			// The list is cleared in place after each entry is destroyed; ValidateCurrentLayer
			// then sees an empty list and leaves m_CurrentLayer as it was.
			m_ActiveMenus.Clear ();
			ValidateCurrentLayer ();
		}

		/// <summary>
		/// Releases player ownership and deactivates the menu; menus flagged IsPoolMenu are left
		/// deactivated, and only the others are destroyed.
		/// </summary>
		void DestroyMenu(MenuHandler handler){
			PlayerSession player = handler.Player;
			if(player != null){
				player.ReleaseGameObject(handler.gameObject);
			}
			(handler).gameObject.SetActive(false);
			if (!handler.IsPoolMenu) {
				GameObject.Destroy (handler.gameObject);
			}
		}
		void LocaliseMenu(GameObject root){
			MenuLocaliser.LocalizeMenu(root);
		}
	}
}
