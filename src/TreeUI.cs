/*
 * Test screen that shows a two-level slide tree. It builds ten floorplan slides, each with ten 360
 * child slides, in a new container, then adds one collapsible panel per floorplan slide and one
 * indented icon-and-name row per child.
 */
using CaldaDor;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.UI;

public class TreeUI : UiScreen {
	public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
		var vertical = f.newDefaultVerticalContainer(target);

		vertical.aEx_addChild(f.newActionbar(ui, "Tree UI Test"));

		var verticalTree = vertical.aEx_addChild(f.newVerticalPanel(24f, 8));

		var sc = new SlideContainer();
		for (int i = 0; i < 10; i++) {
			var fpSlide = new Slide(sc);
			fpSlide.setDefaultFloorplanSlideAttributes();
			// A new list, so each floorplan slide holds only the ten children added below.
			fpSlide.slideNodes = new System.Collections.Generic.List<Slide>();
			for (int j = 0; j < 10; j++) {
				var sNode = new Slide(sc);
				sNode.setDefault360SlideAttributes();
				sNode.slideName = "Slide " + j;
				fpSlide.slideNodes.Add(sNode);
			}
			sc.addSlide(fpSlide);
		}

		// Slides are read back from the container, so panels follow the container's order.
		for (int i = 0; i < sc.slides.Count; i++) {
			var collapsePanel = f.newVerticalCollapsePanel("Fp slide " + i
				, -1f
				, 8
				, 0.06f
				, "CaldaDor/Icons/white/ic_tree_ui_sheet_arrow"
				, false);
			setupPaddingAndSpacing(collapsePanel);
			var tem = verticalTree.aEx_addChild(collapsePanel);

			for (int j = 0; j < sc.slides[i].slideNodes.Count; j++) {
				var horizontalTree = f.newHorizontalPanel(TextAnchor.MiddleCenter);
				// The 0.05 placeholder indents each child row under its panel header.
				horizontalTree.aEx_addChild(f.newPlaceholder(0.05f));
				horizontalTree.aEx_addChild(f.newTextWithImage(
						"CaldaDor/Icons/white/ic_tree_ui_scene",
						sc.slides[i].slideNodes[j].slideName,
						0.06f,
						TextAnchor.MiddleLeft,
						8,
						16));

				tem.aEx_addChild(horizontalTree);
			}
		}
	}

	/// <summary>
	/// Spacing of -16 makes consecutive rows overlap by 16 units; padding is 16 on the sides and 8
	/// above and below.
	/// </summary>
	static void setupPaddingAndSpacing(GameObject collapsePanel) {
		var vlg = collapsePanel.aEx_GetOrAddComponent<VerticalLayoutGroup>();
		vlg.spacing = -16f;
		vlg.padding.left = 16;
		vlg.padding.right = 16;
		vlg.padding.top = 8;
		vlg.padding.bottom = 8;
	}
}
