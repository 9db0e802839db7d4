/*
 * Captures the whole screen into an RGB texture and hands it to the given uploader. The coroutine
 * first waits for end of frame so that ReadPixels copies the fully rendered frame.
 */
using UnityEngine;
using System.Collections;


namespace Discord
{
    public class Echo : DiscordSystem<Echo>
    {
        public void UploadScreenshot(IScreenshotUploader uploader)
        {
            StartCoroutine(HandleScreenshotUpload(uploader));
        }

        IEnumerator HandleScreenshotUpload(IScreenshotUploader uploader)
        {
            yield return YieldUtils.EndOfFrame;
            int width = Screen.width;
            int height = Screen.height;
            Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            tex.Apply();

            uploader.HandleScreenshot(tex);            
        }
    }
}
