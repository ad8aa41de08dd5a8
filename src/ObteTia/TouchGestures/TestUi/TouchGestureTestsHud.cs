/*
 * Builds the HUD shown during a gesture test. It has a top panel with the step text and an undo
 * icon, and for gesture 5 a bottom row with the axis image and X, Y and Z buttons. It hands its
 * text component to ModelController, which writes each step's instruction into it, and every
 * button calls straight back into that controller.
 */
using ObteTia.TouchGestures;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Commands;
using UnityEngine;
using UnityEngine.UI;

namespace ObteTia.TouchGestures.TestUi
{
    public class TouchGestureTestsHud : UiScreen
    {
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var controller = ModelController.instance(true);
            var parent = target;
            var panel = parent.aEx_addChild(f.newHorizontalPanel());

            // These are fields of the factory object, so they stay set for anything it builds
            // after this.
            f.colorTextPrimary = Color.gray;
            f.colorTextSecondary = Color.gray;
            // This placeholder caption is overwritten by step text whenever ModelController writes
            // to the registered component.
            var text = panel.aEx_addChild(f.newTextCaption("ObenLinksVorne"));
            controller.setCurrentTaskTextComp(text.GetComponentInChildren<Text>());

            // The undo icon puts the cube back at the current step's start without changing the
            // step or its running timer.
            panel.aEx_addChild(
                f.newIcon("RenraVo/SimpleUi/Icons/white/toolbar/ic_undo_white_48dp",
                    a => controller.resetToCurrentStartPos(), true),
                false
            );

            // Only mode 5 adds OneFingerDragOnXYZ, whose movement axis these buttons switch.
            if (controller.currentGesture == 5)
            {
                var push = target.aEx_addChild(f.newHorizontalPanel());
                f.initTransformStretchBottom(push);
                push.aEx_addChild(
                    f.newImage(TestGesturesIcons.AchsenDiagrammFürDieButtons),
                    false
                );
                push.aEx_addChild(
                    f.newButton("X", a => controller.lockTransitionToX()),
                    false
                );
                push.aEx_addChild(
                    f.newButton("Y", a => controller.lockTransitionToY()),
                    false
                );
                push.aEx_addChild(
                    f.newButton("Z", a => controller.lockTransitionToZ()),
                    false
                );
            }
        }
    }
}
