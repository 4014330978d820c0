/*
 * Posts a report of a title, description, log text, an optional JPG screenshot and optional drawn
 * points to the project's issue server as a web form. The static SendReport creates a fresh
 * GameObject holding a ReportSender, so a coroutine can run from static code. StartSendReport
 * starts Send, which builds the form, waits for the response, logs the outcome, optionally waits
 * for SendJira, and finally destroys the helper object.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Text;

public class ReportSender : MonoBehaviour {

    /// <summary>
    /// Wysy?a raport o b??dzie na serwer projektu.
    /// </summary>
    /// <param name="title">Tytul.</param>
    /// <param name="description">Opis.</param>
    /// <param name="logFileText">Logi.</param>
    /// <param name="texture">Tekstura screenshota.</param>
    /// <param name="canvasLines">Json.</param>
	public static void SendReport(string title, string description, string logFileText, Texture2D texture = null, string canvasLines = null, bool sendJira = false)
	{
        // Utworzenie obiektu.
        GameObject reportSender = new GameObject("Report sender");
        // Each report gets its own helper object, so several reports can be in flight at once and
        // each cleans up after itself.
        ReportSender reportSenderComponent = reportSender.AddComponent<ReportSender>();

        // rozpoczecie coroutiny na obiekcie.
        reportSenderComponent.StartSendReport(title, description, logFileText, texture, canvasLines, sendJira);
	}

    /// <summary>
    /// Rozpoczyna wysy?anie raportu.
    /// </summary>
    /// <param name="title">Tytul.</param>
    /// <param name="description">Opis.</param>
    /// <param name="logFileText">Logi.</param>
    /// <param name="texture">Tekstura screenshota.</param>
    /// <param name="canvasLines">Json.</param>
    public void StartSendReport(string title, string description, string logFileText, Texture2D texture = null, string canvasLines = null, bool sendJira = false)
    {
        StartCoroutine(Send(title, description, logFileText, texture, canvasLines, sendJira));
    }

    /// <summary>
    /// Wysyla zgloszenie.
    /// </summary>
    /// <param name="title">Tytul.</param>
    /// <param name="description">Opis.</param>
    /// <param name="logFileText">Logi.</param>
    /// <param name="texture">Tekstura screenshota.</param>
    /// <param name="canvasLines">Json.</param>
    IEnumerator Send(string title, string description, string logFileText, Texture2D texture, string canvasLines, bool sendJira = false)
    {
        byte[] image_bytes = null;
        if(texture != null)
        {
            // The screenshot is encoded only when one is given; otherwise the file_screen field is
            // left out.
            image_bytes = texture.EncodeToJPG();
        }

        UTF8Encoding encoding = new UTF8Encoding();
        // Log text is sent as UTF-8 bytes in file_log. logFileText must not be null, since
        // GetBytes throws on null.
        byte[] log_bytes = encoding.GetBytes(logFileText);

        Debug.Log("Send: " + title);

        WWWForm form = new WWWForm();
        form.AddField("uuid", "unity_editor");
        form.AddField("proj_id", LegalityCheck.PROJECT_PC_ID);
        form.AddField("title", title);
        form.AddField("description", description);

        if(canvasLines != null)
        {
            form.AddField("points", canvasLines);
        }

        // Reading version and room data touches several singletons. Any exception is logged as a
        // warning and the form is sent without a version field.
        try
        {
            // When a network instance and a current room both exist, the match id is appended to
            // the full version.
            form.AddField("version", Singleton<BuildInfo>.instance.FullVersion + ((Singleton<NetworkManager>.instance.photonInstance != null && Singleton<NetworkManager>.instance.CurrentRoom != null) ? " matchId: " + Singleton<NetworkManager>.instance.CurrentRoom.matchID : string.Empty));
        }
        catch(System.Exception e)
        {
            Debug.LogWarning(e);
        }

        if (image_bytes != null)
        {
            form.AddBinaryData("file_screen", image_bytes);
        }
        form.AddBinaryData("file_log", log_bytes);

        string url = "http://issues.example/api/issue/add";
        WWW www = new WWW(url, form);

        yield return www;

        // Success requires both no transport error and a non-empty body. The body is then logged
        // and decoded as a JSON object into a Hashtable.
        if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
        {
            Debug.Log("Bug sending result: " + www.text);

            System.Collections.Hashtable result = (System.Collections.Hashtable)JsonSerializer.Decode(www.text);
            if (result != null)
            {
                bool success = (bool)result["result"];
            }
        }
        else
        {
            Debug.Log("Bug sending failed: " + www.error);
        }

        // With sendJira set, the helper waits for SendJira to finish before destroying itself.
        if (sendJira)
        {
            yield return StartCoroutine(SendJira(title, description, logFileText, texture, canvasLines));
        }

        // Removes the helper object created by SendReport, which also ends this component.
        Destroy(gameObject);
    }

    IEnumerator SendJira(string title, string description, string logFileText, Texture2D texture, string canvasLines)
    {
        yield return null;
    }

    IEnumerator AddJiraAttachment(string key, string logFileText)
    {
        yield return null;
    }

    IEnumerator AddJiraScreenshot(string key)
    {
        yield return null;
    }

    /// <summary>
    /// Builds a string of signCount characters, each picked at random from alphabet. The integer
    /// Random.Range excludes its upper bound, so every index is valid; for example, alphabet ab and
    /// count 3 give strings such as aba.
    /// </summary>
    string GetRandomString(string alphabet, int signCount)
    {
        StringBuilder builder = new StringBuilder();

        for (int t = 0; t < signCount; ++t)
        {
            builder.Append(alphabet[Random.Range(0, alphabet.Length)]);
        }

        return builder.ToString();
    }
}
