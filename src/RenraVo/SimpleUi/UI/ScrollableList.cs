/*
 * Once, in Start, instantiates itemCount copies of a prefab as a grid with columnCount columns.
 * Each cell keeps the prefab's aspect ratio, and the container is resized to the height of all the
 * rows.
 */
using System;
using UnityEngine;

namespace RenraVo.SimpleUi.UI
{
    [System.Obsolete("Use ListUiFactoryV2 instead", true)]
    public class ScrollableList : MonoBehaviour {

		public GameObject itemPrefab;
		public int itemCount; // total number of items in the dataset
		public int columnCount; // number of columns in the grid

	    private void Start() {
            RectTransform itemTransform = this.itemPrefab.GetComponent<RectTransform>();
            RectTransform containerTransform = gameObject.GetComponent<RectTransform>();

			// Example: a 400-wide container with 4 columns gives cells 100 wide. A 200x50 prefab
			// is scaled by 0.5 to 25 high, and 10 items need 3 rows, so the container is 75 high.
			float width = containerTransform.rect.width / this.columnCount;
			float ratio = width / itemTransform.rect.width;
			float height = itemTransform.rect.height * ratio;
			int rowCount = this.itemCount / this.columnCount;
            if (this.itemCount % this.columnCount > 0) {
                ++rowCount;
            }

		    float scrollHeight = height * rowCount;
            // The offsets are symmetric, so the container's height becomes scrollHeight around its
            // anchor.
            containerTransform.offsetMin = new Vector2(containerTransform.offsetMin.x, -scrollHeight / 2);
            containerTransform.offsetMax = new Vector2(containerTransform.offsetMax.x, scrollHeight / 2);

			int j = 0;
			for (int i = 0; i < this.itemCount; ++i) {
			    // The row counter starts at 1 for the first item, so each item's lower edge is one
			    // row height below its row's top.
			    if (i % this.columnCount == 0) {
			        ++j;
			    }			    
			    GameObject newItem = UnityEngine.Object.Instantiate(this.itemPrefab);
                newItem.name = gameObject.name + " item at (" + i + "," + j + ")";
			    newItem.transform.parent = gameObject.transform;

			    RectTransform transform = newItem.GetComponent<RectTransform>();			    
				float x = -containerTransform.rect.width / 2 + width * (i % this.columnCount);
				float y = containerTransform.rect.height / 2 - height * j;
				transform.offsetMin = new Vector2(x, y);
				x = transform.offsetMin.x + width;
				y = transform.offsetMin.y + height;
				transform.offsetMax = new Vector2(x, y);				
			}
		}
	}
}
