using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Discord{
	//Allows for menu to handle items nested under part of the handler hierarchy, such as slide settings or menu previews, used in themer
	public class MenuSubHandler : PlayerSpecificMonoBehaviour{
		private MenuHandler m_Handler;
		Dictionary<string, UITextSetter> m_TextParams;
		bool m_CanHandleClicks = true;

		public MenuHandler Handler{
			get{
				return m_Handler;
			}
		}

		public virtual void OnMenuClick(string name){}
		/// <summary>
		/// The default action destroys this object; subclasses may override it, for example to hide
		/// the object instead.
		/// </summary>
		protected virtual void OnCloseRequest(){
			GameObject.Destroy(gameObject);
		}
		public void RequestClose(){
			OnCloseRequest();
		}
		void OnDisable(){
			if(m_Handler != null){
				m_Handler.OnSubHandlerDisabled(this);
			}
		}

		public void Init(MenuHandler handler){
			m_Handler = handler;
		}

		public void InjectButtonCallbacks(){
			Button[] buttons = GetComponentsInChildren<Button>(true);
			int count = buttons.Length;
			for (int i = 0;i<count;i++){

				// The name is copied into a local so each listener captures its own button name
				// rather than a shared loop variable.
				string name = buttons[i].name;
				// Existing listeners are removed first, so injecting again does not make a button
				// fire twice.
				buttons[i].onClick.RemoveAllListeners();
				buttons[i].onClick.AddListener( delegate
				{
					HandleButtonClick(name);
				});
			}
		}

		/*		
		 *			 Do not nest any loadinscreens or fading calls within each other. Callbacks should only be relegated to index zero.
		 *			 Covering a screen with a fade in change while it is feeding back to another slide can become very messy, very quickly. 
		 * 		     select a layer to put everything in, be it in this subhandler, our handler or the overall MenuManager.
		 * 
		 * */

		//Handle overlay fade, close, then call the coroutine to start the Overlay
		public void FadeCloseMenuThenHandle(VoidDelegate call)
		{
			// Clicks stay blocked until HandleFinalClose.
			m_CanHandleClicks = false;
			/* We want to close the first overlay before invoking the callback
			 * We first place this subhandler into the overlay manager so that it can track overlay when it's done. */
			ScreenOverlayManager.RequestOverlay(this);

			//Add the release overlay callback first so that it is called closer to index zero
			ScreenOverlayManager.InvokeWhenFullyCovered(HandleFinalClose);

			//Add the callback afterwards
			ScreenOverlayManager.InvokeWhenFullyCovered(call);
		}

		//Doesn't need to wait for fade to finish. Low priority
		public void GotoLoadingScreenCloseThenHandle(VoidDelegate call)
		{
			m_CanHandleClicks = false;
			/* We want to close the first overlay before invoking the callback
			 * We first place this subhandler into the overlay manager so that it can track overlay when it's done. 
			 * We will still track the overlay as a loading necessity*/
			ScreenOverlayManager.RequestOverlay(this);

			//Add the release overlay callback first so that it is called on the loading screen index zero rather than the overlay
			ScreenOverlayManager.InvokeOnLoadingScreen(HandleFinalClose);
			//Add the callback afterwards
			ScreenOverlayManager.InvokeOnLoadingScreen(call);
		}

		void HandleFinalClose()
		{
			ScreenOverlayManager.ReleaseOverlay(this);
			m_CanHandleClicks = true;
			OnCloseRequest();
		}
		
		public void HandleButtonClick(string name){
			// Clicks are also dropped while any overlay partly covers the screen, so input during
			// fades is ignored.
			if (m_CanHandleClicks && !Singleton<ScreenOverlayManager>.Instance.IsScreenPartiallyCovered)
			{
				OnMenuClick(name);
			}
		}

		/// <summary>
		/// A depth-first search that returns the first setter whose m_ParameterName matches,
		/// checking curr before its children.
		/// </summary>
		UITextSetter FindTextSetter(string name, Transform curr){
			UITextSetter setter = curr.GetComponent<UITextSetter>();
			if(setter != null && setter.m_ParameterName.Equals(name)){
				return setter;
			}
			setter = null;
			int count = curr.childCount;
			for(int i = 0;i<count && setter == null;i++){
				setter = FindTextSetter(name, curr.GetChild(i));
			}
			return setter;
		}
				
		public void SetTextParameter(string name, string value){
			UITextSetter setter = null;
			if(m_TextParams != null){
				// Found setters are cached by name. Names that are not found are not cached, so
				// each call for them searches the hierarchy again.
				m_TextParams.TryGetValue(name, out setter);
			}
			if (setter == null) {
				setter = FindTextSetter (name, transform);
				if (setter != null) {
					if(m_TextParams == null){
						m_TextParams = new Dictionary<string, UITextSetter>();
					}
					m_TextParams[name] = setter;
				}
			}
			if(setter != null){
				setter.SetText(value);
			}
		}
	}
}
