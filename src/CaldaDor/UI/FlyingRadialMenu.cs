/*
 * Builds a world-space radial menu of icon buttons for the holo player, picking which buttons to
 * add from device capabilities and project content. createUi puts every button on one transparent
 * panel and only then attaches a RadialLayoutGroup to arrange them; the exit button is pinned to
 * the centre instead. On head-mounted displays a slide-list button builds a sphere of 3D slide
 * thumbnails through createSphereUiForSlide, queued in slide order with a close icon last, and
 * hands the queue to SphereUi. Choosing a thumbnail or the close icon hides the sphere and
 * destroys its children, so each opening rebuilds it.
 */
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Controls;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using ZentaFen;
using ZentaFen.Controller;
using CaldaDor;
using CyneZo;
using UnityEngine;
using CaldaDor.Controller;
using CaldaDor.DataModel;

namespace CaldaDor.UI
{
	/*
	Radial menu that opens around a central point.
	*/

	class FlyingRadialMenu : ScriptableObject, UiScreen
	{
		/// <summary>
		/// Assigned at the end of createUi to the layout component on the button panel; null until
		/// the menu has been built.
		/// </summary>
		public RadialLayoutGroup radialLayoutController;
		/// <summary>
		/// Used both for the 3D icons and for their animation wrappers, so slide thumbnails and the
		/// close icon come out the same size.
		/// </summary>
		private const float _3dIconScale = 4;
		private float iconHeight = 90;

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			ui.lastScreenCanBeClosed = false;

			// Transparent panel that holds every menu button; its children are what the radial
			// layout arranges.
			GameObject ui1 = target.aEx_addChild(f.newFillParentPanel(Color.clear));

			// The sensor and stereo toggles are offered only when a gyroscope is present and the
			// main camera is not an external one.
			if (VRHelper.supportsGyroscope && !VRHelper.IsExternalMainCam)
			{
				// The switch callback stores the new state, then returns the stored value, so the
				// icon shows what the global instance actually holds.
				ui1.aEx_addChild(f.newImageSwitch("CaldaDor/Icons/direction38", Holobuilder.instance.useSensors, iconHeight, (bool useSensors) => {
					Holobuilder.instance.useSensors = useSensors;
					AnalyticsHelper.TrackScreenEvent("RadialMenu", "use sensors", "");
					return Holobuilder.instance.useSensors;
				}));

				ui1.aEx_addChild(f.newImageSwitch("CaldaDor/Icons/ic_mono_stereo", Holobuilder.instance.stereoMode, iconHeight, (bool enableStereoMode) => {
					Holobuilder.instance.stereoMode = enableStereoMode;
					AnalyticsHelper.TrackScreenEvent("RadialMenu", "stereo mode", "");
					return Holobuilder.instance.stereoMode;
				}));
			}
			 //floorplan
			if (!Holobuilder.instance.getHoloProject().getFloorplanSlides().isNullOrEmpty() && Holobuilder.instance.getHoloProject().getFloorplanSlides().Count > 0)
			{
				ui1.aEx_addChild(f.newImage("RenraVo/SimpleUi/Icons/white/25613", 1, (GameObject a) => {
					ALFloorplanViewer floorplan = Holobuilder.instance.gameObject.aEx_GetOrAddChild("Floorplan").aEx_GetOrAddComponent<ALFloorplanViewer>();
					floorplan.setEnabled(true);
				}, iconHeight));
			}
			if (Holobuilder.instance.slideContainer.holoHasMoreThenOneSlide())
			{
				ui1.aEx_addChild(f.newImage("RenraVo/SimpleUi/Icons/white/back", 1, (GameObject a) => {
					AnalyticsHelper.TrackScreenEvent("RadialMenu", "previous slide", "");

					Holobuilder.instance.switchToPreviousSlide();
				}, iconHeight));



				if (VRHelper.IsHmd())
				{
					ui1.aEx_addChild(f.newImage("RenraVo/SimpleUi/Icons/white/menu33", 1, (GameObject a) =>
					{
						AnalyticsHelper.TrackScreenEvent("RadialMenu", "SlideList Menu", "");
						GameObject sphereUiObj = Holobuilder.instance.gameObject.aEx_GetOrAddChild("SphereSlideListMenuUi");
						sphereUiObj.aEx_SetActive(true);
						sphereUiObj.aEx_GetOrAddComponent<StayAtCamera>();

						Queue<GameObject> toBePlacedOnSphere = new Queue<GameObject>();

						List<Slide> slides = Holobuilder.instance.getHoloProject().slides;
						foreach (Slide s in slides)
						{
							// Each wrapper is enqueued at once, before its thumbnail has loaded,
							// so positions on the sphere follow the order of the project's slides.
							toBePlacedOnSphere.Enqueue(createSphereUiForSlide(f, toBePlacedOnSphere, (GameObject obj) =>
							{
								sphereUiObj.SetActive(false);
								sphereUiObj.aEx_destroyAllChildren();
							}, s));
						}

						GameObject closeButtonContainer = new GameObject("CloseButton");
						GameObject closeButton = f.createIconIn3dSpace("RenraVo/SimpleUi/Icons/white/25364", (GameObject obj) =>
						{
							sphereUiObj.SetActive(false);
							sphereUiObj.aEx_destroyAllChildren();
						}, _3dIconScale);
						closeButtonContainer.aEx_addChild(SpherePlacingLogic.wrapWithAnimation(closeButton, scale: _3dIconScale));
						// Enqueued after all slides, so the close icon is the last item placed on
						// the sphere.
						toBePlacedOnSphere.Enqueue(closeButtonContainer);

						SphereUi sphereUi = sphereUiObj.aEx_GetOrAddComponent<SphereUi>();
						sphereUi.createSphereUi(toBePlacedOnSphere);

					}, iconHeight));
				}

				ui1.aEx_addChild(f.newImage("RenraVo/SimpleUi/Icons/white/next", 1, (GameObject a) => {
					AnalyticsHelper.TrackScreenEvent("RadialMenu", "next slide", "");

					Holobuilder.instance.switchToNextSlide();
				}, iconHeight));
			}

			if (!VRHelper.IsHmd())
				{
				//share button
				ui1.aEx_addChild(f.newImage("RenraVo/SimpleUi/Icons/white/toolbar/social24", 0.1f, (GameObject a) => {
					ShareHelper.shareUrl(Holobuilder.instance.project.getShareUrlForHolo(), "HoloBuilder.com - " + Holobuilder.instance.project.name, "Share..");
				}, iconHeight));
				}

			if (VRHelper.IsHmd())
			{
				//close 3D mode button
				GameObject exitButton = ui1.aEx_addChild(f.newImage("RenraVo/SimpleUi/Icons/white/exit22", 1, (GameObject a) => {
					Debug.Log("exit clicked");
					Holobuilder.instance.closeHolo();
					AnalyticsHelper.TrackScreenEvent("RadialMenu", "close holo", "");
				}, iconHeight));
				// Takes the exit button out of the ring and places it in the middle of the menu.
				RadialLayoutGroup.placeInCenter(exitButton);
			}
			// Attached only after every button has been added, so the layout includes all of them.
			radialLayoutController = ui1.aEx_GetOrAddComponent<RadialLayoutGroup>();

			target.aEx_setImageShader("UI/DefaultToTop");
			f.placeScreenInWorldSpace(target);
		}

		private static GameObject createSphereUiForSlide(SimpleUiFactory f, Queue<GameObject> toBePlacedOnSphere, UnityEngine.Events.UnityAction<GameObject> closeSphereUiCommand, Slide slide)
		{
			// Returned while still empty; the thumbnail icon is added later when the thumbnail
			// load calls back, so the caller can queue and place the wrapper right away.
			GameObject wrapper = new GameObject("SlideWrapper " + slide.slideName);
			Holobuilder.instance.loadThumnailForSlide(slide, (FileX thumb) => {
				string path = thumb.path;
				GameObject icon = f.createIconIn3dSpace(path, (GameObject iconButton) =>
				{
					// Switches to the slide first, then runs the close command, which hides the
					// sphere and destroys its children.
					Holobuilder.instance.switchToSlideX(slide);
					closeSphereUiCommand(iconButton);
				}, _3dIconScale);
				wrapper.aEx_addChild(SpherePlacingLogic.wrapWithAnimation(icon, scale: _3dIconScale));
			});
			return wrapper;
		}
	}
}
