/*
 * Downloads shield records over HTTP and keeps them as Shield objects. A world file holds many
 * length-prefixed records keyed by player id, and a single player record is fetched by the md5
 * argument. Each kind has a synchronous and an asynchronous path, guarded by a downloading flag
 * and a downloaded flag. A second request is ignored while one runs, or after one has succeeded,
 * until clear or clearWorld resets the flags. Both paths end in a generate method that sets the
 * downloaded flag only when parsing succeeds. Errors are swallowed, and the player paths record
 * the message in a static string.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
namespace Stronghold.ShieldClient
{
	public class ShieldFactory
	{

		/// <summary>
		/// This static switch chooses between the two URL prefixes in constants, for every
		/// instance.
		/// </summary>
		public static bool HTTP_only = false;

		public IDictionary<int, Shield> WorldShields;
		public Shield PlayerShield;

		private int WorldID = -1;

		private bool areWorldShieldsDownloaded = false;
		private bool isPlayerShieldDownloaded = false;

		private bool areWorldShieldsDownloading = false;
		private bool isPlayerShieldDownloading = false;

		/// <summary>
		/// This starts at MinValue, so WorldsRequireRefresh returns true until a world download has
		/// succeeded.
		/// </summary>
		private DateTime worldDataDownloadDate = DateTime.MinValue;

		public ShieldFactory()
		{
			WorldShields = new Dictionary<int, Shield>();
		}

		public bool WorldsRequireRefresh(TimeSpan validDuration)
		{
			// For example, with validDuration of ten minutes, data loaded eleven minutes ago is
			// reported as stale.
			TimeSpan dif = DateTime.Now - worldDataDownloadDate;
			if (dif > validDuration)
			{
				return true;
			}

			return false;
		}

		public void downloadWorldShieldsSync(int worldID)
		{
			// If a world download has already succeeded, this does nothing until clear or
			// clearWorld is called, even for a different worldID.
			if ((!areWorldShieldsDownloading) && (!areWorldShieldsDownloaded))
			{
				areWorldShieldsDownloading = true;
				WorldID = worldID;
				WorldShields.Clear();

			    try
			    {
				    WebClient client = new WebClient();
                    byte[] data = null;

                    if (HTTP_only)
                    {
                        data = client.DownloadData(constants.URLX_worldbin + worldID.ToString() + ".bin");
                    }
                    else
                    {
                        data = client.DownloadData(constants.URL_worldbin + worldID.ToString() + ".bin");
                    }
					// Network and parse errors leave WorldShields empty or partial and
					// areWorldShieldsDownloaded false, with nothing reported.
					generateShieldData(data);
			    }catch(Exception ex)
			    {
			    }

				areWorldShieldsDownloading = false;
			}
		}

		public void downloadWorldShieldsAsync(int worldID, AsyncDelegate asyncCallback)
		{
			if ((!areWorldShieldsDownloading) && (!areWorldShieldsDownloaded))
			{
				areWorldShieldsDownloading = true;
				WorldShields.Clear();

			
				WorldID = worldID;

				try
				{
					RequestState rs = new RequestState();
					System.Net.Cache.RequestCachePolicy noCachePolicy =
						new System.Net.Cache.RequestCachePolicy(
							System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

                    WebRequest request;
                    if (HTTP_only)
                    {
                        request = WebRequest.Create(constants.URLX_worldbin + worldID.ToString() + ".bin");
                    }
                    else
                    {
                        request = WebRequest.Create(constants.URL_worldbin + worldID.ToString() + ".bin");
                    }

					request.CachePolicy = noCachePolicy;

					rs.req = request;
					rs.asyncCallback = asyncCallback;
				
					// The response is handled on a thread-pool callback. The flag stays set until
					// RespWorldCallback finishes.
					request.BeginGetResponse(new AsyncCallback(RespWorldCallback), rs);
				}catch(Exception ex)
				{
					// If the request cannot even be started, the caller's callback still runs, so
					// it is notified once either way.
					areWorldShieldsDownloading = false;
					if (asyncCallback != null)
					{
						asyncCallback.Invoke();
					}
				}
			}
		} 

		private void RespWorldCallback(IAsyncResult ar)
		{
			AsyncDelegate _AsyncCallback = null;
					
			try
			{
				// Pull out the response
				RequestState rs = (RequestState)ar.AsyncState;
				WebRequest request = rs.req;
				_AsyncCallback = rs.asyncCallback;
				WebResponse resp = request.EndGetResponse(ar);

				// Get the stream of content from the server, and read it all in
				Stream theStream = resp.GetResponseStream();
				using (MemoryStream mss = new MemoryStream())
				{
					byte[] tempByteArray = new byte[4096];

					int count = 0;
					do
					{
						count = theStream.Read(tempByteArray, 0, tempByteArray.Length);
						mss.Write(tempByteArray, 0, count);
					} while (count != 0);
					// Closing the response hands its connection back for the next request.
					resp.Close();

					byte[] downloadedData = mss.ToArray();

					generateShieldData(downloadedData);
				}
			}
			catch (Exception ex)
			{
			}

			// The callback runs before the downloading flag is cleared. A world download started
			// from inside the callback is therefore skipped.
			if (_AsyncCallback != null)
			{
				_AsyncCallback.Invoke();
			}

			areWorldShieldsDownloading = false;
						
		}


		private void generateShieldData(byte[] data)
		{
			try
			{

				int cursor = 0;
				// Each record starts with a big-endian length and a big-endian player id. The
				// bytes are reversed in place on little-endian hosts, which changes the caller's
				// array. The length covers the id bytes plus the shield body, and cursor advances
				// only past the length. The copied blob therefore begins with the id, which
				// Shield.parse skips. For example, the bytes 00 00 00 0A, then 00 00 00 07, then 6
				// more give len 10 and player 7, and cursor ends at 14.
				while (cursor < data.Length)
				{
					if (BitConverter.IsLittleEndian)
					{
						Array.Reverse(data, cursor, 4);
						Array.Reverse(data, cursor + 4, 4);
					}
					int len = BitConverter.ToInt32(data, cursor);
					int playerID = BitConverter.ToInt32(data, cursor + 4);

					// A negative length, or one past the end of the data, aborts the whole parse.
					// Fewer than eight remaining bytes make Array.Reverse throw, with the same
					// result.
					if ((len < 0) || (len > data.Length - cursor - 4))
					{
						throw new InvalidDataException("Shield record length out of range.");
					}

					byte[] bison = new byte[len];

					cursor += 4;

					Buffer.BlockCopy(data, cursor, bison, 0, len);
					cursor += len;

					Shield shield = new Shield(bison);
					// A repeated player id makes Add throw, which also aborts the parse.
					WorldShields.Add(playerID, shield);
				}
				worldDataDownloadDate = DateTime.Now;
				areWorldShieldsDownloaded = true;
			}catch(Exception ex)
			{
				// Entries added before the failure stay in WorldShields, but lookups ignore them
				// while this flag is false.
				areWorldShieldsDownloaded = false;
			}

			return;
		}

		/// <summary>
		/// This is static, so it is shared by every factory. Only the player download paths set it.
		/// </summary>
		private static string errorString = "";

	    public static string LastErrorString { get { return errorString; } }

		public void downloadPlayerShieldSync(String md5)
		{
			if ((!isPlayerShieldDownloaded) && (!isPlayerShieldDownloading))
			{
				isPlayerShieldDownloading = true;

				WebClient client = new WebClient();

				try
				{
                    byte[] data = null;
                    if (HTTP_only)
                    {
                        data = client.DownloadData(constants.URLX_bin + md5 + ".bin");
                    }
                    else
                    {
                        data = client.DownloadData(constants.URL_bin + md5 + ".bin");
                    }
					generatePlayerShieldData(data);
				}catch(Exception ex)
				{
				}

				isPlayerShieldDownloading = false;

			}
		}
		public void downloadPlayerShieldAsync(String md5, AsyncDelegate asyncCallback)
		{
			if ((!isPlayerShieldDownloaded) && (!isPlayerShieldDownloading))
			{
				isPlayerShieldDownloading = true;

				try
				{
					RequestState rs = new RequestState();
					System.Net.Cache.RequestCachePolicy noCachePolicy =
						new System.Net.Cache.RequestCachePolicy(
							System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

                    WebRequest request;
                    if (HTTP_only)
                    {
                        request = WebRequest.Create(constants.URLX_bin + md5 + ".bin");
                    }
                    else
                    {
                        request = WebRequest.Create(constants.URL_bin + md5 + ".bin");
                    }

					request.CachePolicy = noCachePolicy;

					rs.req = request;
					rs.asyncCallback = asyncCallback;

					request.BeginGetResponse(new AsyncCallback(RespPlayerCallback), rs);
				}catch(Exception ex)
				{
					errorString = ex.Message; 
					isPlayerShieldDownloading = false;
					if (asyncCallback != null)
					{
						asyncCallback.Invoke();
					}
				}
			}
		}

		private void RespPlayerCallback(IAsyncResult ar)
		{
			AsyncDelegate _AsyncCallback = null;

			try
			{
				// Pull out the response
				RequestState rs = (RequestState)ar.AsyncState;
				WebRequest request = rs.req;
				_AsyncCallback = rs.asyncCallback;
				WebResponse resp = request.EndGetResponse(ar);

				// Get the stream of content from the server, and read it all in
				Stream theStream = resp.GetResponseStream();
				using (MemoryStream mss = new MemoryStream())
				{
					byte[] tempByteArray = new byte[4096];

					int count = 0;
					do
					{
						count = theStream.Read(tempByteArray, 0, tempByteArray.Length);
						mss.Write(tempByteArray, 0, count);
					} while (count != 0);
					// Closing the response hands its connection back for the next request.
					resp.Close();

					byte[] downloadedData = mss.ToArray();

					generatePlayerShieldData(downloadedData);
				}

			}
			catch (Exception ex)
			{
				errorString = ex.Message;
			}

			if (_AsyncCallback != null)
			{
				_AsyncCallback.Invoke();
			}

			isPlayerShieldDownloading = false;

		}

		private void generatePlayerShieldData(byte[] data)
		{
			try
			{
				// The first 4 bytes of the response are dropped, and the rest becomes the shield
				// record. Data shorter than 4 bytes throws here, and the failure is swallowed,
				// leaving PlayerAvailable false.
				byte[] bison = new byte[data.Length - 4];
				Buffer.BlockCopy(data, 4, bison, 0, data.Length - 4);
				PlayerShield = new Shield(bison);
				isPlayerShieldDownloaded = true;
			}catch(Exception ex)
			{
			}
			return;
		}

		public Shield getWorldShield(int playerID)
		{
			if (areWorldShieldsDownloaded)
			{
				if (WorldShields.ContainsKey(playerID))
				{
					return WorldShields[playerID];
				}
			}

			return null;
		}

		public bool WorldAvailable { get { return areWorldShieldsDownloaded; } }
		public bool PlayerAvailable { get { return isPlayerShieldDownloaded; } }

		public bool isWorldShieldAvailable(int playerID)
		{
			if (areWorldShieldsDownloaded)
			{
				if (WorldShields.ContainsKey(playerID))
				{
					return true;
				}
			}
			return false;
		}

		public Shield getPlayerShield()
		{
			if (isPlayerShieldDownloaded)
			{
				return PlayerShield;
			}
			return null;
		}

		public void clear()
		{
			// Only the flags are reset. WorldShields and PlayerShield keep their contents, but the
			// getters return nothing until a new download succeeds.
			isPlayerShieldDownloaded = false;
			isPlayerShieldDownloading = false;

			areWorldShieldsDownloaded = false;
			areWorldShieldsDownloading = false;
		}

		public void clearWorld()
		{
			// The world dictionary is emptied when the next world download starts.
			areWorldShieldsDownloaded = false;
			areWorldShieldsDownloading = false;
		}


		public delegate void AsyncDelegate();

		// Helper class for the asynchronous request
		private class RequestState
		{
			/// <summary>
			/// This carries the request and the caller's callback from BeginGetResponse to the
			/// response handler.
			/// </summary>
			public WebRequest req;
			public AsyncDelegate asyncCallback;
		}
	}
}
