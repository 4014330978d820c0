using UnityEngine;
using System.Collections;

public class FileDownloader : Singleton<FileDownloader>
{
    public delegate void OnFileDownload(string url, WWW www);

    public void DownloadFile(string fileUrl, OnFileDownload onFileDownload = null, int retryCount=3)
    {
        StartCoroutine(DownloadFileCoroutine(fileUrl, onFileDownload, retryCount));
    }

    private IEnumerator DownloadFileCoroutine(string fileUrl, OnFileDownload onFileDownload = null, int retryCount=3)
    {
        // Time plus a random number makes the query unique so caches return fresh data; the same
        // URL is reused for every retry.
        string url = fileUrl + "?p=" + Time.time + Random.Range(0, 9999999);
        WWW www = null;
        // Makes retryCount + 1 attempts: the default 3 gives 4, with a 0.5 s pause before each
        // retry.
        for (int i = retryCount; i > -1; i--)//try download file retryCount times
        {
            www = new WWW(url);
            yield return www;
            if (www.error!=null) //if we got some errors, then wait 0.5s and retry to download. We will try retryCount+1 times to download.
            {
                if (i != 0)//only if this is not last retry
                {
                    yield return new WaitForSeconds(0.5f);
                }
                continue;
            }
            else
            {
                break;
            }
        }
        if (www.error!=null)
        {
            Debug.LogWarning("Error for download file " + fileUrl + "\n" + www.error);
            // The callback also gets the failed WWW, so callers must check its error.
            if(onFileDownload!=null) onFileDownload.Invoke(fileUrl, www);
        }
        else
        {
            if(onFileDownload!=null) onFileDownload.Invoke(fileUrl, www);
        }
    }
}
