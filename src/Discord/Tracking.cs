using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Discord
{
    public class Tracking : DiscordSystem<Tracking>
    {
        enum TrackingState
        {
            NotStarted,
            Connecting,
            Connected,
            Disconnected
        }

        private string m_Nonce = String.Empty;
        private string m_version = VersionInfo.AnalyticsVersion;
        private string m_sessionId = Guid.NewGuid().ToString();
        private static string s_AnalyticsAppName = null;
        private string m_AnalyticsPlayerName = null;
        private int m_eventNumber = 0;

        private TrackingState m_State = TrackingState.NotStarted;
        private DList<NetRequest> m_Pending = new DList<NetRequest>();

        public static string AppName { get { return GetAnalyticsAppName(); } }
        public string PlayerName { get { return GetAnalyticsPlayerName(); } }
        public string StudioName
        {
            get
            {
                string dev = "Unknown";
                if (Environment.MachineName.Length > 4 && Environment.MachineName.Substring(3, 1) == "-")
                    dev = Environment.MachineName.Substring(0, 3);

                return dev;
            }
        }
        public string LevelName { get; set; }

        float m_GameStartTime = 0;

        void Start()
        {
            if (BootLoader.BootStarted && m_State == TrackingState.NotStarted)
            {
                string[] cmdLineArgs = Environment.GetCommandLineArgs();
                int numArgs = cmdLineArgs.Length;
                for (int i = 0; i < numArgs; ++i)
                {
                    if (cmdLineArgs[i].Contains("-trackingSession"))
                    {
                        if (i + 1 < numArgs)
                            m_sessionId = cmdLineArgs[i + 1];
                        break;
                    }
                }
                StartCoroutine(HandleConnect());
            }
        }

        void OnConnect(NetRequest req)
        {
            if (req.SentAndSuceeded)
            {
                TokenReader reader = new TokenReader();
                reader.Load(req.Data);

                if (reader.HasNoErrors)
                {
                    m_Nonce = reader.String();
                    if (reader.HasNoErrors)
                        m_State = TrackingState.Connected;
                    else
                        m_State = TrackingState.Disconnected;
                }
                else
                {
                    m_State = TrackingState.Disconnected;
                }
            }
            else m_State = TrackingState.Disconnected;
        }

        void OnApplicationQuit()
        {
            SendEventInts("game_end", (int)(Time.time - m_GameStartTime));
        }

        IEnumerator HandleConnect()
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                NetRequest req = StartEvent("connect");
                m_State = TrackingState.Connecting;
                req.Send(OnConnect);
                while (m_State == TrackingState.Connecting) { yield return null; }

                SendEvent("game_start", "standalone", (Screen.width + " x " + Screen.height), (Screen.fullScreen ? "Full Screen" : "Windowed"));
                m_GameStartTime = Time.time;

#if DISCORD_PUBLIC
				bool publicBuild = true;
#else
                bool publicBuild = false;
#endif

                SendEvent("version_info", (VersionInfo.ChangeListNumber == 0) ? "local" : "CI_" + VersionInfo.ChangeListNumber, PlayerName, StudioName);
                SendEvent("build_info", publicBuild ? "public" : "private", (Debug.isDebugBuild ? "debug" : "release"), null);
                SendEvent("system_info", SystemInfo.deviceModel, SystemInfo.deviceName, SystemInfo.systemMemorySize.ToString());
                SendEvent("cpu_info", SystemInfo.processorType, SystemInfo.processorFrequency.ToString(), SystemInfo.processorCount.ToString());
                SendEvent("gfx_info", SystemInfo.graphicsDeviceName, SystemInfo.graphicsMemorySize.ToString(), SystemInfo.graphicsDeviceVersion);

                FlushPending();
            }
            else
            {
                m_State = TrackingState.Disconnected;
            }

            yield break;
        }

        NetRequest StartEvent(string request)
        {
            NetRequest eventRequest = new NetRequest("discord.php");
            eventRequest.AddValue("req", request);
            eventRequest.AddValue("app", AppName);
            eventRequest.AddValue("id", PlayerName);
            eventRequest.AddValue("ver", m_version);
            eventRequest.AddValue("loc", StudioName);
            eventRequest.AddValue("sid", m_sessionId);
            string levelName = LevelName;
            if ( false == string.IsNullOrEmpty(levelName))
                eventRequest.AddValue("level", levelName);


            if (m_State != TrackingState.NotStarted)
            {
                eventRequest.AddValue("eno", m_eventNumber++);
                if (!string.IsNullOrEmpty(m_Nonce))
                    eventRequest.AddValue("n", m_Nonce);
            }

            return eventRequest;
        }

        public NetRequest StartTrackingEvent(string eventName)
        {
            NetRequest request = StartEvent("tracking_add_event");
            request.AddValue("name", eventName);
            return request;
        }

        public void AddTrackingVars(ref NetRequest netRequest, int eventVar1, int eventVar2 = 0, int eventVar3 = 0)
        {
            if (eventVar1 != 0)
                netRequest.AddValue("var1", eventVar1);
            if (eventVar2 != 0)
                netRequest.AddValue("var2", eventVar2);
            if (eventVar3 != 0)
                netRequest.AddValue("var3", eventVar3);
        }

        public void AddTrackingVars(ref NetRequest netRequest, string eventVar1, string eventVar2 = null, string eventVar3 = null)
        {
            if (eventVar1 != null)
                netRequest.AddValue("var1", eventVar1);
            if (eventVar2 != null)
                netRequest.AddValue("var2", eventVar2);
            if (eventVar3 != null)
                netRequest.AddValue("var3", eventVar3);
        }

        public void AddTrackingPosition(ref NetRequest netRequest, Vector3 position)
        {
            netRequest.AddValue("x", (int)position.x);
            netRequest.AddValue("y", (int)position.y);
            netRequest.AddValue("z", (int)position.z);
        }

        public void SendRequest(ref NetRequest netRequest)
        {
            if (m_State == TrackingState.Connected)
                netRequest.Send(SendEventCallback);
            else if (m_State == TrackingState.Connecting)
                m_Pending.InsertAtEnd(netRequest);
        }

        public void SendEvent(string eventName, string eventVar1 = null, string eventVar2 = null, string eventVar3 = null)
        {
            SendEvent(eventName, VectorUtils.zero3, eventVar1, eventVar2, eventVar3);
        }

        public void SendEventInts(string eventName, int eventVar1 = 0, int eventVar2 = 0, int eventVar3 = 0)
        {
            SendEventInts(eventName, VectorUtils.zero3, eventVar1, eventVar2, eventVar3);
        }

        public void SendEvent(PlayerSession player, string eventName, string eventVar1 = null, string eventVar2 = null, string eventVar3 = null)
        {
            Vector3 position = player.Position;
            SendEvent(eventName, position, eventVar1, eventVar2, eventVar3);
        }

        public void SendEventInts(string eventName, Vector3 position, int eventVar1 = 0, int eventVar2 = 0, int eventVar3 = 0)
        {
            NetRequest netRequest = StartTrackingEvent(eventName);
            AddTrackingPosition(ref netRequest, position);
            AddTrackingVars(ref netRequest, eventVar1, eventVar2, eventVar3);
            SendRequest(ref netRequest);
        }

        public void SendEvent(string eventName, Vector3 position, string eventVar1 = null, string eventVar2 = null, string eventVar3 = null)
        {
            NetRequest netRequest = StartTrackingEvent(eventName);
            AddTrackingPosition(ref netRequest, position);
            AddTrackingVars(ref netRequest, eventVar1, eventVar2, eventVar3);
            SendRequest(ref netRequest);
        }

        private void FlushPending()
        {
            if (m_State == TrackingState.Connected)
                foreach (NetRequest req in m_Pending)
                    req.Send(SendEventCallback);
            m_Pending.RemoveAll();
        }

        private void SendEventCallback(NetRequest req)
        {
            if (!req.SentAndSuceeded)
            {
            }
        }

        string GetLocalUserName()
        {
            string localUserName = PlayerPrefs.GetString("UsernameOverride", Environment.UserName);
            if (localUserName.Length == 0)
                localUserName = Environment.UserName;

            return localUserName;
        }

        void LoadWordlist(List<string> target, string path)
        {
            TokenReader tr = new TokenReader();
            TextAsset ta = Resources.Load<TextAsset>(path);
            tr.Load(ta);
            if (tr.HasNoErrors)
            {
                while (tr.TokenRemaining())
                {
                    target.Add(tr.Identifier());
                }
            }
        }

        static string GetAnalyticsAppName()
        {
            if (s_AnalyticsAppName == null)
            {
                string appName = Application.productName;
                appName = appName.Replace(' ', '_');
                appName = appName.Replace("\t", string.Empty);
                appName = appName.Replace('.', '_');

                s_AnalyticsAppName = appName;
            }
            return s_AnalyticsAppName;
        }

        string BuildAnonymousName()
        {
            List<string> words = new List<string>(1024);
            List<string> contents = new List<string>(1024);
            List<string> names = new List<string>(1024);
            LoadWordlist(words, "wordlist");
            LoadWordlist(contents, "things");
            string masterSeedString = SystemInfo.deviceModel + SystemInfo.deviceName + SystemInfo.graphicsDeviceName + GetLocalUserName();
            if (words.Count > 0 && contents.Count > 0)
            {
                MD5 md5 = MD5.Create();
                byte[] md5Values = md5.ComputeHash(Encoding.UTF8.GetBytes(masterSeedString));
                StringBuilder sb = new StringBuilder(256);
                int atranges = 3;
                for (int i = 0; i <= atranges; ++i)
                {
                    int j = i * 4;
                    uint randomnumber = (uint)md5Values[j + 0] + (((uint)md5Values[j + 1]) << 8) + (((uint)md5Values[j + 2]) << 16) + (((uint)md5Values[j + 3]) << 24);
                    randomnumber = (uint)Noise.Raw1D(randomnumber);
                    randomnumber &= 0x7FFFFFFF;

                    if (i < atranges)
                    {
                        int j1 = (int)((uint)randomnumber % words.Count);
                        sb.Append(words[j1]);
                        sb.Append("_");
                    }
                    else
                    {
                        int j1 = (int)((uint)randomnumber % contents.Count);
                        sb.Append(contents[j1]);
                    }
                }
                return sb.ToString();
            }
            else
            {
                return DataUtils.GetMd5Hash(masterSeedString);
            }
        }

        /// <summary>
        /// Gets the player's name.
        /// </summary>
        string GetAnalyticsPlayerName()
        {
            if (m_AnalyticsPlayerName == null)
            {
                m_AnalyticsPlayerName = GetLocalUserName();
            }
            return m_AnalyticsPlayerName;
        }
    }
}
