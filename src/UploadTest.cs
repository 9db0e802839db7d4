/*
 * Pressing F9 starts a coroutine that waits for end of frame and reads the full screen into a
 * texture. It encodes the texture as JPG and posts the bytes, with the frame count, as a multipart
 * form to screenShotURL.
 */
using UnityEngine;
using System.Collections;


public class UploadTest : MonoBehaviour
{
    public string screenShotURL = "http://screenshots.example/discord_upload.php";

	// Use this for initialization
	void Start ()
    {
        
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (Input.GetKeyDown(KeyCode.F9))
        {
            StartCoroutine(HandleUpload());
        }
	}

    IEnumerator HandleUpload()
    {
        yield return Discord.YieldUtils.EndOfFrame;
        int width = Screen.width;
        int height = Screen.height;
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        byte[] bytes = tex.EncodeToJPG();
        // The texture is destroyed once encoded, because only the byte array is needed after this
        // point.
        Destroy(tex);

        WWWForm form = new WWWForm();
        form.AddField("frameCount", Time.frameCount.ToString());
        form.AddBinaryData("upfile", bytes, "screenShot.png", "image/jpg");

        WWW w = new WWW(screenShotURL, form);
        // Yielding the WWW object suspends the coroutine until the request completes.
        yield return w;
        if (w.error != null)
        {
        }        
    }
}
