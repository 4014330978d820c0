/*
 * Uploads data as multipart form posts to uploadFile.php under UpdateManager.baseDataUrl, each
 * through a coroutine started by a public wrapper. One path encodes a string, using ASCII unless
 * another encoding is given. The other reads a file from disk and names the upload after the part
 * of its path that follows savePath. Both send savePath as the "path" field and log either success
 * or the WWW error.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Text;

public class FileUploader : Singleton<FileUploader> {

	public void UploadFileFromString(string text, string savePath, string fileName, Encoding defaultEncoding = null) {
		StartCoroutine(UploadFileCoroutineFromString(text, savePath, fileName, defaultEncoding));
	}

	IEnumerator UploadFileCoroutineFromString(string text, string savePath, string fileName, Encoding defaultEncoding = null) {
		WWWForm form = new WWWForm();
		form.AddField("path", savePath);
		
		// ASCIIEncoding replaces any non-ASCII character with a question mark.
		Encoding encoding = defaultEncoding ?? new System.Text.ASCIIEncoding();
		
		byte[] configBytes = encoding.GetBytes(text);
		
		form.AddBinaryData("file", configBytes, fileName);
        WWW www = new WWW(UpdateManager.baseDataUrl.Replace("http://", "http://DO_NOT_UPLOAD_FILES_ON_PRODUCTION") + "uploadFile.php", form);
        yield return www;
		
		if (string.IsNullOrEmpty(www.error)) {
			// Log previews are capped at the first 1000 characters.
			if (text.Length > 1000) {
				Debug.Log("Successfully uploaded:" + savePath + "/" + fileName + "\n" + text.Substring(0, 1000) + "...");
			} else {
				Debug.Log("Successfully uploaded:" + savePath + "/" + fileName + "\n" + text);
			}
		} else {
			Debug.Log("Unable to upload because of: " + www.error);
		}
	}
	
	public void UploadFileFromDir(string filePath, string savePath) {
		StartCoroutine(UploadFileCoroutineFromDir(filePath, savePath));
	}
	
	IEnumerator UploadFileCoroutineFromDir (string filePath, string savePath) {
		Debug.Log("*** Uploading: " + filePath);
		// Splitting on savePath keeps the text after its last occurrence, so "data/logs/a.txt"
		// with savePath "logs/" gives "a.txt". If savePath is absent, the whole path is used.
		string[] file_elements = filePath.Split (new string[] { savePath }, System.StringSplitOptions.None);
		WWWForm form = new WWWForm();
		form.AddField("path", savePath);
		form.AddBinaryData("file", GetBytesFromFile(filePath), file_elements[file_elements.Length - 1]);
		WWW www = new WWW(UpdateManager.baseDataUrl + "uploadFile.php", form);
		yield return www;
		
		if (string.IsNullOrEmpty(www.error)) {
			// A non-empty response body is treated as a server message and logged with its HTML
			// line breaks removed.
			if (string.IsNullOrEmpty(www.text.Trim())) {
				Debug.Log("Successfully uploaded: " + UpdateManager.baseDataUrl + savePath + file_elements[file_elements.Length - 1]);
			} else {
				Debug.Log("*** " + www.text.Replace("<br />\n", string.Empty));
			}
		} else {
			Debug.Log("Unable to upload because of: " + www.error);
		}
	}

	public static byte[] GetBytesFromFile(string path) {
		FileStream fs = File.OpenRead(path);

		try {
			byte[] bytes = new byte[fs.Length];
			fs.Read(bytes, 0, System.Convert.ToInt32(fs.Length));
			fs.Close();
			return bytes;
		} finally {
			fs.Close();
		}
	}
}
