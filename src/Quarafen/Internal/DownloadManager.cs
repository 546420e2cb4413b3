/*
 * Downloads a file by URL on a worker thread and caches it under the MD5 of the URL, reporting the
 * cached path or a failure through callbacks. StartLoad checks the cache first. On a hit it calls
 * the complete callback synchronously and starts no thread. Otherwise the thread starts an
 * asynchronous WebClient download and spins until the client is idle. The completion handler
 * writes the bytes through FileManager and passes the path on, and the progress fields are updated
 * from WebClient events.
 */
using System;
using System.Threading;
using System.Net;
using System.IO;
using UnityEngine;

namespace Quarafen.Internal
{
	public delegate void LoadCompleteDelegate( string filePath );
	public delegate void LoadFailedDelegate();

	public class BackgroundLoad
	{
		private Thread          	_loadThread;
		private string          	_videoUrl;
		private string 		 		_assetMd5;
		private Action<string>		_completeCallback;
		private Action 				_errorCallback;

		private WebClient _client;

		public BackgroundLoad()
		{
			_client = new WebClient();
		}

		/// <summary>
		/// Updated from progress events; loadProgress is a fraction from 0 to 1 once the server
		/// gives a length.
		/// </summary>
		public long bytesReceived { get; private set; }
		public long totalBytesToReceive { get; private set; }
		public float loadProgress { get; private set; }


		public void StartLoad( string videoUrl, Action<string> completeCallback, Action errorCallback )
		{
			// A thread object is made on every call, but it is started only on a cache miss.
			_loadThread = new Thread( StartLoadThread );
			bytesReceived = 0;
			totalBytesToReceive = 0;

			_videoUrl = videoUrl;
			// The cache key is the MD5 of the URL string, so the same URL always maps to the same
			// cached file.
			_assetMd5 = QuarafenUtils.GetMd5Hash(videoUrl);
			_completeCallback = completeCallback;
			_errorCallback = errorCallback;

			string existingFilePath = FileManager.GetFileLocation(_assetMd5);
			if (existingFilePath != null) 
			{
				QuarafenLogger.LogDebug(string.Format("Ad [{0}] already exists in cache, no need to download.", videoUrl));
				// A hit invokes the callback on the caller's thread before StartLoad returns.
				completeCallback.Invoke( existingFilePath );
			}
			else 
			{
				QuarafenLogger.LogDebug(string.Format("Ad [{0}] not found in cache, starting download.", videoUrl));
				_loadThread.Start();
			}
		}

		private void StartLoadThread()
		{
			QuarafenLogger.LogDebug( "StartLoadThread() : url = " + _videoUrl );
			NetLoad( _videoUrl );
		}

		public void Stop()
		{
			// Aborts a running download thread and spins until it has ended, then drops the
			// reference; StartLoad must have run first.
			if( _loadThread.IsAlive )
			{
				_loadThread.Abort();
				while( _loadThread.IsAlive )
				{
				}
			}

			_loadThread = null;
		}

		private void NetLoad( string url )
		{
			// ServicePointManager's validation callback is process-wide, so it also applies to
			// other requests made through it.
			ServicePointManager.ServerCertificateValidationCallback += MyRemoteCertificateValidationCallback;
			try
			{
				if( url.IndexOf( "http" ) == -1 )
				{
					url = string.Format( "http://{0}", url );
				}

				// A malformed URL throws here and is reported through the error callback below.
				Uri uri = new Uri( url );

				_client.DownloadProgressChanged += HandleProgressChanged;
				_client.DownloadDataCompleted += HandleFileDownloadComplete;

				// DownloadDataAsync returns at once; progress and completion arrive later through
				// the handlers attached above.
				_client.DownloadDataAsync( uri );

				// Wait while we're downloading
				while( _client.IsBusy ) { }
				
				// Runs only once the client is idle, after the completion handler has been raised.
				_client.Dispose();
			}
			catch (ThreadAbortException)
			{
				// Stop aborts this thread once the download has been handed on; that is no error.
			}
			catch (Exception exc)
			{
				// Any other failure, such as a bad URL, is logged and reported through the error
				// callback.
				QuarafenLogger.LogError( "Error in NetLoad: " + exc.Message );
				_errorCallback();
			}
		}

		// Handler: progress
		private void HandleProgressChanged( object sender, DownloadProgressChangedEventArgs args )
		{
			bytesReceived = args.BytesReceived;
			totalBytesToReceive = args.TotalBytesToReceive;
			// TotalBytesToReceive can be -1 or 0 when the server sends no length; progress then
			// stays 0.
			loadProgress = totalBytesToReceive > 0 ? (float) bytesReceived/totalBytesToReceive : 0;
		}

		// Handler: complete
		private void HandleFileDownloadComplete( object sender, DownloadDataCompletedEventArgs args )
		{
			// On error the details are logged, the error callback runs and the complete callback
			// does not.
			if( args.Error == null )
			{
				QuarafenLogger.LogDebug( "Ad download completed: " + args.Result.Length + " bytes loaded" );
			} 
			else {
				QuarafenLogger.LogWarning( "Interstitial Download Error: " + args.Error.Message );

				string message = "Interstitial Download Error: " + args.Error.Message;
				// Any entries in the exception's Data dictionary are appended as key and value
				// pairs.
				if( args.Error.Data.Count > 0 )
				{
					message += "Extra details:";
					foreach( System.Collections.DictionaryEntry de in args.Error.Data )
						message += string.Format( "Key: {0,-20}  Value: {1}", de.Key.ToString(), de.Value );
				}

				QuarafenLogger.LogError( message );

				_errorCallback();
				return;
			}

			byte[] fileBytes = args.Result;
			string filePath = null;

			// An empty body is reported as an error, like a failed download.
			if( fileBytes.Length == 0 )
			{
				QuarafenLogger.LogError("File downloaded with no data.");
				_errorCallback();
				return;
			}
			else {
				// FileManager also receives the error callback.
				filePath = FileManager.WriteAdToFile( _assetMd5, fileBytes, _errorCallback );
			}

			_client.DownloadProgressChanged -= HandleProgressChanged;
			_client.DownloadDataCompleted -= HandleFileDownloadComplete;

			// filePath is null when writing the file failed.
			_completeCallback( filePath );
		}

		/// <summary>
		/// Rejects a name mismatch, a missing certificate, or a null chain or certificate. For
		/// other policy errors, each chain status other than RevocationStatusUnknown rebuilds the
		/// chain, with online revocation checks over the whole chain and a one-minute timeout. Any
		/// failed rebuild rejects the certificate. A chain whose statuses are all
		/// RevocationStatusUnknown is accepted.
		/// </summary>
		public bool MyRemoteCertificateValidationCallback(System.Object sender,
	        System.Security.Cryptography.X509Certificates.X509Certificate certificate,
	        System.Security.Cryptography.X509Certificates.X509Chain chain,
	        System.Net.Security.SslPolicyErrors sslPolicyErrors)
	    {
	        bool isOk = true;
	        // A missing certificate or a host name that does not match the certificate is never accepted.
	        if ((sslPolicyErrors & (System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch | System.Net.Security.SslPolicyErrors.RemoteCertificateNotAvailable)) != 0
	            || chain == null || certificate == null) {
	            return false;
	        }
	        // If there are errors in the certificate chain, look at each error to determine the cause.
	        if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.None) {
	            for (int i=0; i<chain.ChainStatus.Length; i++) {
	                if (chain.ChainStatus[i].Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.RevocationStatusUnknown) {
	                    chain.ChainPolicy.RevocationFlag = System.Security.Cryptography.X509Certificates.X509RevocationFlag.EntireChain;
	                    chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.Online;
	                    chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan (0, 1, 0);
	                    chain.ChainPolicy.VerificationFlags = System.Security.Cryptography.X509Certificates.X509VerificationFlags.NoFlag;
	                    bool chainIsValid = chain.Build ((System.Security.Cryptography.X509Certificates.X509Certificate2)certificate);
	                    if (!chainIsValid) {
	                        isOk = false;
	                    }
	                }
	            }
	        }
	        return isOk;
	    } 
	}
}
