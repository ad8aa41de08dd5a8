/*
 * Opens the tree of slides built by the TreeUITest component and checks its texts before and after
 * a click folds one branch.
 */
using System.Linq;
using UnityEngine;
using UnityStub;
using Xunit;

namespace Model;

public class TreeUITests : AppTest
{
    static string[] Texts() => UiTree.List().Select(UiTree.Describe).ToArray();

    [Fact]
    public void TheTreeOfSlidesShowsAndAClickFoldsABranch()
    {
        new GameObject("TreeUITest").AddComponent<TreeUITest>();
        Frames(10);
        var texts = Texts();
        Assert.Equal(10, texts.Count(t => t.StartsWith("Fp slide ")));
        // Ten sheets, each with a Slide 3 row under it.
        Assert.Equal(10, texts.Count(t => t == "Slide 3"));

        Assert.True(Pointer.Click(UiTree.List().First(n => UiTree.Describe(n) == "Fp slide 0").GameObject));
        Frames(30);
        texts = Texts();
        Assert.Equal(10, texts.Count(t => t.StartsWith("Fp slide ")));
        // Folding one branch hides only its own Slide 3, so nine remain while all ten sheets stay.
        Assert.Equal(9, texts.Count(t => t == "Slide 3"));
        // the folded branch is the first: its sheet is followed at once by the next one
        Assert.Equal("Fp slide 1", texts[System.Array.IndexOf(texts, "Fp slide 0") + 1]);
    }
}
