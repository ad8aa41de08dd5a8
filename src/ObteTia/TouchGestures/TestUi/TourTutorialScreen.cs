/*
 * Builds a tutorial in steps through a SimpleUi factory. When ModelController reports 5 remaining
 * gestures, an intro page leads through its button to a second page and then to the gesture page.
 * Otherwise the gesture page is shown directly. That page shows the running gesture number, plus
 * German instructions and an image chosen by currentGesture. Its Start button runs the callback
 * passed to the constructor.
 */
using UnityEngine;

namespace ObteTia.TouchGestures.TestUi {
  public class TourTutorialScreen : UiScreen {
    /// <summary>
    /// Height used for every tutorial image built here.
    /// </summary>
    private const float imgHeight = 400;
    /// <summary>
    /// Invoked only by the Start button of the gesture page.
    /// </summary>
    private System.Action onUserFinishedTutorial;

    public TourTutorialScreen(System.Action onUserFinishedTutorial) {
      this.onUserFinishedTutorial = onUserFinishedTutorial;
    }

    public void createUi(RenraVo.SimpleUi.SimpleUiScreen ui, RenraVo.SimpleUi.SimpleUiFactory f, GameObject target) {
      var c = ModelController.instance(true);
      // Exactly 5 remaining gestures selects the intro path. Any other count goes straight to the
      // gesture page.
      if (c.getCountOfRemainingGestures() == 5) {
        // ReSharper disable once UnusedVariable
        var c2 = f.newDefaultVerticalContainer(target, f.defaultSpacing, f.defaultPadding)
          .aEx_addChild(f.newText("Du kannst das Objekt immer nach rechts, links, oben und unten ziehen, um es in diese Richtungen zu bewegen."))
          .aEx_addChild(f.newImage("IconsNora/0_ersterScreen", imgHeight: imgHeight))
          .aEx_addChild(f.newButton("Weiter", a => { ui.show(showSecondPardOfTutorial, false); }));
      }
      else {
        showThirdPartOfTutorialUi(ui, f, target);
      }
    }

    private void showSecondPardOfTutorial(RenraVo.SimpleUi.SimpleUiScreen ui, RenraVo.SimpleUi.SimpleUiFactory f, GameObject target) {
      // ReSharper disable once UnusedVariable
      var c2 = f.newDefaultVerticalContainer(target, f.defaultSpacing, f.defaultPadding)
        .aEx_addChild(f.newText("Für die Bewegung nach vorne und hinten kommen nun nacheinander 6 verschiedene Möglichkeiten."))
        .aEx_addChild(f.newButton("Weiter", a => { ui.show(showThirdPartOfTutorialUi, false); }));
    }

    private void showThirdPartOfTutorialUi(RenraVo.SimpleUi.SimpleUiScreen ui, RenraVo.SimpleUi.SimpleUiFactory f, GameObject target) {
      var c = ModelController.instance(true);

      var c2 = f.newDefaultVerticalContainer(target, f.defaultSpacing, f.defaultPadding);
      // The caption is 6 minus the remaining gestures, drawn at twice the caption font size. For
      // example, 5 remaining gives 1 and 0 remaining gives 6.
      c2.aEx_addChild(f.newTextCaption(string.Empty + (6 - c.getCountOfRemainingGestures()), f.defaultCaptionFontSize * 2));
      // Values 1 to 6 each pick a text and an image. Any other value logs an error and leaves only
      // the caption and the Start button.
      switch (c.currentGesture) {
        case 1:
          addTextAndImg(f, c2, "Bewege das Objekt nach vorne und hinten, indem du zwei Finger anstatt einem benutzt.", "IconsNora/1_zweiFinger");
          break;
        case 2:
          addTextAndImg(f, c2, "Bewege das Objekt nach vorne und hinten, indem du zwei Finger zueinander hin oder voneinander weg bewegst.", "IconsNora/2_Pinch");
          break;
        case 3:
          addTextAndImg(f, c2, "Bewege das Objekt nach vorne und hinten, indem du es kurz gedrückt hältst und dann verschiebst.", "IconsNora/3_LongPressDrag");
          break;
        case 4:
          addTextAndImg(f, c2, "Bewege das Objekt nach vorne und hinten, indem du es mit einem Finger verschiebst und währenddessen einen zweiten Finger gedrückt hältst.", "IconsNora/4_DragUndEckeHalten");
          break;
        case 5:
          addTextAndImg(f, c2, "Die Bewegung in alle Richtungen funktioniert durch einfaches Verschieben und unten gibt es drei Buttons, mit denen du die Ache auswählst, auf der du das Objekt verschieben möchtest.", "IconsNora/5_DragMitButtons");
          break;
        case 6:
          addTextAndImg(f, c2, "Bewege das Objekt nach vorne und hinten, indem du deinen Finger in eine diagonale Richtung bewegst.", "IconsNora/6_diagonalerDrag");
          break;
        default:
          Debug.LogError("c.currentMode=" + c.currentGesture);
          break;
      }
      // The Start button is added last, below the gesture content.
      c2.aEx_addChild(f.newButton("Start", a => { onUserFinishedTutorial(); }));
    }

    /// <summary>
    /// Appends the text and then the image at imgHeight, in that order.
    /// </summary>
    private static void addTextAndImg(RenraVo.SimpleUi.SimpleUiFactory f, GameObject parentGo, string text, string imgPath) {
      parentGo.aEx_addChild(f.newText(text)).aEx_addChild(f.newImage(imgPath, imgHeight: imgHeight));
    }
  }
}
