/*
 * Boot extension that registers the UPlay, Ubiservices, DNA and club systems, and starts UPlay
 * before the game boots. Outside the editor, PreBoot starts UPlay, checks that every listed file
 * exists, and requests an early exit when the start or the file check fails. HandleEarlyExit
 * starts ExitHandler once and reports whether it has finished. ExitHandler shows the error prefab
 * that matches the stored start result, then waits for s_HandledError to become true. Ubiservices
 * is initialised at the end of PreBoot, except when the file check fails.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 0219, 0414

namespace Discord
{
    public class UPlayIntegration : BootExtension
    {
        public string m_AppUID = "00000000-0000-0000-0000-000000000000";

        public TextAsset m_FileList = null;
        public bool m_CheckFileList = false;
        public int m_AppID = -1;

        public GameObject m_UplayErrorPrefab = null;
        public GameObject m_UplayInstallationErrorPrefab = null;
        public GameObject m_UplayInteractionRequiredPrefab = null;
        public GameObject m_UplayAccountSharingErrorPrefab = null;
        public GameObject m_UplayCorruptionErrorPrefab = null;
        public GameObject m_UPlayPopupPrefab = null;

        /// <summary>
        /// Set in PreBoot to the running instance.
        /// </summary>
        public static UPlayIntegration s_Instance = null;

        /// <summary>
        /// Stays Ok in the editor, where Init is never called. The file check can overwrite it with
        /// Corruption.
        /// </summary>
        UPLAY_StartResult m_StartResult = UPLAY_StartResult.UPLAY_StartResult_Ok;

        GameObject m_testError = null;

        /// <summary>
        /// Replaces any previous test instance; a null prefab only destroys the existing one.
        /// </summary>
        private void InstantiateTestError(GameObject prefab)
        {
            if (m_testError != null)
            {
                Destroy(m_testError);
            }

            if (prefab != null)
            {
                m_testError = Instantiate(prefab) as GameObject;
                MenuLocaliser.LocalizeMenu(m_testError);
            }
        }
        /// <summary>
        /// The UPlay system receives the popup, account-sharing and lost-connection prefabs; the
        /// other error prefabs stay here for ExitHandler.
        /// </summary>
        public override void AddSystems(BootLoaderMonoBehaviour boot)
        {
            UPlay uPlay = boot.AddSystem<UPlay>();
            boot.AddSystem<UbiservicesSystem>();
            boot.AddSystem<DNA>();
            boot.AddSystem<ClubActions>();
            boot.AddSystem<ClubRewards>();

            // assign some prefabs
            uPlay.m_UPlayPopupPrefab = m_UPlayPopupPrefab;
            uPlay.m_UplayAccountSharingErrorPrefab = m_UplayAccountSharingErrorPrefab;

            uPlay.m_UPlayLostErrorPrefab = m_UplayErrorPrefab;
        }

        /// <summary>
        /// Always true in the editor. Otherwise each token is joined to the working directory with
        /// a backslash, and every missing file is logged rather than stopping at the first. If the
        /// list fails to load, the check counts as passed.
        /// </summary>
        public bool AreFilesCorrect()
        {
            bool success = true;

            if (!Application.isEditor)
            {			
                TokenReader tokenReader = new TokenReader();
			    
                System.String root = System.IO.Directory.GetCurrentDirectory();

                if (tokenReader.Load(m_FileList))
                {
                    while (tokenReader.TokenRemaining() == true)
                    {
                        string name = tokenReader.String();

                        string fileName = root + "\\" + name;

                        if (!System.IO.File.Exists(fileName))
                        {
                            Debug.Log("Missing File : " + fileName);
                            success = false;
                        }
                    }
                }
            }

            return success;
        }

        public override void PreBoot()
        {
            s_Instance = this;

            // initialise uplay
            UPlay.Instance.AllowMessages = false;

            if (!Application.isEditor)
            {
                m_StartResult = UPlay.Init(m_AppID);
                Debug.Log("UPlay start: " + m_StartResult);
                switch (m_StartResult)
                {
                    case UPLAY_StartResult.UPLAY_StartResult_Ok:
                        // A successful start still becomes a Corruption exit when any file is
                        // missing, and the return skips Ubiservices initialisation.
                        if (!AreFilesCorrect())
                        {
                            m_StartResult = UPLAY_StartResult.UPLAY_StartResult_Corruption;
                            BootLoader.RequestEarlyExit(this);
                            return;
                        }

                        break;
                    // These results request an exit but still fall through to Ubiservices
                    // initialisation below. Results not listed continue normally.
                    case UPLAY_StartResult.UPLAY_StartResult_Failed:
                        BootLoader.RequestEarlyExit(this);
                        break;
                    case UPLAY_StartResult.UPLAY_StartResult_ExitProcessRequired:
                        BootLoader.RequestEarlyExit(this);
                        break;
                    case UPLAY_StartResult.UPLAY_StartResult_InstallationError:
                        BootLoader.RequestEarlyExit(this);
                        break;
                    case UPLAY_StartResult.UPLAY_StartResult_DesktopInteractionRequired:
                        BootLoader.RequestEarlyExit(this);
                        break;
                }
            }
            else
            {
                // The editor shows a popup instead of starting UPlay.
                UPlay.Instance.ShowPopup(UplayNotification.Type.Error, "Editor build - No Uplay");
            }

            // we expect the locale to be set by now
            UbiservicesSystem.Instance.Init(m_AppUID, UPlay.Instance.GetLanguageCode());
        }

        /// <summary>
        /// The coroutine runs synchronously up to its first yield. For ExitProcessRequired, the
        /// first call therefore already returns true; for the other results it returns false until
        /// s_HandledError is seen.
        /// </summary>
        public override bool HandleEarlyExit()
        {
            if (!m_SpawnedExitHandler)
            {
                StartCoroutine(ExitHandler());
            }

            return m_ExitHandled;
        }

        bool m_ExitHandled = false;
        bool m_SpawnedExitHandler = false;

        /// <summary>
        /// ExitHandler polls this flag each frame; until it is true the exit never completes.
        /// </summary>
        public static bool s_HandledError = false;

        /// <summary>
        /// Set as the coroutine's first step, which still happens inside StartCoroutine, so a
        /// second HandleEarlyExit call does not start another handler.
        /// </summary>
        public IEnumerator ExitHandler()
        {
            m_SpawnedExitHandler = true;
            if (m_StartResult == UPLAY_StartResult.UPLAY_StartResult_ExitProcessRequired)
            {
                m_ExitHandled = true;
            }
            else
            {
                switch (m_StartResult)
                {
                    case UPLAY_StartResult.UPLAY_StartResult_DesktopInteractionRequired:
                        {
                            GameObject go = Instantiate(m_UplayInteractionRequiredPrefab) as GameObject;
                            MenuLocaliser.LocalizeMenu(go);
                        }
                        break;
                    case UPLAY_StartResult.UPLAY_StartResult_Failed:
                        {
                            GameObject go = Instantiate(m_UplayErrorPrefab) as GameObject;
                            MenuLocaliser.LocalizeMenu(go);
                        }
                        break;
                    case UPLAY_StartResult.UPLAY_StartResult_InstallationError:
                        {
                            GameObject go = Instantiate(m_UplayInstallationErrorPrefab) as GameObject;
                            MenuLocaliser.LocalizeMenu(go);
                        }
                        break;
                    // Corruption comes only from the file check in PreBoot. No case handles Ok, so
                    // no prefab is shown for it, but the wait below still applies.
                    case UPLAY_StartResult.UPLAY_StartResult_Corruption:
                        {
                            GameObject go = Instantiate(m_UplayCorruptionErrorPrefab) as GameObject;
                            MenuLocaliser.LocalizeMenu(go);
                        }
                        break;
                }

                // Yields one frame at a time until the flag is set.
                while (s_HandledError == false)
                {
                    yield return null;
                }

                m_ExitHandled = true;
            }
        }
    }
}
