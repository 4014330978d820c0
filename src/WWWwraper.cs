/*
 * Wraps a cached Unity download of an asset bundle and reports progress, downloaded megabytes and
 * completion, treating a released download as finished. Reading progress also watches for stalls
 * and reports repeated errors to UpdateManager.
 */
using UnityEngine;
public class WWWwraper
{
	private WWW www;
	private float sizeInMB;
	private string url;
	private int version;
	private int failed = 0;

	public WWWwraper(string url, int version, float sizeInMB)
	{
		www = WWW.LoadFromCacheOrDownload(url, version);
		this.sizeInMB = sizeInMB;
		this.version = version;
		this.url = url;
		
		this.www.threadPriority = ThreadPriority.High;

		lastprogressChangeTime = Time.time;
		lastprogressChangeTime = Time.time;
	}
	private float lastprogress;
	private float lastprogressChangeTime;

	public float progress
	{
		get 
		{
			if (this.www != null)
			{
				float progress = this.www.progress;

				// When progress has not changed for over 10 seconds and the download has an error,
				// the carrier connection is checked; the 10-second timer restarts each time.
				if (progress != lastprogress) {
					lastprogress = progress;
					lastprogressChangeTime = Time.time;
				} else if (Time.time - lastprogressChangeTime > 10) {
					lastprogressChangeTime = Time.time;

					if (this.www.error != null) {
						UpdateManager.instance.CheckCarrierConnection();

						// failed++ > 4 first holds on the sixth such stall, and pinning failed at
						// 5 makes every later stall report a failure too.
						if(failed++ > 4) {
							failed = 5;
							UpdateManager.instance.OnDownloadFail();
						}
					}
				}

				return progress;
			}
			else
				return 1;
		} 
	}

	public float downloadedMB
	{
		get 
		{
			return this.progress * this.sizeInMB;
		} 
	}

	public bool isDone
	{
		get 
		{
			if (this.www != null)
				return this.www.isDone;
			else
				return true;
		} 
	}
	
	public string error
	{
		get 
		{
			return this.www.error;
		}
	}
	
	public AssetBundle assetBundle
	{
		get 
		{
			// Reading this disposes and drops the download, so it yields the bundle once;
			// afterwards progress reads 1 and isDone reads true.
			AssetBundle returnBundle = this.www.assetBundle;
			this.www.Dispose();
			this.www = null;
			return returnBundle;
		} 
	}

	public WWW WWW
	{
		get 
		{
			return www;
		}
	}
}
