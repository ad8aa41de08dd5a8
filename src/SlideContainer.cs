/*
 * Holds a project's slide list with its settings, premium options and creation date, and carries
 * values from older serialized project formats into the current model. Assigning the slide list
 * walks every slide and its nested slide nodes, pointing each at this container and moving any old
 * floorplan position onto the slide. The write-only legacy properties either forward into current
 * fields or queue actions in a static queue, which execOpenConversionTasks drains once a Project
 * exists. Because that queue is static, tasks queued while parsing one model are applied to
 * whichever project is passed in next.
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using CaldaDor.DataModel;
using UnityEngine;

[Serializable]
public class SlideContainer {

    [Obsolete("not needed, because we broadcast events", false)] public bool hasLocalChanges;
    [Obsolete("to get notified when the slide container values or project values are modified use Project.EVENT_UPDATE instead")]
    public const string EVENT_WAS_SAVED_TO_JSON                         = "SlideContainer saved to json";
    [Obsolete("not yet broadcasted anywhere, use Project.EVENT_UPDATE for now to get notified for changes on either the SlideContainer or the Project", true)]
    public const string EVENT_UPDATE                                    = "Update SlideContainer";
    public const string SLIDE_JSON_FILE                                 = "slides.json";
    public const string BASE_JSON_FILE                                  = "slides.baseversion.json";

    public long          containerCreationDate;
    public Settings      settings;
    public Premium       premium;
    public string        containerFileName;

    [Obsolete("Use Project.paid, this is only for old projects", true)]
    public bool          paid;

    [Obsolete("ask the osc api directly if the device is currently connected to a 360 cam", false)]
    [NonSerializedAttribute] public bool usingCam360   = true;

    [Obsolete("do not use, floorplans are from v2.4 on normal slides and this field is only used to convert old projects")]
    public Floorplan     floorplan;
    private List<Slide> _slides;

    public SlideContainer() { }

    public override string ToString() {
        return "SlideContainer createdAt=" + containerCreationDate;
    }

    /// <summary>
    /// Adding to the returned list does not go through this setter, so slides added that way get no
    /// parent assigned here.
    /// </summary>
    public List<Slide> slides {
        get { return _slides; }
        set {
            _slides = value;
            assignParentToEachSlide(_slides);
        }
    }
    /// <summary>
    /// Each slide needs to point to its container as its parent. Needs to be called to parse the old project format.
    /// </summary>
    private bool assignParentToEachSlide(List<Slide> slides) {
        // Returns false only for a null or empty list; the recursive calls ignore this result.
        if (slides.isNullOrEmpty()) {
            return false;
        }
        foreach (var slide in slides) {
            if (slide == null) {
                Debug.LogError("found a null slide in assignParentToEachSlide. this slide will be skip");
                continue;
            }
            // The parent has to be set before applyValueFromOldModelIfNeeded runs, because that
            // method reads slide.parent.floorplan.
            slide.parent = this;
            applyValueFromOldModelIfNeeded(slide);
            // Recursion means floorplan child slides also point to this container rather than to
            // the floorplan slide that holds them.
            if (slide.slideNodes.isNullOrEmpty() == false) {
                assignParentToEachSlide(slide.slideNodes);
            }
        }
        return true;
    }

    [Obsolete("Only used for parsing old project models")]
    private static void applyValueFromOldModelIfNeeded(Slide slide) {
        if (slide.parent_floorplan_pos_temp != null) {
            // The try block only logs when the old container-level floorplan already has an item
            // for this slide; the position is applied afterwards either way, even if this lookup
            // throws.
            try {
                var wasNotNull = slide.parent.floorplan != null && slide.parent.floorplan.getFloorplanItemOfSlide(slide.sId) != null;
                if (wasNotNull) {
                    var fpItem = slide.parent.floorplan.getFloorplanItemOfSlide(slide.sId);
                    Debug.LogError("applyValueFromOldModelIfNeeded: slide.parent.floorplan.getFloorplanItemOfSlide(slide.sId=" + slide.sId +") was not null, fpItem.GetPosition()=" + fpItem.GetPosition());
                }
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
            slide.setPositionOnFp(slide.parent_floorplan_pos_temp);
        }
    }

    public bool hasAnimations() {
        // Any exception, such as a null slide list, is logged and the method then reports true.
        try {
            foreach (var slide in slides) {
                if (slide.hasAnimations()) {
                    return true;
                }
            }
            return false;
        }
        catch (Exception e) { Debug.LogException(e); }
        return true;
    }

    internal bool hasOnlineFloorplan() {
        return floorplan != null && floorplan.url != null;
    }

#region only for old Models we need to be still able to parse

    [Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
    public long startDate { set { this.setContainerCreationDate(new DateTime().AddTicks(value)); } }
    [Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
    public string id { set { this.setSlideContainerFileName(value); } }
    [Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
    public List<Slide> hotspots { set { this.setSlides(value); } }
    [Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
    public FileX pathToFloorplanImg { set { this.setPathToFloorplanImg(value); } }

    /// <summary>
    /// stores tasks to be invoked after a project is created from this model
    /// </summary>
    static Queue<Action<Project>> conversionTaskList = new Queue<Action<Project>>();
    /// <summary>
    /// Executes any remaining tasks that needed a created project to work including converting the flat Data Model to the Project Data model
    /// </summary>
    /// <param name="proj"></param>
    public static void execOpenConversionTasks(Project proj) {
        // Tasks run first in, first out, so if a legacy property is set twice the later value
        // wins. Each task is dequeued before it runs, so if one throws, the tasks behind it stay
        // queued for the next call.
        while (conversionTaskList.Count > 0) {
            var task = conversionTaskList.Dequeue();
            task(proj);
        }
    }
    [Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
    public string name { set { conversionTaskList.Enqueue((proj) => proj.name = value); } }
    [Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
    public long uploadedHoloId { set { conversionTaskList.Enqueue((proj) => proj.id = ""+(value <= 0 ? -1 : value) ); } }
    [Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
    public HoloStatus status { set { conversionTaskList.Enqueue((proj) => proj.status = value); } }

    [Obsolete("Only for serialization of old models, use uploadedHoloId now!", true)]
    public Project createdHolo {set {
            if (value != null) {
                // long.Parse throws on an id that is not a whole number; a parsed id goes through
                // the uploadedHoloId setter, so 0 still ends up as "-1".
                uploadedHoloId = long.Parse(value.id);
            }
    }}
#endregion
}
