/*
 * First screen of the test: the user edits a comma-separated gesture order, and Next parses it
 * into ids and starts ModelController's session. The field's validator accepts only text with
 * exactly six comma-separated parts. Next goes on only if the ui's saveScreen call returns true.
 */
using System;
using System.Linq;
using RenraVo.SimpleUi;
using UnityEngine;
using Toast = SimpleUi.UI.Toast;

namespace ObteTia.TouchGestures.TestUi
{
    public class TouchGestureTestsStartUi : MonoBehaviour, UiScreen
    {
        string orderText = "1,2,3,4,5,6";

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var panel = f.newDefaultVerticalContainer(target, f.defaultSpacing);
            var res = @panel;

            res.aEx_addChild(
                f.newTextCaption("Order of the 6 gestures:"),
                false
            );

            res.aEx_addChild(f.newInputField(
                "Order",
                1,
                orderText,
                text =>
                {
                    // Six parts means five commas; text such as "1,2,3" is rejected with a toast
                    // and the previous order is kept.
                    if (text.Split(",").Count() == 6)
                    {
                        orderText = text;
                        return true;
                    }
                    else
                    {
                        Toast.show("Error: gesture count was not 6");
                        return false;
                    }
                }, null)
                , false
            );
            
            res.aEx_addChild(
                        f.newButton("Next", a =>
                        {
                            if (ui.saveScreen())
                            {
                                // Each part goes through int.Parse, so spaces around a number are
                                // accepted but any part that is not an integer throws.
                                var gestureIds = orderText.Split(",").Map(int.Parse);
                                ModelController.instance(true).initWithGestures(gestureIds, ui);
                            }
                        }),
                        false
                    );
        }
    }
}
