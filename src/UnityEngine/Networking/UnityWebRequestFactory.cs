namespace UnityEngine.Networking
{
	using System;
	using RenraVo.SimpleUi.Util;

	/// <summary>
	/// Sends GET requests and hands the JSON answer, read as T, to the callback on the main thread
	/// (default(T) when the request failed).
	/// </summary>
	public class UnityWebRequestFactory<T>
	{
		protected readonly int timeoutInMs;
		protected Action<T> onResult;

		public UnityWebRequestFactory( int timeoutInMs )
		{
			this.timeoutInMs = timeoutInMs;
		}

		public virtual void get( string url, Action<T> onResult )
		{
			this.onResult = onResult;
			var request = UnityWebRequest.Get( url );
			request.timeout = Math.Max( 1, timeoutInMs / 1000 );
			sendRequest( request );
		}

		protected virtual void sendRequest( UnityWebRequest request )
		{
			var callback = onResult;
			request.SendWebRequest().completed += op =>
			{
				if( request.isNetworkError || request.isHttpError )
				{
					Log.e( "Request to " + request.url + " failed: " + request.error );
					callback( default( T ) );
				}
				else
				{
					callback( IO.newDefaultJsonReader().Read<T>( request.downloadHandler.text ) );
				}
			};
		}
	}
}
