/*
 * Saves an upscaled screenshot under the user's Pictures folder, in a subfolder named after the
 * product, creating that subfolder if needed.
 */
using UnityEngine;
using System.IO;
using System;

namespace Discord
{
    [AddComponentMenu("Discord/Camera/Screenshot Helper")]
    public class CameraScreenShotHelper : MonoBehaviour
    {
        public int m_UpscaleFactor = 8;

        void LateUpdate()
        {
        }

        public static void TakeScreenshot(int upscaleFactor)
        {
            // upscaleFactor multiplies the captured resolution.
            Application.CaptureScreenshot(GetScreenshotPath(), upscaleFactor);
        }

        public static string GetScreenshotPath()
        {
            //returns screenshot paths in the form of "yourproject/screenshot_date.png"
            string output = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            output = Path.Combine(output, Application.productName);
            if (!Directory.Exists(output))
            {
                Directory.CreateDirectory(output);
            }
            // The timestamp has one-second resolution, so two captures in the same second get the
            // same file name.
            output = Path.Combine(output, string.Format("screenshot_{0}.png", DateTime.Now.ToString("dd-MM-yyyy_HH_mm_ss")));
            return output;
        }
    }
}
