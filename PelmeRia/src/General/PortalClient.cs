/*
 * Talks to the portal web service to fetch app configuration and to find, approve and download app
 * updates. Connect stores the app identity and fetches configuration on a new thread. It reports
 * the response through PortalConnectionResult, or null on failure. CheckForUpdate can be called
 * repeatedly and starts a background check at most once every CHECK_UPDATE_INTERVAL minutes. When
 * the portal reports a new version, NewVersionFound may veto it; otherwise DownloadUpdate fetches
 * the package asynchronously with WebClient and raises UpdateBegin, UpdateProgressChanged and
 * UpdateFinished. SetUpdateDownloadLocation must be called before any download, because it sets
 * the target file path.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;

using CytaRix.Logging;
using PelmeRia.cytarix.webservices.portalservice;

namespace PelmeRia.General
{
	public class PortalClient
	{
		public delegate void PortalConnectionResultEventHandler(PortalResponse response);
		public event PortalConnectionResultEventHandler PortalConnectionResult;

		/// <summary>
		/// A handler that returns false cancels the download; with no subscriber, updates are
		/// always downloaded.
		/// </summary>
		public delegate bool NewVersionFoundEventHandler(string strNewVersion);
		public event NewVersionFoundEventHandler NewVersionFound;

		public delegate void UpdateBeginEventHandler();
		public event UpdateBeginEventHandler UpdateBegin;
		public delegate void UpdateProgressChangedEventHandler(int iPercentCompleted);
		public event UpdateProgressChangedEventHandler UpdateProgressChanged;
		public delegate void UpdateFinishedEventHandler(bool bSuccess, string strUpdateFilePath);
		public event UpdateFinishedEventHandler UpdateFinished;

		/// <summary>
		/// The interval is in minutes and is compared against the time since dtLastUpdateCheckUtc
		/// in CheckForUpdate.
		/// </summary>
		public const int CHECK_UPDATE_INTERVAL = 5;

		private ILogger logger = null;

		private string strCustomerKey;
		private string strApplicationPackageName;
		private int iApplicationVersionCode;
	
		public bool CheckingForUpdate { get; private set; }
		public bool DownloadingUpdate { get; private set; }
		private string strDownloadedFilePath;
		/// <summary>
		/// Holds the highest percentage reported so far, so progress events only move forward;
		/// CheckForUpdate resets it to 0.
		/// </summary>
		private int iDownloadProgress;

		/// <summary>
		/// MinValue lets the first CheckForUpdate pass the interval test if Connect never ran.
		/// Connect sets it to the current time, so checks wait 5 minutes after connecting.
		/// </summary>
		private DateTime dtLastUpdateCheckUtc;

		private bool bEnableVersionUpdating;

		public PortalClient(ILogger logger, bool bEnableVersionUpdating = true)
		{
			this.logger = logger;
			this.bEnableVersionUpdating = bEnableVersionUpdating;

			CheckingForUpdate = false;
			DownloadingUpdate = false;

			this.dtLastUpdateCheckUtc = DateTime.MinValue;
		}

		public void SetUpdateDownloadLocation(string strUpdateDir, string strUpdateFileName)
		{
			Directory.CreateDirectory(strUpdateDir);
			// The file path is built with "/" as the separator, and the directory is created first
			// so the download can write into it.
			this.strDownloadedFilePath = strUpdateDir + "/" + strUpdateFileName;
		}

		private PortalService GetPortalService()
		{
			// A new service with a 10000 ms timeout is created for each call and disposed by the
			// caller's using block.
			return new PortalService() { Timeout = 10000 };
		}

		public void Connect(string strCustomerKey, string strApplicationPackageName, int iApplicationVersionCode = 0)
		{
			this.strCustomerKey = strCustomerKey;
			this.strApplicationPackageName = strApplicationPackageName;
			this.iApplicationVersionCode = iApplicationVersionCode;
			// The timer is reset because the configuration fetch below already reports any new
			// version.
			dtLastUpdateCheckUtc = DateTime.UtcNow;

			Thread thread = new Thread(new ParameterizedThreadStart(ThreadGetAppConfiguration));
			thread.Start();
		}

		public void CheckForUpdate()
		{
			if (bEnableVersionUpdating)
			{
				iDownloadProgress = 0;

				// Check if it is time to check for version updates
				DateTime dtNowUtc = DateTime.UtcNow;
				// A check starts only when the gap is strictly over 5 minutes and no check or
				// download is in progress. For example, a last check 6 minutes ago passes, while
				// one exactly 5 minutes ago does not.
				if ((dtNowUtc - dtLastUpdateCheckUtc).TotalMinutes > CHECK_UPDATE_INTERVAL && !CheckingForUpdate && !DownloadingUpdate)
				{
					CheckingForUpdate = true;
					dtLastUpdateCheckUtc = dtNowUtc;

					// Then check if there is a new version and download it if there is
					Thread thread = new Thread(new ThreadStart(ThreadCheckForUpdate));
					thread.Start();
				}
			}
		}

		private void ThreadCheckForUpdate()
		{
			try
			{
				using (PortalService service = GetPortalService())
				{
					PortalResponse response = service.GetAppConfiguration(strCustomerKey, strApplicationPackageName, iApplicationVersionCode, true);
					if (response.ResultCode == eResultCode.SUCCESS_NEW_UPDATE)
					{
						bool bDoUpdate = true;
						if (NewVersionFound != null)
						{
							if (NewVersionFound(response.Version) == false)
							{
								bDoUpdate = false;
								logger.LogMessage(LogSeverity.Info, "User denied update.");
							}
						}

						if (bDoUpdate)
						{
							DownloadUpdate(response.PackageUpdateUrl);
						}
					}
					else if (response.ResultCode == eResultCode.SUCCESS_NO_UPDATE)
					{
						logger.LogMessage(LogSeverity.Info, "Update check performed. No update available.");
					}
					else if (response.ResultCode == eResultCode.FAILED_INVALID_CUSTOMER_KEY)
					{
						logger.LogMessage(LogSeverity.Error, "Invalid customer key when checking for update.");
					}
					else
					{
						logger.LogMessage(LogSeverity.Error, "General server error when checking for update.");
					}

					// DownloadUpdate only starts the asynchronous download, so CheckingForUpdate
					// clears here while DownloadingUpdate stays true until the download completes.
					CheckingForUpdate = false;
				}
			}
			catch (Exception e)
			{
				logger.LogException(LogSeverity.Error, "Failed to check for update.", e);
				CheckingForUpdate = false;
			}
		}

		private void ThreadGetAppConfiguration(object objParam)
		{
			try
			{
				using (PortalService service = GetPortalService())
				{
					logger.LogMessage(LogSeverity.Info, string.Format("Getting app configuration from app portal. [CustomerKey: {0}, AppPackageName: {1}, AppVersionCode: {2}]", this.strCustomerKey, this.strApplicationPackageName, this.iApplicationVersionCode.ToString()));
					PortalResponse response = service.GetAppConfiguration(strCustomerKey, strApplicationPackageName, iApplicationVersionCode, true);
					// A new version is acted on only when version updating is enabled;
					// PortalConnectionResult fires afterwards, once any download has already
					// started.
					if (response.ResultCode == eResultCode.SUCCESS_NEW_UPDATE && bEnableVersionUpdating)
					{
						bool bDoUpdate = true;
						if (NewVersionFound != null)
						{
							if (NewVersionFound(response.Version) == false)
							{
								bDoUpdate = false;
								logger.LogMessage(LogSeverity.Info, "User denied update.");
							}
						}

						if (bDoUpdate)
						{
							DownloadUpdate(response.PackageUpdateUrl);
						}
					}

					if (PortalConnectionResult != null)
					{
						PortalConnectionResult(response);
					}
				}
			}
			catch (Exception e)
			{
				logger.LogException(LogSeverity.Error, "Failed to contact portal", e);

				if (PortalConnectionResult != null)
				{   // send null response
					// The null response is how subscribers learn that the portal could not be
					// reached.
					PortalConnectionResult(null);
				}
			}
		}

		private void DownloadUpdate(string strUpdateLocation)
		{
			if (bEnableVersionUpdating)
			{
				this.DownloadingUpdate = true;
				logger.LogMessage(LogSeverity.Info, "PortalClient downloading update.");

				try
				{
					using (PortalService service = GetPortalService())
					{
						if (UpdateBegin != null)
						{
							UpdateBegin();
						}

						WebClient webClient = new WebClient();
						webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
						webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);

						// The download address is the service URL with "/PortalService.svc/basic"
						// removed, followed by the relative update location. For example, a
						// location of /pkg.apk is fetched from the service root plus /pkg.apk.
						webClient.DownloadFileAsync(new Uri(service.Url.Replace("/PortalService.svc/basic", "") + strUpdateLocation), strDownloadedFilePath);
					}
				}
				catch (Exception e)
				{
					logger.LogException(LogSeverity.Error, "Failed to download update.", e);
					this.DownloadingUpdate = false;
				}
			}
		}

		void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			// Only increases are forwarded; reports of 10, 10 and 12 raise events for 10 and 12
			// only.
			if (e.ProgressPercentage > iDownloadProgress)
			{
				iDownloadProgress = e.ProgressPercentage;

				if (this.UpdateProgressChanged != null)
				{
					UpdateProgressChanged(iDownloadProgress);
				}
			}
		}

		private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			((WebClient)sender).DownloadFileCompleted -= webClient_DownloadFileCompleted;
			((WebClient)sender).DownloadProgressChanged -= webClient_DownloadProgressChanged;
			((WebClient)sender).Dispose();

			// The WebClient has already been unsubscribed and disposed, because each download uses
			// a new one. The download counts as successful only when there is no error and it was
			// not cancelled.
			bool bSuccess = e.Error == null && !e.Cancelled;

			if (bSuccess)
			{
				logger.LogMessage(LogSeverity.Info, "PortalClient, download completed.");
			}
			else
			{
				logger.LogException(LogSeverity.Error, "PortalClient, download failed.", e.Error);
			}

			if (UpdateFinished != null)
			{
				UpdateFinished(bSuccess, strDownloadedFilePath);
			}

			// The flag clears only after the UpdateFinished handlers return, so new checks stay
			// blocked while they run.
			this.DownloadingUpdate = false;
		}
	}
}
