using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Repairs projects from older editors whose floorplan slides hold nested slide trees, flattening
/// them back to one level.
/// </summary>
internal static class ModelFixes {

    internal static bool fixTimetravelNestedChildrenBug(this SlideContainer slideContainer) {
        var changesHappened = false;
        if (slideContainer.slides.isNullOrEmpty() == false) {
            foreach (var slide in slideContainer.slides) {
                if (slide.isFloorplanSlide() && slide.slideNodes.isNullOrEmpty() == false) {
                    foreach (var pos in slide.slideNodes) {
                        // Only floorplan slides are repaired, other slides with slideNodes are
                        // left as they are.
                        changesHappened |= fixTimetravelNestedChildrenBug(pos);
                    }
                }
            }
        }
        return changesHappened;
    }

    /// <summary>
    /// This was a bug from a early time travel editor version that was not sorting the child nodes of floorplans correctly so they lost end result,
    /// e.g. a hotspot is hidden on first slide and then enabled again on second slide so it can be seen as end result.
    /// </summary>
    private static bool fixTimetravelNestedChildrenBug(Slide floorplanSlide) {
        if (floorplanSlide.slideNodes.isNullOrEmpty()) {
            return false;
        }
        var changesHappened     = false;
        // A HashSet keeps a slide that is reachable twice from ending up twice in the flattened
        // list.
        var childrenAsDecendent = new HashSet<Slide>();
        foreach (var child in floorplanSlide.slideNodes) {
            child.collectAllChildren(childrenAsDecendent);
            // Only a child that has its own children counts as a change, so an already flat
            // floorplan is left untouched.
            changesHappened |= child.slideNodes.isNullOrEmpty() == false;
        }
        if (changesHappened) {
            // Ordering by timestamp, oldest first, rebuilds the sequence in which the slides were
            // made.
            var sortedByOldestFirst = childrenAsDecendent.OrderBy<Slide, DateTime>(HoloModelExtensions.getTimeStampUtc);

            // The nested lists are cleared before reassigning, otherwise each slide would still
            // carry its old subtree after flattening.
            sortedByOldestFirst.ForEach(s => s.slideNodes = null);
            // The query is lazy, so ToList evaluates it again here; the slides are the same, with
            // their slideNodes already cleared.
            floorplanSlide.slideNodes = sortedByOldestFirst.ToList();
        }
        return changesHappened;
    }

}
