using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.Localization
{
	[RequireComponent( typeof( Text ) )]
	public class TranslationMonitor : MonoBehaviour
	{
		private LocalizationManager lm;
		private Text myText;
		private string currentText;
		private string translatedText;

		private TranslationTextSearcher textSearcher;
		/// <summary>
		/// Looks on this object first, then up the parent chain, and keeps the result once found.
		/// </summary>
		private TranslationTextSearcher getTextCompSearcher()
		{
			if( textSearcher == null )
			{
				textSearcher = GetComponent<TranslationTextSearcher>();
			}

			if( textSearcher == null )
			{
				textSearcher = GetComponentInParent<TranslationTextSearcher>();
			}

			return textSearcher;
		}

		private void OnEnable()
		{
			lm = LocalizationManager.instance( true );
			myText = GetComponent<Text>();

			updateTextState();
			// Registered after the first update, so later text changes trigger a new translation.
			myText.RegisterDirtyLayoutCallback( onTextChange );
		}

		private void OnDisable()
		{
			if( myText != null )
			{
				myText.UnregisterDirtyLayoutCallback( onTextChange );
			}
		}

		private void onTextChange()
		{
			Debug.LogError( "onTextChange to " + myText.text );
			updateTextState();
		}

		private bool updateTextState()
		{
			// translatedText is set before the lookup, so the layout callback raised by writing
			// the translation stops here instead of looping.
			if( translatedText == myText.text )
			{
				return false;
			}

			// Text inside an InputField holds user input, so it is never translated and this
			// monitor disables itself.
			if( GetComponent<InputField>() != null )
			{
				getTextCompSearcher().addToListOfIgnoredTextObjs( myText );
				enabled = false;
				return false;
			}

			currentText = myText.text;
			translatedText = currentText;

			lm.getTranslationFor( currentText, ( translation ) =>
		 	{
				translatedText = translation;
				myText.text = translatedText;
			} );
			return true;
		}
	}


	/// <summary>
	/// Adds a TranslationMonitor to every Text below it, at start and whenever its children change.
	/// </summary>
	public class TranslationTextSearcher : MonoBehaviour
	{
		private System.Collections.Generic.HashSet<MonoBehaviour> blackList = new System.Collections.Generic.HashSet<MonoBehaviour>();
		internal bool addToListOfIgnoredTextObjs( Text text )
		{
			return blackList.Add( text );
		}

		void OnTransformChildrenChanged()
		{
			showFoundTexts();
		}

		private void showFoundTexts()
		{
			//we need to enable TranslationMonitor for all Texts
			Text[] allTextComps = GetComponentsInChildren<Text>();
			foreach( Text tc in allTextComps )
			{
				tc.gameObject.aEx_GetOrAddComponent<TranslationMonitor>();
			}
		}

		void Start()
		{
			MonoCommandFactory.execOnNextUpdate( gameObject, showFoundTexts, -1, 10, 0f, null );
		}
	}
}
