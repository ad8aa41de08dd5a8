/*
 * Shows timed key/value tables in a world-space dialog box. setContent places each Table on a
 * repeating tween flow according to its t. When a table's tween begins, the dialog's rows are
 * replaced with that table, and its first entry becomes a coloured caption row. createUi must
 * build the dialog before any table can appear, and setContent must run before Start plays the
 * flow; OnDestroy destroys the flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using UnityEngine;
using UnityEngine.UI;

namespace CaldaDor.UI {

    [Serializable]
    public class InfoTextTables
    {
        public List<Table> entries;
    }

    [Serializable]
    public class Table
    {
        /// <summary>
        /// t is divided by 1000 to give the flow time, and entries are expected in rising t order.
        /// </summary>
        public float t;
        public Dictionary<string, object> table;

    }

	public class TextBox : MonoBehaviour, UiScreen {

		public int dialogBoxBorderSizeInPx = 5;
		private GameObject dialogBoxUiContainer;
		private SimpleUiFactory uiFactory;
        private SimpleUiScreen ui;

		/// <summary>
		/// The key's share of the row width; 0.4 gives the key 0.4 and the value 0.6.
		/// </summary>
		public float ratioKeyValue = 0.4f;
		public Color tableCaptionBgColor = Color.blue;

        private float abc = 1;


		public static void showTextBox(TextBox box, GameObject targetToFollow) {

			GameObject an = box.gameObject;

			// Removing the components first gives each call a fresh placer and screen.
			an.aEx_RemoveComponent<WorldSpaceUiPlacer>(false);
			an.aEx_RemoveComponent<SimpleUiScreen>(false);

			an.aEx_GetOrAddComponent<WorldSpaceUiPlacer>().targetToFollow = targetToFollow;

			var sui = an.aEx_GetOrAddComponent<SimpleUiScreen>();
			sui.show(box);
			sui.getCurrentUi().aEx_GetOrAddComponent<FadeInViaAlpha>();
		}

        private GoTweenFlow flow;

        public void setContent(InfoTextTables content)
        {
            // An iteration count of -1 makes the flow repeat.
            flow = new GoTweenFlow(new GoTweenCollectionConfig().setIterations(-1).setId(1));
            float lastT = 0;
            foreach (var table in content.entries)
            {
                float t = table.t;
                // For t values of 0, 2000 and 5000, the tweens start at 0, 2 and 5 and last about
                // 0, 2 and 3.
                flow.insert(t/1000f, newTween(lastT, table));
                lastT = t;
            }
           
        }


        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {

			this.uiFactory = f;
            this.ui = ui;
            dialogBoxUiContainer = f.newDefaultDialogBox(target, dialogBoxBorderSizeInPx);

            // disable scrollable as we want it to still exploring on top of the mainscreen
            dialogBoxUiContainer.GetComponentInChildren<ScrollRect>().setEnabled(false);
        }

        public void Start() {
            flow.play();
        }
        public void OnDestroy() {
            flow.destroy();
        }

        GoTween newTween(float oldT, Table table)
        {
            // Only onBegin matters here: it shows the table when the tween starts.
            GoTweenConfig TravelTimeCtr = new GoTweenConfig().floatProp("abc", 1, false).onBegin((AbstractGoTween p1) =>
            {
                showTable(table);
            });

            float duration = (table.t-oldT) / 1000f;
            // Equal t values, or a t below the previous one, would give a zero or negative
            // duration, so the duration is clamped to the smallest positive float.
            if (duration < float.Epsilon)
                duration = float.Epsilon;

            return new GoTween(this, duration, TravelTimeCtr);
            
        }

		public bool showTable(Table t) {
			// Returns false until createUi has built the dialog.
			if (dialogBoxUiContainer != null) {
				var tableToShow = t.table;

				//remove old content
				dialogBoxUiContainer.aEx_destroyAllChildren(false);


				//info table caption
				var caption = addLine(uiFactory, dialogBoxUiContainer, tableToShow.First());
				//color
				caption.aEx_GetOrAddComponent<Image>().color = tableCaptionBgColor;

				//the rest
				foreach (var p in tableToShow.Skip(1)) {
					addLine(uiFactory, dialogBoxUiContainer, p);
				}

				// reposition close button to last row
				dialogBoxUiContainer.aEx_addChild(uiFactory.newCloseButton(ui, "Close"), false);

				// reposition image plane
				base.gameObject.aEx_RemoveComponent<WorldSpaceUiPlacer>(false);
				base.gameObject.aEx_GetOrAddComponent<WorldSpaceUiPlacer>();

				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds the line.
		/// </summary>
		/// <returns>The line.</returns>
		/// <param name="f">f.</param>
		/// <param name="dialog">Dialog.</param>
		/// <param name="e">KeyValuePair</param>
		private GameObject addLine(SimpleUiFactory f, GameObject dialog, KeyValuePair<String, object> e) {

			var horiContainer = dialog.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter),false);

			var left = horiContainer.aEx_addChild(f.newTextCaption(e.Key, -1, TextAnchor.MiddleLeft, ratioKeyValue), false);
			// Concatenating with "" turns a null value into empty text.
			var right = horiContainer.aEx_addChild(f.newTextCaption("" + e.Value, -1, TextAnchor.MiddleLeft, 1f - ratioKeyValue),false);

			return horiContainer;
		}

	}
}
