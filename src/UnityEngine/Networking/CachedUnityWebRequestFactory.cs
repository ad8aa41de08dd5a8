/*
 * Caches GET responses in memory and as files under a WebCache folder, keyed by a hash of method,
 * URL and Cookie header. A cached GET goes online when an internet check succeeds, and otherwise
 * answers from the cache. Uncached GETs and all other methods go to the base factory. get wraps
 * the callback so that each delivered response is saved.
 */
namespace UnityEngine.Networking
{
	using System;
	using System.Collections.Generic;
	using JalmeRia;
	using UnityEngine;
using RenraVo.SimpleUi.Util;

	public class CachedUnityWebRequestFactory<T> : UnityWebRequestFactory<T>
	{
		const float MAX_INET_CHECKRATE_IN_SEC = 5f;
		/// <summary>
		/// This field is static in a generic class, so each closed type T shares one cache, created
		/// by the first constructor.
		/// </summary>
		private static Cache cache;
		private string requestKey;
		private DownloadHandler downloadHandler;
		private Action<T> originalOnResultCallback;
		private Pair<bool, float> lastHasInternetCheck;

		public CachedUnityWebRequestFactory( int timeoutInMs ) : base( timeoutInMs )
		{
			var cachingFolder = new FileX( IO.getFolderForCaching(), "WebCache", false );
			cachingFolder.createDirIfNeeded();
			if( cache == null )
			{
				cache = new Cache( cachingFolder );
			}
		}

    protected override void sendRequest(UnityWebRequest request)
    {
      if ("GET".Equals(request.method))
      {
      	prepareCachedGetRequest( request );
      }
			else
			{
				base.sendRequest( request );
			}
    }

		private void prepareCachedGetRequest( UnityWebRequest request )
		{
			downloadHandler = request.downloadHandler;
			requestKey = Cache.getRequestKey( request );
			var key = requestKey;
			// Captured now, so offline hits call the caller's original callback directly and skip
			// the save wrapper.
			var onCachedResult = originalOnResultCallback;
			var onSent = onResult;
			if( cache.hasKey( requestKey ) )
			{
      	hasInternet( ( hasInternet ) =>
				{
					if( hasInternet )
					{
						// Puts back the onResult seen at preparation before sending, because the
						// internet check may finish later.
						onResult = onSent;
						sendOnline(request);
					}
					else
					{
						onCachedResult( cache.getResponse<T>( key, Rest.jsonReader ) );
					}
				});
			}
			else
			{
				base.sendRequest ( request );
			}
		}


		private void sendOnline( UnityWebRequest request )
		{
			base.sendRequest( request );
		}

		private void hasInternet( Action<bool> hasInternetCallback )
		{
			// Throttles checks: if the last check ran at 10s, a call at 14s reuses its result,
			// while one at 16s (over 5s later) runs a new check.
			if(lastHasInternetCheck == null || Time.time - lastHasInternetCheck.second > MAX_INET_CHECKRATE_IN_SEC)
			{
				InternetConnectionHelper.hasInternet( (hasInternet)=>
				{
					lastHasInternetCheck = new Pair<bool, float>( hasInternet, Time.time );
					hasInternetCallback( hasInternet );
				}, 2.5f );
			}
			else
			{
				hasInternetCallback( lastHasInternetCheck.first );
			} 
		}

		public override void get( string url, Action<T> onResult )
		{
			originalOnResultCallback = onResult;
			string key = null;
			DownloadHandler handler = null;
			// Captures key and handler as variables, so it sees the values assigned below, after
			// base.get returns.
			base.get( url, ( t ) =>
			{
				cache.saveResponseToCache( key, handler.text );
				onResult( t );
			} );
			key = requestKey;
			handler = downloadHandler;
		}

		private class Cache
		{
			private FileX cachingFolder;

			private Dictionary<string, string> cachedResponses = new Dictionary<string, string>();

			public Cache( FileX cachingFolder )
			{
				this.cachingFolder = cachingFolder;
			}

			public static string getRequestKey( UnityWebRequest request )
			{
				// The Cookie header is part of the key, and the hash also names the cache file.
				string key = request.method + "|" + request.url;
				key += "|" + request.GetRequestHeader( "Cookie" );
				return key.aEx_GetSHA1Hash();
			}

			internal bool hasKey( string key )
			{
				return cachedResponses.ContainsKey( key ) || getCacheFileForKey( key ).exists;
			}

			private FileX getCacheFileForKey( string key )
			{
				return new FileX( cachingFolder, key, false );
			}

			/// <summary>
			/// Memory hits are parsed with jsonReader, while disk hits go through Rest.castTo and
			/// are then kept in memory.
			/// </summary>
			internal R getResponse<R>( string key, JsonFx.Json.JsonReader jsonReader )
			{
				if( cachedResponses.ContainsKey( key ) )
				{
					return jsonReader.Read<R>( cachedResponses[key] );
				}


				var text = getCacheFileForKey( key ).readAllText();
				var response = Rest.castTo<R>( text );
				cachedResponses[key] = text;
				return response;
			}

			internal bool saveResponseToCache( string key, string text )
			{
				cachedResponses[key] = text;
				var success = IO.saveTextToFile( text, getCacheFileForKey( key ) );
				return success;
			}
		}
	}
}
