/*
 * Plays a movie texture as the background and sends its audio through an AudioSource on this
 * object. On enable, it adds that source and a child render camera that captures the background.
 * Start sets the movie as the background texture, and playback begins only if playOnStart is set.
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GarroTra {
	[RequireComponent(typeof(ARBackground))]
	public class MovieSource : MonoBehaviour {

		public MovieTexture movieTexture = new MovieTexture();
		/// <summary>
		/// Clamped to 0..10 in the Inspector.
		/// </summary>
		[Range(0.0f, 10.0f), Tooltip("How fast the movie is played\n0.5: half as fast, 2: twice as fast")]
		public float moviePlayingSpeed = 1;

		[Tooltip("Movie starts playing when the scene is loaded")]
		public bool playOnStart = true;

		public bool loopMovie = true;

		
		public static MovieSource instance(bool createIfNull) {
			if (!createIfNull) {
				// Returns null, rather than creating the background, when none exists yet.
				if (!UserHead.hasArBackgroundCreated()) {
					return null;
				}
				return UserHead.arBackground.GetComponent<MovieSource>();
			}
			return UserHead.arBackground.aEx_GetOrAddComponent<MovieSource>();
		}

		void OnEnable() {
			// Runs on every enable, adding a further AudioSource and RenderCam child each time.
			gameObject.AddComponent<AudioSource>();
			GameObject renderCamObj = new GameObject("RenderCam");
			renderCamObj.transform.parent = transform;
			renderCamObj.AddComponent<Camera>();
			renderCamObj.AddComponent<CameraCapture>();
		}

		// Use this for initialization
		void Start () {
			initMovieBackground();
		}

		private void initMovieBackground() {
			ARBackground.instance(true).setBackgroundTexture(movieTexture);
			if (playOnStart) {
				startMoviewTextureIfNeeded();
			}
		}

		void applyMoviePlayingSpeed() {
			try {
                AudioSource aSource = GetComponent<AudioSource>();
				aSource.clip = movieTexture.audioClip;
				// The speed is applied as audio pitch, so 2 plays the sound at double rate.
				aSource.pitch = moviePlayingSpeed;
				aSource.Play();
			} catch(System.Exception e) {
				// A missing audio source or clip is logged instead of stopping the caller.
				Debug.LogException(e);
			}
		}

		public void startMoviewTextureIfNeeded() {
			// Starts only a movie that is loaded and not already playing, so repeated calls do
			// nothing.
			if (movieTexture != null && !movieTexture.isPlaying && movieTexture.isReadyToPlay) {
				movieTexture.loop = loopMovie;
				movieTexture.Play();
				applyMoviePlayingSpeed();
			}
		}
		
		public void stopMovieTextureIfNeeded() {
			if (movieTexture != null && movieTexture.isPlaying) {
				movieTexture.Stop();
			}
		}
		
		public void pauseMovieTextureIfNeeded() {
			if (movieTexture != null && movieTexture.isPlaying) {
				movieTexture.Pause();
			}
		}
	}
}
