/*
 * Runs HTTP requests built by NetRequest as coroutines. Submit routes each request to the
 * singleton's coroutine in play mode, or to an editor coroutine when not playing. After each
 * download, NetRequest.End records the result and invokes the callbacks, and its return value
 * decides whether the download is started again. In play mode, at most one response is handled per
 * frame; a second one finishing on the same frame waits for the next frame. A static flag disables
 * all submission once the network is unreachable or no instance exists, until Reset is called.
 */
using UnityEngine;
using System.Net;
using System;
using System.Collections;

namespace Discord
{
    public class NetHandler : DiscordSystem<NetHandler>
    {
        /// <summary>
        /// Once false, it stays false until Reset, so every later Submit returns false without
        /// sending.
        /// </summary>
        private static bool s_Enabled = true;
        private static string s_RootAddr = "http://analytics.example";
        /// <summary>
        /// The frame on which a response was last handed to End. Comparing against it limits
        /// handling to one response per frame.
        /// </summary>
        static int s_HandleFrame = 0;

        /// <summary>
        /// Prefix for relative URLs. It is read in the NetRequest constructor, so changing it
        /// affects only requests created afterwards.
        /// </summary>
        public static string RootAddress{
            get{
                return s_RootAddr;
            }
            set
            {
                s_RootAddr = value;
            }
        }

        /// <summary>
        /// Loops until End reports completion. Example: two downloads finish on frame 100. The
        /// first stores 100 and is handled. The second sees 100, is postponed, and on frame 101 is
        /// handled without downloading again. If End returns false, a new download is started.
        /// </summary>
        IEnumerator GetResponse(NetRequest req)
        {
            WWW request = null;
            bool postponed = false;
            bool done = false;
            while (!done)
            {
                if (!postponed)
                {
                    request = req.Start();   // we yield
                    yield return request;
                }

                postponed = false;

                // Outside play mode the per-frame limit is skipped.
                if (Application.isPlaying)
                {
                    if (Time.frameCount == s_HandleFrame) // other request already handled
                    {
                        postponed = true;
                        yield return null;
                    }
                    else
                    {
                        s_HandleFrame = Time.frameCount;
                        done = req.End(request);
                    }
                }
                else
                {
                    done = req.End(request);
                }
            }
        }

        /// <summary>
        /// Used when not playing, with no instance needed. It has no per-frame limit.
        /// </summary>
        static IEnumerator StaticGetResponse(NetRequest req)
        {
            bool done = false;
            while (!done)
            {
                WWW request = req.Start(); // we yield
                yield return request;

                done = req.End(request);
            }
        }

        void HandleRequest(NetRequest req)
        {            
            // When not playing in the editor, the coroutine is run by EditorCoroutine instead of
            // StartCoroutine.
            if (Application.isEditor && !Application.isPlaying)
            {
                EditorCoroutine.Start(GetResponse(req));
            }
            else
            {
                StartCoroutine(GetResponse(req));
            }
        }

        public static void Reset()
        {
            s_Enabled = true;
        }

        /// <summary>
        /// Returns true only when a play-mode instance accepted the request. The editor path starts
        /// the download but still returns false.
        /// </summary>
        public static bool Submit(NetRequest req)
        {
            // Losing reachability once disables submission until Reset is called.
            if (Application.internetReachability == NetworkReachability.NotReachable)
                s_Enabled = false;

            if (s_Enabled)
            {
                if (!Application.isPlaying)
                {
                    EditorCoroutine.Start(StaticGetResponse(req));
                }
                else
                {
                    if (Instance != null)
                    {
                        Instance.HandleRequest(req);
                        return true;
                    }
                    else s_Enabled = false;
                }
            }
            return false;
        }
    }
    public class NetRequest : DListNode<NetRequest>
    {
        public NetRequest() { }

        /// <summary>
        /// Absolute http or https URLs are kept. Otherwise, leading spaces and slashes are trimmed
        /// and the rest is appended to RootAddress. For example, "/discord.php" becomes RootAddress
        /// + "/discord.php".
        /// </summary>
        public NetRequest(string url)
        {
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                m_url = url;
            }
            else
            {
                url = url.TrimStart(new char[] { ' ', '/', '\\'});
                m_url = NetHandler.RootAddress + "/" + url;
            }

            m_statusCode = HttpStatusCode.Unused;
            m_valueCount = 0;
        }
        
        private string m_url = "http://analytics.example/discord.php";
        private WWW m_request = null;

        private WWWForm m_sendData = new WWWForm();
        private string m_responseData = String.Empty;
        private string m_error = String.Empty;
        private HttpStatusCode m_statusCode = HttpStatusCode.Unused;

        /// <summary>
        /// Counts the added fields. Start sends a form when it is above zero, and a plain request
        /// otherwise.
        /// </summary>
        private int m_valueCount = 0;
        private bool m_sent = false;
        private bool m_done = false;

        /// <summary>
        /// With one attempt, the first failed download is final. End decrements the count and gives
        /// up at zero.
        /// </summary>
        private int m_remainingAttempts = 1;

        private NetRequestCallback m_callback = null;

        public HttpStatusCode StatusCode { 
            get { 
                return m_statusCode;
            } 
        }

        public string ErrorText
        {
            get
            {
                return m_error;
            }
        }

        /// <summary>
        /// True only after End has recorded a success, not merely after sending.
        /// </summary>
        public bool SentAndSuceeded
        {
            get
            {
                return m_sent && m_done && (m_statusCode == HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Gives an empty string unless the request succeeded, including while it is still pending.
        /// </summary>
        public string Data
        {
            get
            {
                if (SentAndSuceeded)
                {
                    return m_responseData;

                }
                else return String.Empty;
            }
        }

        /// <summary>
        /// Reads the response as base64 holding one Serializer-written string, the form that
        /// AddB64Value produces.
        /// </summary>
        public string Base64DataToString
        {
            get
            {
                if (SentAndSuceeded)
                {
                    Serializer ser = new Serializer(Serializer.Mode.Reading);
                    ser.FromBase64(m_responseData);
                    string output = String.Empty;
                    ser.Var(ref output);
                    return output;
                }
                return String.Empty;
            }
        }

        public bool Done { get { return m_sent && m_done; } }

        public void AddRequest(string name)
		{
			AddValue("req",name);
		}

		public void AddValue(string name, int val)
		{
			// Fields added after sending are ignored.
			if (!m_sent)
			{
				m_sendData.AddField(name, val);
				m_valueCount++;
			}
		}

		public void AddValue(string name, string val)
		{
			if (!m_sent)
			{
				m_sendData.AddField(name, val);
				m_valueCount++;
			}
		}

        /// <summary>
        /// Serializes the string, then base64-encodes it before adding it as a form field.
        /// </summary>
        public void AddB64Value(string name, string val)
        {
            if (!m_sent)
            {
                Serializer ser = new Serializer(Serializer.Mode.Writing);
                string input = val;
                ser.Var(ref input);
                input = ser.ToBase64();
                m_sendData.AddField(name, input);
                m_valueCount++;
            }
        }

        /// <summary>
        /// The callback is attached only before sending. An already-sent request returns false
        /// here, while the parameterless Send returns true.
        /// </summary>
        public bool Send(NetRequestCallback callback)
        {
            if (!m_sent)
            {
                m_callback += callback;
                return Send();
            }
            return false;
        }

        /// <summary>
        /// Called again for each retry. Each call creates a new download from the same URL and
        /// form.
        /// </summary>
        public WWW Start()
        {
            if (m_valueCount > 0)
            {
                m_request = new WWW(m_url, m_sendData);
            }
            else
            {
                m_request = new WWW(m_url);
            }

            return m_request;
        }

        /// <summary>
        /// Success stores the text, marks OK and runs the callbacks. A failure uses up an attempt;
        /// at zero it stores the error, marks BadRequest and runs the callbacks. Returning false
        /// tells the caller to download again.
        /// </summary>
        public bool End(WWW request)
        {
            if (request.error == null)
            {
                m_responseData = request.text;
                m_statusCode = HttpStatusCode.OK;
                m_done = true;
                if (m_callback != null)
                    m_callback( this );
                return true;
            }
            else
            {
                m_remainingAttempts--;
                if (m_remainingAttempts == 0)
                {
                    m_error = "NetRequest Error :" + request.error;
                    m_statusCode = HttpStatusCode.BadRequest;
                    m_done = true;
                    if (m_callback != null)
                        m_callback( this );
                    return true;
                }
                return false;
            }

        }

        public bool Send()
        {
            if (!m_sent)	// cannot send something twice
            {
                m_sent = true;
                // Full fence, so the write to m_sent is not moved past the hand-off to NetHandler.
                System.Threading.Thread.MemoryBarrier();
                return NetHandler.Submit(this);
            }
            // Sending twice is a no-op that reports success.
            return true;
        }
    }
}
