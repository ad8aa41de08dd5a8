/*
 * Performs a three-way merge of a project and its slide container. Each local value is compared
 * with a saved base snapshot and with the online copy, and the result is written into the local
 * objects. Base snapshots are kept as two JSON files in a baseVersion folder of the project and
 * are loaded back for the next merge. The typed merge overloads walk Project, SlideContainer,
 * Slide, Node and their parts in turn: each opens with preMergeStep, decides single values through
 * checkAutomergeAttribute and mergeAttribute, and decides id-keyed lists through mergeLists,
 * recursing into elements found on all sides. Changes are reported to the MergeManager through
 * signalMerge, and cases that cannot be decided become registered conflicts whose useOnlineVersion
 * action applies the online value. Slide order is rebuilt by createOrder and shared through
 * MergeManager.SlideContainerOrder and m.CurrentOrder, which must be set before slides are added
 * or moved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaDor.Controller;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using CaldaDor.DataModel;

namespace CaldaDor.DataModel
{
    /// <summary>
    /// Holds only static methods. Merge state lives in the MergeManager passed to each call, plus
    /// the static slide order kept on MergeManager.SlideContainerOrder.
    /// </summary>
    public static class MergeExtensions
    {
        #region Serialize and Deserialize file with BaseVersion of SlideContainer

        /// <summary>
        /// Returns the file for the saved project snapshot inside the project's baseVersion folder.
        /// The folder is created on first use, so the save below can write into it.
        /// </summary>
        public static FileX getBaseVersionOfProjectJsonFile(this Project self)
        {
            FileX dir = new FileX(self.getProjectFolder(), "baseVersion", true).createDirIfNeeded();
            return new FileX(dir, "project_baseVersion.json", true);
        }

        /// <summary>
        /// Uses the same folder as the project snapshot; the container snapshot sits next to it
        /// under its own file name, so both halves of the base are kept together.
        /// </summary>
        public static FileX getBaseVersionOfSlideContainerJsonFile(this Project self)
        {
            FileX dir = new FileX(self.getProjectFolder(), "baseVersion", true).createDirIfNeeded();
            return new FileX(dir, "slides.baseversion.json", true);
        }

        /// <summary>
        /// Reads back the container written by saveAsBaseVersionToJsonFile, through the same path
        /// getter, so saving and loading always agree on the file.
        /// </summary>
        public static SlideContainer loadBaseVersionOfSlideContainerFromJsonFile(this Project self)
        {

            FileX file = self.getBaseVersionOfSlideContainerJsonFile();
            SlideContainer returnValueObject = file.loadJsonFile<SlideContainer>();
            return returnValueObject;
        }

        /// <summary>
        /// Reads back the project half of the snapshot; it pairs with the container loader above.
        /// </summary>
        public static Project loadBaseVersionOfProjectFromJsonFile(this Project self)
        {
            FileX file = self.getBaseVersionOfProjectJsonFile();
            Project returnValueObject = file.loadJsonFile<Project>();
            return returnValueObject;
        }

        /// <summary>
        /// Writes the project and the given container as the new base snapshot. The &amp;&amp;
        /// short-circuits: if the project file cannot be written, the container file is left
        /// untouched and false is returned, so the caller gets one success flag for both files.
        /// </summary>
        public static bool saveAsBaseVersionToJsonFile(this Project self, SlideContainer slideContainer)
        {
            Debug.Log("Updating base version of " + self);
            return IO.saveToJsonFile(self, self.getBaseVersionOfProjectJsonFile()) &&
                IO.saveToJsonFile(slideContainer, self.getBaseVersionOfSlideContainerJsonFile());
        }


        #endregion


        #region Slide specific methods and extensions

        

        /// <summary>
        /// Removes a slide and, when it is a sheet with child slides, re-adds each child to the
        /// container using MergeManager.SlideContainerOrder, so children of a removed sheet stay in
        /// the project at the top level. That static order has to be set before this runs, which
        /// the SlideContainer merge does before any list merging. The returned value is the result
        /// of removeSlideFromHolo.
        /// </summary>
        public static bool removeSlideFromHoloAndKeepChildren(this Slide slideToRemove)
        {
            var returnValue = slideToRemove.removeSlideFromHolo();
            if (slideToRemove.isFloorplanSlide() && !slideToRemove.slideNodes.isNullOrEmpty())
            {
                foreach (var sn in slideToRemove.slideNodes)
                {
                    slideToRemove.parent.addSlide(sn, MergeManager.SlideContainerOrder);
                }
            }
            return returnValue;
        }

        #endregion



        /// <summary>
        /// Makes a three-way decision for one value. Equal local and online values need nothing.
        /// With a base, whichever side still equals the base is the unchanged one, so the other
        /// side wins: local "A", base "A", online "B" gives onlineUsed, and local "C", base "A",
        /// online "B" gives conflict. Without a base, a missing local value takes the online one, a
        /// local value with no online value is kept, and two different values conflict.
        /// </summary>
        public static MergeRes checkAutomergeAttribute<T>(T localAttr, T baseVersion, T onlineVersion, Func<T, T, bool> areEqual)
        {
            // && binds tighter than ||, so this reads as (both null) or areEqual; in either case
            // the sides already agree.
            if (localAttr == null && onlineVersion == null || areEqual(localAttr, onlineVersion))
            {
                return MergeRes.noChange;
            }

            // With no common ancestor only presence decides. A local null takes online here;
            // online cannot also be null, because that case returned above.
            if (baseVersion == null)
            {
                if (localAttr == null)
                {
                    return MergeRes.onlineUsed;
                }
                if ((onlineVersion == null || areEqual(localAttr, onlineVersion)))
                {
                    return MergeRes.localUsed;
                }
            }
            else if (areEqual(baseVersion, localAttr))
            {
                return MergeRes.onlineUsed;
            }
            else if (areEqual(baseVersion, onlineVersion))
            {
                return MergeRes.localUsed;
            }

            return MergeRes.conflict;
        }

        /// <summary>
        /// Overload for IEquatable values. The default comparison treats two nulls as equal and a
        /// null against a value as different, and calls Equals only on a non-null left side.
        /// </summary>
        public static MergeRes checkAutomergeAttribute<T>(T localAttr, T baseVersion, T onlineVersion) where T : IEquatable<T>
        {
            return checkAutomergeAttribute<T>(localAttr, baseVersion, onlineVersion, (a, b) => (a == null) ? (b == null) : a.Equals(b));
        }

        /// <summary>
        /// Maps slides to their sId values in list order and skips null entries; createOrder uses
        /// it as its id function.
        /// </summary>
        public static List<long> getIDList(List<Slide> input)
        {
            var output = new List<long>();
            foreach (var slide in input)
            {
                if (slide != null)
                {
                    output.Add(slide.sId);
                }
            }
            return output;
        }

        /// <summary>
        /// Builds a merged order as id mapped to position 0, 1, 2 and so on. Base ids that neither
        /// side still has are dropped. Walking the three lists in parallel, each step places one id
        /// not placed yet: when local sits at the base id the online entry goes next, when online
        /// sits at it the local entry goes next, otherwise local goes next. Remaining local ids
        /// follow, then remaining online ids.
        /// </summary>
        public static Dictionary<X, int> createOrder<T,X>(List<T> localList, List<T> baseList, List<T> onlineList, Func<List<T>, List<X>> getIDArray) where X : IEquatable<X>
        {
            var result = new Dictionary<X, int>(); //First the local order is used, after that the base local list and last the order of the online list
            var base1 = getIDArray(baseList);
            var local = getIDArray(localList);
            var online = getIDArray(onlineList);
            // Intersect keeps base order and drops duplicates. Without this step, a base id
            // deleted on both sides would keep the base cursor on an id that neither list can
            // match.
            base1 = base1.Intersect(local.Union(online)).ToList();

            // Each cursor points at the first id of its list not yet placed; -1 means that list is
            // used up, which ends the three-way walk.
            int baseIndex = base1.FindIndex(x => !result.ContainsKey(x));
            int localIndex = local.FindIndex(x => !result.ContainsKey(x));
            int onlineIndex = online.FindIndex(x => !result.ContainsKey(x));
            // Example: base [1,2,3], local [1,3,4], online [2,1,3]. Step 1: local and base are at
            // 1 and online still holds 1, so online's 2 is placed. Step 2: the cursors are at 1,
            // 1, 1 and 1 is placed. Step 3: all are at 3 and 3 is placed. The base cursor is now
            // -1, and the local tail adds 4. The result is 2→0, 1→1, 3→2, 4→3, so the online move
            // and the local addition both survive.
            while (localIndex >= 0 && onlineIndex >= 0 && baseIndex >= 0)
            {
                if (local[localIndex].Equals(base1[baseIndex]))
                {
                    // If online still holds this base id, online's current entry is placed, so
                    // anything online moved or inserted ahead of it comes first. If online deleted
                    // the id, the local entry is placed.
                    if (online.Contains(base1[baseIndex]))
                    {
                        result.Add(online[onlineIndex], result.Count);
                    }
                    else
                    {
                        result.Add(local[localIndex], result.Count);
                    }
                }
                else if (online[onlineIndex].Equals(base1[baseIndex]))
                {
                    // Mirror case: when local still holds the base id, local's current entry goes
                    // first.
                    if (local.Contains(base1[baseIndex]))
                    {
                        result.Add(local[localIndex], result.Count);
                    }
                    else
                    {
                        result.Add(online[onlineIndex], result.Count);
                    }
                }
                else
                {
                    // Neither side is at the base id, so the local entry is taken; local order
                    // wins ties.
                    result.Add(local[localIndex], result.Count);
                }
                // Searching again from each current index is enough, because placed ids are only
                // skipped and every id before a cursor is already placed.
                baseIndex = base1.FindIndex(baseIndex, x => !result.ContainsKey(x));
                localIndex = local.FindIndex(localIndex, x => !result.ContainsKey(x));
                onlineIndex = online.FindIndex(onlineIndex, x => !result.ContainsKey(x));
            }
            // Local leftovers come before online leftovers, so items added locally sort ahead of
            // items added online.
            while (localIndex >= 0)
            {
                result.Add(local[localIndex], result.Count);
                localIndex = local.FindIndex(localIndex, x => !result.ContainsKey(x));
            }
            // The online cursor may point at an id that the local tail just placed, so it is
            // advanced before the online tail is appended.
            if (onlineIndex >= 0)
            {
                onlineIndex = online.FindIndex(onlineIndex, x => !result.ContainsKey(x));
            }
            while (onlineIndex >= 0)
            {
                result.Add(online[onlineIndex], result.Count);
                onlineIndex = online.FindIndex(onlineIndex, x => !result.ContainsKey(x));
            }
            return result;
        }

        /// <summary>
        /// Checks whether list follows order; the only effects are a warning log and the return
        /// value. Ids missing from order read as the fallback -1. Example: with order {2→0, 1→1},
        /// the list [2,1] passes and [1,2] fails at 2 because 0 &lt; 1.
        /// </summary>
        public static bool checkOrderOfList<T, X>(List<T> list, Dictionary<X, int> order, Func<T, X> getId)
        {
            var lastIndex = -1;
            for(int i = 0; i < list.Count; i++)
            {
                var currentOrderId = order.getValue(getId(list[i]), -1);
                if(currentOrderId < lastIndex)
                {
                    Debug.LogWarning("Unordered list found during merge.");
                    return false;
                }
                lastIndex = currentOrderId;
            }
            return true;
        }

        /// <summary>
        /// Decides one entry of a plain value list from its index in each version (-1 means
        /// absent). Automatic outcomes are applied to localList in place; a conflict leaves the
        /// list as it is for the caller to report.
        /// </summary>
        public static MergeRes tryAutomergeListEntry<T>(List<T> localList, int foundAtLocal, List<T> baseList, int foundAtBase, List<T> onlineList, int foundAtOnline) where T : IEquatable<T>
        {
            var atLocalNotFound = foundAtLocal < 0;
            var atBaseNotFound = foundAtBase < 0;
            var atOnlineNotFound = foundAtOnline < 0;
            //Automerge List
            if (atLocalNotFound)
            {
                if (atBaseNotFound)
                {
                    //Add element at position
                    localList.Add(onlineList[foundAtOnline]);
                    return MergeRes.onlineUsed;
                }

                // Only base has it, so both sides deleted it and nothing is left to do.
                if (atOnlineNotFound)
                {
                    //Do not touch local List
                    return MergeRes.noChange;
                }

                // Local deleted it while online still equals the base, so the local deletion
                // stands. An online edit against a local deletion conflicts.
                if (baseList[foundAtBase].Equals(onlineList[foundAtOnline]))
                {
                    //Keep local list
                    return MergeRes.localUsed;
                }

                //Conflict 
                return MergeRes.conflict;

            }

            // The entry is present locally but not online. A local addition stays. An online
            // deletion of an entry that local left unchanged is applied by removing it. A local
            // edit against the online deletion conflicts.
            if (atOnlineNotFound)
            {
                if (atBaseNotFound)
                {
                    return MergeRes.localUsed;
                }

                if (baseList[foundAtBase].Equals(localList[foundAtLocal]))
                {
                    //Delete local Element
                    localList.Remove(localList[foundAtLocal]);
                    return MergeRes.onlineUsed;
                }
                return MergeRes.conflict;
            }
            else
            {
                // The entry is present on both sides. Without a base, both sides added it, which
                // is only accepted when the values agree. With a base the attribute rule decides,
                // and onlineUsed writes the online value into the local slot at the same index.
                var indexRes = MergeRes.noChange;
                if (atBaseNotFound)
                {
                    if (localList[foundAtLocal].Equals(onlineList[foundAtOnline]))
                    {
                        indexRes = MergeRes.localUsed;
                    }
                    else
                    {
                        indexRes = MergeRes.conflict;
                    }
                }
                else
                {
                    indexRes = checkAutomergeAttribute(localList[foundAtLocal], baseList[foundAtBase], onlineList[foundAtOnline]);
                }
                if (indexRes == MergeRes.onlineUsed)
                {
                    localList[foundAtLocal] = onlineList[foundAtOnline];
                }
                return indexRes;
            }
        }

        /// <summary>
        /// Merges one attribute and acts on the result. Any decision other than noChange signals a
        /// merge. onlineUsed calls the setter at once, and conflict registers a conflict whose
        /// useOnlineVersion calls the same setter when run. localUsed keeps the value and needs no
        /// write.
        /// </summary>
        public static void mergeAttribute<T>(T self, T baseVersion, T onlineVersion, MergeManager m, string attributeName, Action<T> useOnlineVersion, bool allowStringMagic = true, bool isImageURL = false) where T : IEquatable<T>
        {
            var decision = checkAutomergeAttribute(self, baseVersion, onlineVersion);
            // Fallback for text conflicts: when one string contains the other, the longer one is
            // taken. Example: local "Kitchen north wall" against online "Kitchen" keeps local; the
            // reverse takes online. The base text plays no part. A null local value fails the
            // string test and stays a conflict, and allowStringMagic false turns the fallback off.
            if (decision == MergeRes.conflict && allowStringMagic && (self is string) && onlineVersion != null)
            {
                var localString = self as string;
                var baseString = baseVersion as string;
                var onlineString = onlineVersion as string;
                if (localString.Contains(onlineString))
                {
                    decision = MergeRes.localUsed;
                }
                else if (onlineString.Contains(localString))
                {
                    decision = MergeRes.onlineUsed;
                }

            }
            // localUsed also counts as a merge event here, not only onlineUsed and conflict.
            if (decision != MergeRes.noChange)
            {
                m.signalMerge();
            }
            if (decision == MergeRes.onlineUsed)
            {
                useOnlineVersion(onlineVersion);
            }
            if (decision == MergeRes.conflict)
            {
                var conflict = m.registerNewMergeConflict();
                var pathObjInfo = m.getCurrentPathObject();
                // Non-string values are shown through ToString; a null value is shown as empty
                // text.
                var localString = self == null ? null : (self is string ? (self as string) : self.ToString());
                var onlineString = onlineVersion == null ? null : (onlineVersion is string ? (onlineVersion as string) : onlineVersion.ToString());
                // The caption follows "type name: type attribute changed / type attribute
                // changed", for example "Scene Roof: Scene slide name changed / Scene slide name
                // changed", using the type and name of the manager's current path object.
                conflict.mergeCaption = pathObjInfo.type + " " + pathObjInfo.name + ": " + pathObjInfo.type + " " + attributeName + " changed / " + pathObjInfo.type + " " + attributeName + " changed";
                conflict.localInfoText = "New " + attributeName + ": " + localString;
                conflict.onlineInfoText = "New " + attributeName + ": " + onlineString;
                // For image attributes the same strings are also set as the local and online image
                // URLs on the conflict.
                if (isImageURL)
                {
                    conflict.localImgUrl = localString;
                    conflict.onlineImgUrl = onlineString;

                }
                // The lambda captures this call's onlineVersion, so choosing online later applies
                // exactly the value read during this merge through the same setter.
                conflict.useOnlineVersion = () => useOnlineVersion(onlineVersion);
            }
        }

        /// <summary>
        /// Merges several values as one attribute, such as marker height and width. Each index is
        /// decided alone, then combineMergeResults folds the results. Example: height noChange with
        /// width onlineUsed gives onlineUsed and all setters run; a local height change with an
        /// online width change gives one conflict. The arrays and setters are read by index up to
        /// self.Length, so each must be at least that long.
        /// </summary>
        public static void mergeAttribute<T>(T[] self, T[] baseVersion, T[] onlineVersion, MergeManager m, string combinedAttributeName, Action<T>[] useOnlineVersion) where T : IEquatable<T>
        {
            var decisions = new MergeRes[self.Length];
            for (int i = 0; i < self.Length; i++)
            {
                decisions[i] = checkAutomergeAttribute(self[i], baseVersion[i], onlineVersion[i]);
            }
            var decision = combineMergeResults(decisions);
            if (decision != MergeRes.noChange)
            {
                m.signalMerge();
            }
            if (decision == MergeRes.onlineUsed)
            {
                for (int i = 0; i < self.Length; i++)
                {
                    useOnlineVersion[i](onlineVersion[i]);
                }
            }
            if (decision == MergeRes.conflict)
            {
                var conflict = m.registerNewMergeConflict();
                var pathObjInfo = m.getCurrentPathObject();

                conflict.mergeCaption = pathObjInfo.type + " " + pathObjInfo.name + ": " + pathObjInfo.type + " " + combinedAttributeName + " changed / " + pathObjInfo.type + " " + combinedAttributeName + " changed";
                // The info texts list every part followed by a space, with null parts empty; dimX
                // 3 and dimY 4 give "3 4 ".
                conflict.localInfoText = string.Empty;
                conflict.onlineInfoText = string.Empty;
                for (int i = 0; i < self.Length; i++)
                {
                    var selfPart = self[i];
                    var onlinepart = onlineVersion[i];
                    conflict.localInfoText += (selfPart == null ? null : (selfPart is string ? (selfPart as string) : selfPart.ToString())) + " ";
                    conflict.onlineInfoText += (onlinepart == null ? null : (onlinepart is string ? (onlinepart as string) : onlinepart.ToString())) + " ";
                }
                // Choosing online writes every part, not only the conflicting ones, so the group
                // ends up exactly as it is online.
                conflict.useOnlineVersion = () =>
                {
                    for (int i = 0; i < useOnlineVersion.Length; i++)
                    {
                        useOnlineVersion[i](onlineVersion[i]);
                    }
                };
            }
        }

        /// <summary>
        /// Overload that counts two objects as equal when the manager reports that they need no
        /// merge.
        /// </summary>
        public static MergeRes mergeNullObjects<T>(T localVersion, T baseVersion, T onlineVersion, MergeManager m)
        {
            return mergeNullObjects<T>(localVersion, baseVersion, onlineVersion, (a, b) => !m.needsMerge(a, b));
        }

        /// <summary>
        /// Decides only the cases where exactly one of local and online is null; when both are
        /// present or both are null it returns noChange and the caller merges the contents. Online
        /// present, local null: no base means online added it (onlineUsed), a base that differs
        /// from online means a local deletion against an online edit (conflict), and otherwise the
        /// local deletion stands (localUsed). The local-present branch mirrors this.
        /// </summary>
        public static MergeRes mergeNullObjects<T>(T localVersion, T baseVersion, T onlineVersion, Func<T, T, bool> areEqual)
        {
            if (onlineVersion != null && localVersion == null)
            {
                if (baseVersion == null)
                {
                    return MergeRes.onlineUsed;
                }
                else if (!areEqual(baseVersion, onlineVersion))
                {
                    return MergeRes.conflict;
                }
                return MergeRes.localUsed;
            }
            else if (onlineVersion == null && localVersion != null)
            {
                if (baseVersion == null)
                {
                    return MergeRes.localUsed;
                }
                else if (!areEqual(baseVersion, localVersion))
                {
                    return MergeRes.conflict;
                }
                return MergeRes.onlineUsed;
            }
            return MergeRes.noChange;
        }

        /// <summary>
        /// Merges a list of objects keyed by id and builds the conflict texts for elements deleted,
        /// moved or added differently on each side. The trailing delegates are optional. A null add
        /// or remove action defaults to plain Add and Remove on localList, and a null getElement or
        /// areEqual falls back to the defaults of the private overload.
        /// </summary>
        public static void mergeLists<T, X>(List<T> localList, List<T> baseList, List<T> onlineList, Func<T, string> elementName, MergeManager m,
                                            Func<T, X> getIdFuction, Action<T, T, T, MergeManager> mergeAction,
                                            Action<T> removeAction = null, Action<T, Dictionary<long, int>> addAction = null, Func<SlideContainer, X, T> getElement = null, Func<T, T, bool> areEqual = null, Func<T, string> makeString = null) where T : class //pass null for normal removelocalelement etc
        {
            // The defaults are filled in here as well, because the conflict lambda below captures
            // this method's addAction and removeAction and calls them when online is chosen.
            if (addAction == null)
            {
                addAction = (x, y) => localList.Add(x);
            }
            if (removeAction == null)
            {
                removeAction = x => localList.Remove(x);
            }
            mergeLists<T, X>(localList, baseList, onlineList, getIdFuction, (local, baseVersion, online) =>
            {
                var pathObjInfo = m.getCurrentPathObject();
                var conflict = m.registerNewMergeConflict();
                // The order is captured now because the manager's current order changes while
                // other slides merge, and a deferred add must use the order of this list.
                conflict.order = m.CurrentOrder;
                if (makeString == null)
                {
                    conflict.mergeCaption = String.Format("{0} {1}: ", pathObjInfo.type, pathObjInfo.name);
                }
                else
                {
                    // When both elements exist, the online text overwrites the local one, and that
                    // case replaces the caption entirely further down.
                    if (local != null)
                    {
                        conflict.mergeCaption = makeString(local) + ": ";
                    }
                    if (online != null)
                    {
                        conflict.mergeCaption = makeString(online) + ": ";
                    }

                }
                // The element was deleted locally and is still present online but differs from
                // base. If online still holds it in this list, the first base-to-online difference
                // is shown; if not, getElement found it elsewhere in the online tree, so it is
                // shown as moved. Choosing online re-adds it with the captured order.
                if (local == null && online != null)
                {
                    conflict.mergeCaption += elementName(online) + " deleted / ";
                    var differenceString = findFirstDifferentVariable(baseVersion, online);
                    if (onlineList.Contains(online))
                    {
                        conflict.mergeCaption += differenceString.value;
                        conflict.onlineInfoText = differenceString.description;
                    }
                    else
                    {
                        conflict.mergeCaption += elementName(online) + " moved";
                        conflict.onlineInfoText = elementName(online) + " moved";
                    }
                    conflict.localInfoText = elementName(online) + " deleted";
                    conflict.useOnlineVersion = () => addAction(online, conflict.order);
                }
                // The element was deleted online but changed locally. The local text shows the
                // first base-to-local difference, or a move when the element now lives elsewhere
                // locally; choosing online removes the local element.
                if (online == null && local != null)
                {
                    conflict.onlineInfoText = elementName(local) + " deleted";
                    var differenceString = findFirstDifferentVariable(baseVersion, local);
                    if (localList.Contains(local))
                    {
                        conflict.localInfoText = differenceString.description;
                        conflict.mergeCaption += differenceString.value + " /";
                    }
                    else
                    {
                        conflict.localInfoText = elementName(local) + " moved";
                        conflict.mergeCaption += elementName(local) + " moved /";
                    }
                    conflict.mergeCaption += elementName(local) + " deleted";
                    conflict.useOnlineVersion = () => removeAction(local);
                }
                // Both sides added an element with the same id and different contents; the private
                // overload reports this only when there is no base. Choosing online swaps the
                // local element for the online one.
                if (online != null && local != null)
                {
                    conflict.mergeCaption = "Different versions of " + elementName(local) + " have been added online and in JobWalk.";
                    conflict.localInfoText = "JobWalk " + elementName(local) + " is new";
                    conflict.onlineInfoText = "Online " + elementName(local) + " is new";
                    conflict.useOnlineVersion = () =>
                    {
                        removeAction(local);
                        addAction(online, conflict.order);
                    };
                }
            }, mergeAction, m, addAction, removeAction, getElement, areEqual);
        }

        /// <summary>
        /// Merges a list of plain values, such as tags or ids, entry by entry. A conflict replaces
        /// the local entry at its index with the online entry when the user chooses online; an
        /// entry deleted on one side is then added or removed.
        /// </summary>
        public static void mergeLists<T, X>(List<T> localList, List<T> baseList, List<T> onlineList, string elementName, Func<T, X> getIDFunction, MergeManager m) where T : IEquatable<T> where X : IComparable<X>, IEquatable<X>
        {
            // keepNumberOfElements is false, so entries are matched by id across all three lists,
            // and each conflict passes the entry's local and online indexes, with -1 where it is
            // absent.
            mergeLists<T, X>(localList, baseList, onlineList, getIDFunction, (localIndex, onlineIndex) =>
            {
                var conflict = m.registerNewMergeConflict();
                conflict.mergeCaption = "Conflicting " + elementName + " in " + m.getCurrentPath();
                conflict.localInfoText = localIndex < 0 ? elementName + " deleted" : (localList[localIndex] is string ? (localList[localIndex] as string) : localList[localIndex].ToString());
                conflict.onlineInfoText = onlineIndex < 0 ? elementName + " deleted" : (onlineList[onlineIndex] is string ? (onlineList[onlineIndex] as string) : onlineList[onlineIndex].ToString());
                // The local entry is captured now, and removal goes by that value, because other
                // resolutions can add or remove entries and shift indexes before this one runs.
                var localEntry = localIndex < 0 ? default(T) : localList[localIndex];
                conflict.useOnlineVersion = () =>
                {
                    if (localIndex < 0)
                    {
                        localList.Add(onlineList[onlineIndex]);
                    }
                    else if (onlineIndex < 0)
                    {
                        localList.Remove(localEntry);
                    }
                    else
                    {
                        localList[localIndex] = onlineList[onlineIndex];
                    }
                };
            }, false);
        }


        /// <summary>
        /// Gate run at the start of each typed merge. When all three are null there is nothing to
        /// merge. When exactly one of local and online is null, mergeNullObjects decides, a merge
        /// is signalled and false is returned, so the caller's field-by-field merge is skipped.
        /// Otherwise the areEqual test at the end decides: local equal to online returns false, and
        /// a difference signals a merge and returns true.
        /// </summary>
        public static bool preMergeStep<T>(T self, T baseVersion, T onlineVersion, MergeManager m, Func<T, T, bool> areEqual = null)
        {
            if (self == null && baseVersion == null && onlineVersion == null)
            {
                return false;
            }
            // The default equality asks the manager whether the two objects need a merge.
            if (areEqual == null)
            {
                areEqual = (a, b) => !m.needsMerge(a, b);
            }
            var res = mergeNullObjects(self, baseVersion, onlineVersion, areEqual);
            switch (res)
            {
                case MergeRes.onlineUsed:
                    self = onlineVersion;
                    m.signalMerge();
                    return false;
                case MergeRes.localUsed:
                    m.signalMerge();
                    return false;
                case MergeRes.conflict:
                    Log.e("Conflict in null merge resolution");
                    m.signalMerge();
                    return false;
                case MergeRes.noChange:
                    // noChange with no base means both sides exist without a common ancestor. This
                    // is logged, and the comparison below still decides.
                    if (baseVersion == null)
                    {
                        Log.e("No base version exists in null merge");
                    }
                    break;
                default:
                    Log.e("Unhandled case of MergeRes");
                    break;
            }
            if (areEqual(self, onlineVersion))
            {
                return false;
            }
            m.signalMerge();
            return true;
        }

        /// <summary>
        /// Sets the container as parent of the slide and of every nested child slide at any depth.
        /// All levels point at the same container, not at their parent slide. A child's parent is
        /// set whether or not it has children of its own.
        /// </summary>
        public static void setParentOfSlideAndChildrenSlides(Slide s, SlideContainer parent)
        {
            s.parent = parent;
            if (s.slideNodes != null)
            {
                foreach (var child in s.slideNodes)
                {
                    if (child.slideNodes != null)
                    {
                        setParentOfSlideAndChildrenSlides(child, parent);
                    }
                    child.parent = parent;
                }
            }
        }

        /// <summary>
        /// Places s under parentSlide. Its descendants take parentSlide's container as parent, s is
        /// added with the given order, and with a waypoint it is positioned on the floorplan.
        /// parentSlide is passed as the floorplan slide only when it is a sheet; otherwise null is
        /// passed.
        /// </summary>
        private static void addSlideOnParent(Slide s, FloorplanItem waypoint, Slide parentSlide, Dictionary<long, int> order)
        {
            setParentOfSlideAndChildrenSlides(s, parentSlide.parent);
            parentSlide.addSlide(s, order);
            if (waypoint != null)
            {
                s.setPositionOnFp(waypoint.GetPositionF4(), parentSlide.isFloorplanSlide() ? parentSlide : null);
            }
        }

        /// <summary>
        /// Two slides have the same parent when neither has a parent slide, or when both parents
        /// share an sId and their floorplan details match by md5hash or both have none. Because the
        /// hash is compared, a parent sheet whose image changed counts as a different parent.
        /// </summary>
        private static bool sameParent(Slide a, Slide b)
        {
            var parentA = a.getParentSlide();
            var parentB = b.getParentSlide();
            if (parentA == null && parentB == null)
            {
                return true;
            }
            if (parentA != null && parentB != null && parentA.sId == parentB.sId)
            {
                return (parentA.floorplanDetails == null && parentB.floorplanDetails == null)
                    || (parentA.floorplanDetails != null && parentB.floorplanDetails != null && parentA.floorplanDetails.md5hash == parentB.floorplanDetails.md5hash);
            }
            return false;
        }

        /// <summary>
        /// Compares the floorplan items with Equals. Two slides without items match; a slide with
        /// an item and one without do not.
        /// </summary>
        private static bool sameWaypoint(Slide a, Slide b)
        {
            var waypointA = a.getFloorplanItem();
            var waypointB = b.getFloorplanItem();
            if (waypointA != null)
            {
                return waypointA.Equals(waypointB);
            }
            return waypointB == null;
        }

        /// <summary>
        /// Looks for a slide with the same sId among the top-level slides of s's container only.
        /// Nested slides are not searched, and a null s or a missing slide list gives null.
        /// </summary>
        private static Slide findSlideInContainer(Slide s)
        {
            if (s == null)
            {
                return null;
            }
            if (s.parent.slides != null)
            {
                foreach (var containerSlide in s.parent.slides)
                {
                    if (containerSlide.sId == s.sId)
                    {
                        return containerSlide;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Core of the id-keyed object merge. Ids come from local and online only, so an element
        /// left only in base, deleted on both sides, is skipped. With getElement each id is looked
        /// up anywhere in the three roots set on the manager, which lets a slide moved between
        /// levels still be matched; otherwise only the lists are searched. Presence in base, local
        /// and online then selects add, remove, conflict, keep or a recursive mergeAction.
        /// </summary>
        private static bool mergeLists<T, X>(List<T> localVersion, List<T> baseVersion, List<T> onlineVersion, Func<T, X> getIdFuction, Action<T, T, T> onMergeConflict, Action<T, T, T, MergeManager> mergeAction, MergeManager m,
                                             Action<T, Dictionary<long, int>> addAction = null, Action<T> removeAction = null, Func<SlideContainer, X, T> getElement = null, Func<T, T, bool> areEqual = null) where T : class
        {
            var hasChanges = false;
            if (addAction == null)
            {
                addAction = (x, y) => localVersion.Add(x);
            }
            if (removeAction == null)
            {
                removeAction = x => localVersion.Remove(x);
            }
            if (areEqual == null)
            {
                areEqual = (x, y) => !m.needsMerge(x, y);
            }
            var allEntries = new HashSet<X>();
            if (localVersion != null)
            {
                localVersion.ForEach(x => allEntries.Add(getIdFuction(x)));
            }
            if (onlineVersion != null)
            {
                onlineVersion.ForEach(x => allEntries.Add(getIdFuction(x)));
            }
            foreach (var elementId in allEntries)
            {
                T localElement, baseElement, onlineElement;
                if (getElement != null)
                {
                    localElement = getElement(m.localRoot, elementId);
                    baseElement = getElement(m.baseRoot, elementId);
                    onlineElement = getElement(m.onlineRoot, elementId);
                }
                else
                {
                    localElement = localVersion != null ? localVersion.Find(x => getIdFuction(x).Equals(elementId)) : null;
                    baseElement = baseVersion != null ? baseVersion.Find(x => getIdFuction(x).Equals(elementId)) : null;
                    onlineElement = onlineVersion != null ? onlineVersion.Find(x => getIdFuction(x).Equals(elementId)) : null;
                }
                // No base: an online-only element is an online addition and is added with the
                // manager's current order, a local-only element is a local addition and stays, and
                // two present elements that differ conflict.
                if (baseElement == null)
                {
                    if (localElement == null)
                    {
                        if (onlineElement == null)
                        {
                            // Reached when getElement finds the id in neither root, although the
                            // id was taken from one of the lists.
                            Debug.LogWarning("Online element should be added but does not exist. No base element: " + elementId);
                        }
                        else
                        {
                            addAction(onlineElement, m.CurrentOrder);
                        }
                    }
                    else if (onlineElement != null && !areEqual(onlineElement, localElement))
                    {
                        onMergeConflict(localElement, baseElement, onlineElement);
                    }
                }
                else if (localElement == null)
                {
                    if (onlineElement == null)
                    {
                        Debug.LogWarning("Online element should be deleted but does not exist. No base element: " + elementId);
                    }
                    else if (!areEqual(baseElement, onlineElement))
                    {
                        onMergeConflict(localElement, baseElement, onlineElement);
                    }
                }
                else if (onlineElement == null)
                {
                    if (!areEqual(baseElement, localElement))
                    {
                        onMergeConflict(localElement, baseElement, onlineElement);
                    }
                    else
                    {
                        removeAction(localElement);
                    }
                }
                else
                {
                    // Present in all three versions, so the element's own merge compares its
                    // contents and may recurse further.
                    mergeAction(localElement, baseElement, onlineElement, m);
                }
            }
            return hasChanges;
        }

        /// <summary>
        /// With keepNumberOfElements, the lists are compared as whole sequences, and a change on
        /// both sides is reported once as a conflict with indexes -1, -1. Otherwise each id from
        /// all three lists is decided by tryAutomergeListEntry, which applies automatic outcomes
        /// itself, and only conflicts reach the callback.
        /// </summary>
        private static void mergeLists<T, X>(List<T> localVersion, List<T> baseVersion, List<T> onlineVersion, Func<T, X> getIdFuction, Action<int, int> onMergeConfict, bool keepNumberOfElements = false) where T : IEquatable<T> where X : IComparable<X>, IEquatable<X>
        {
            if (keepNumberOfElements)
            {
                if (localVersion.SequenceEqual(onlineVersion))
                {
                    return;
                }
                if (localVersion.SequenceEqual(baseVersion))
                {
                    return;
                }
                if (onlineVersion.SequenceEqual(baseVersion))
                {
                    localVersion = onlineVersion;
                    return;
                }
                onMergeConfict(-1, -1);
            }
            else
            {
                var allEntries = new HashSet<X>();
                if (localVersion != null)
                {
                    localVersion.ForEach(x => allEntries.Add(getIdFuction(x)));
                }
                if (baseVersion != null)
                {
                    baseVersion.ForEach(x => allEntries.Add(getIdFuction(x)));
                }
                if (onlineVersion != null)
                {
                    onlineVersion.ForEach(x => allEntries.Add(getIdFuction(x)));
                }
                // Indexes are looked up again for each id, because earlier ids may have appended
                // to or removed from the local list. FindIndex returns the first entry with an id,
                // so later duplicates are not looked at.
                foreach (var slideId in allEntries)
                {
                    var foundAtLocal = localVersion != null ? localVersion.FindIndex(x => getIdFuction(x).Equals(slideId)) : -1;
                    var foundAtBase = baseVersion != null ? baseVersion.FindIndex(x => getIdFuction(x).Equals(slideId)) : -1;
                    var foundAtOnline = onlineVersion != null ? onlineVersion.FindIndex(x => getIdFuction(x).Equals(slideId)) : -1;
                    if (tryAutomergeListEntry(localVersion, foundAtLocal, baseVersion, foundAtBase, onlineVersion, foundAtOnline) == MergeRes.conflict)
                    {
                        onMergeConfict(foundAtLocal, foundAtOnline);
                    }
                }
            }
        }

        private static bool validateSlideContainer(SlideContainer sc)
        {
            var slideIds = new HashSet<long>();
            VisitorSlideContainerWalker.visit(sc, elem =>
            {
                var slide = elem as Slide;
                if (slide != null && !slide.slideNodes.isNullOrEmpty())
                {
                    var nullSlideNodes = CollectionExtensions.Filter(slide.slideNodes, x => x == null).Count();
                }
                var floorplan = elem as Floorplan;
                if (floorplan != null && !floorplan.hotspotsV2.isNullOrEmpty())
                {
                    var nullHotspots = CollectionExtensions.Filter(floorplan.hotspotsV2, x => x == null).Count();
                }
                return true;
            });
            return true;
        }






        /// <summary>
        /// Merges project metadata. It returns m.hasMergeChanges() when the gate stops it, and true
        /// otherwise. Fields shown to users go through mergeAttribute and may raise conflicts. The
        /// fields from currentUserRights on are copied from online without comparison, so local
        /// values in them are not kept.
        /// </summary>
        public static bool merge(this Project self, Project baseVersion, Project onlineVersion, MergeManager m)
        {
            if (!preMergeStep(self, baseVersion, onlineVersion, m))
            {
                return m.hasMergeChanges();
            }

            m.visitObject("Project", self.name);

            // views is taken from online without comparison.
            self.views = onlineVersion.views;
            mergeAttribute(self.description, baseVersion.description, onlineVersion.description, m, "Description", x => self.description = x);
            mergeAttribute(self.thumbnailUrl, baseVersion.thumbnailUrl, onlineVersion.thumbnailUrl, m, "Thumbnail", x => self.thumbnailUrl = x);
            mergeAttribute(self.name, baseVersion.name, onlineVersion.name, m, "Name", x => self.name = x);
            mergeAttribute(self.accessLevel, baseVersion.accessLevel, onlineVersion.accessLevel, m, "Access level", x => self.accessLevel = x);
            mergeAttribute(self.awards, baseVersion.awards, onlineVersion.awards, m, "Awards", x => self.awards = x);

            // A tag list missing on one side is decided first; online tags added to a project with
            // none locally replace the local null.
            var tDec = mergeNullObjects(self.tags, baseVersion.tags, onlineVersion.tags, m);
            if (tDec == MergeRes.onlineUsed)
            {
                self.tags = onlineVersion.tags;
            }
            // Each tag is its own id, so under one id both sides can only hold the same value, and
            // tryAutomergeListEntry cannot return a conflict. The callback therefore only logs.
            mergeLists(self.tags, baseVersion.tags, onlineVersion.tags, x => x, (localIndex, onlineIndex) =>
            {
                Log.e("Merge conflict in project tags. This should not be possible. Local Tag: " + self.tags[localIndex] + " Online Tag: " + onlineVersion.tags[onlineIndex]);
            }, false);
            mergeAttribute(self.creatorId, baseVersion.creatorId, onlineVersion.creatorId, m, "Creator ID", x => self.creatorId = x);
            mergeAttribute(self.originalCreatorId, baseVersion.originalCreatorId, onlineVersion.originalCreatorId, m, "Original creator ID", x => self.originalCreatorId = x);
            mergeAttribute(self.projectType, baseVersion.projectType, onlineVersion.projectType, m, "Project type", x => self.projectType = x);


            self.currentUserRights = onlineVersion.currentUserRights;
            self.featureRoles = onlineVersion.featureRoles;
            self.creatorRoles = onlineVersion.creatorRoles;
            self.categories = onlineVersion.categories;
            self.owner = onlineVersion.owner;
            self.projectType = onlineVersion.projectType;
            self.authorities = onlineVersion.authorities;
            self.fileUrlVersions = onlineVersion.fileUrlVersions;
            // lastModifiedInDB keeps the later of the local and online values.
            if (self.lastModifiedInDB < onlineVersion.lastModifiedInDB)
            {
                self.lastModifiedInDB = onlineVersion.lastModifiedInDB;
            }
            self.sqrftUse = onlineVersion.sqrftUse;
            self.address = onlineVersion.address;

            m.leaveObject();
            return true;
        }


        /// <summary>
        /// Merges the slide tree. setRoots makes all three containers searchable, so slides can be
        /// matched by id wherever they sit. After settings and premium, the slide lists are made
        /// non-null, ordered by createOrder and merged by id with slide-specific move, add and
        /// remove handling. Returns whether the manager recorded changes.
        /// </summary>
        public static bool merge(this SlideContainer self, SlideContainer baseVersion, SlideContainer onlineVersion, MergeManager m)
        {
            if (!preMergeStep(self, baseVersion, onlineVersion, m))
            {
                return m.hasMergeChanges();
            }

            m.visitObject("Project", self.containerFileName);
            m.setRoots(self, baseVersion, onlineVersion);
            merge(self.settings, baseVersion.settings, onlineVersion.settings, m);
            merge(self.premium, baseVersion.premium, onlineVersion.premium, m);
            var sDec = mergeNullObjects(self.slides, baseVersion.slides, onlineVersion.slides, m);
            switch (sDec)
            {
                case MergeRes.onlineUsed: //None of current slides is changed or was added / removed. Can directly use online version
                    self.slides = onlineVersion.slides;
                    if (!self.slides.isNullOrEmpty())
                    {
                        foreach (var s in self.slides)
                        {
                            setParentOfSlideAndChildrenSlides(s, self);
                        }
                    }
                    m.signalMerge();
                    break;
                case MergeRes.noChange:
                    break;
                default:
                    m.signalMerge();
                    break;
            }
            // Empty lists replace null ones on all three sides, so the ordering and id merge below
            // can iterate without checks. This also writes into the base and online objects.
            if (self.slides == null)
            {
                self.slides = new List<Slide>();
            }
            if (baseVersion.slides == null)
            {
                baseVersion.slides = new List<Slide>();
            }
            if (onlineVersion.slides == null)
            {
                onlineVersion.slides = new List<Slide>();
            }
            self.removeNullElements();
            baseVersion.removeNullElements();
            onlineVersion.removeNullElements();

            // The merged order is computed before any slide moves. The local list is sorted to it,
            // and ids missing from the order sort as 0.
            var order = createOrder(self.slides, baseVersion.slides, onlineVersion.slides, getIDList);

            self.slides.Sort((x, y) => order.getValue(x.sId, 0) - order.getValue(y.sId, 0));

            // Stored statically because removeSlideFromHoloAndKeepChildren and the add callbacks
            // below place slides by this order.
            MergeManager.SlideContainerOrder = order;
            mergeLists<Slide, long>(self.slides, baseVersion.slides, onlineVersion.slides, MergeExtensions.typeFromSlide, m, x => x.sId, (l, b, o, mm) =>
            {
                if (self.slides.FindIndex(x => x.sId == l.sId) < 0 && !sameParent(l, o)) //Slides are different. They could be moved within slides and nodes
                {
                    // Reached when the local slide is nested under another slide and online has it
                    // under a different parent. indexInBase < 0 means base also had it nested.
                    // When base had it at the top level, nothing is done here and the local
                    // placement stays.
                    var indexInBase = baseVersion.slides.FindIndex(x => x.sId == b.sId);
                    if (indexInBase < 0)
                    {
                        if (sameParent(l, b) && sameWaypoint(l, b)) //Slide has only changed its position, but keep waypoint
                        {
                            // The id came from a top-level list and local has the slide nested, so
                            // online has it at the top level. The slide is moved there only when
                            // it still exists locally and online still holds its local parent
                            // slide.
                            var slideToMove = self.getSlideForId(l.sId);
                            var tempSlideWithOnlineParent = onlineVersion.getSlideForId(l.getParentSlide().sId);
                            if (slideToMove != null && tempSlideWithOnlineParent != null)
                            {
                                l.removeSlideFromHoloAndKeepChildren();
                                setParentOfSlideAndChildrenSlides(l, self);
                                self.addSlide(l, MergeManager.SlideContainerOrder);
                            }

                        }
                        else //Slide was moved somewhere else and its waypoint was changed. Conflict!
                        {
                            var conflict = m.registerNewMergeConflict();
                            // The container order is captured for the deferred move.
                            conflict.order = MergeManager.SlideContainerOrder;
                            var localParent = l.getParentSlide();
                            var onlineParent = o.getParentSlide();
                            conflict.mergeCaption = "Waypoints moved to different sheets";
                            if (localParent != null)
                            {
                                conflict.localInfoText = "Moved to " + localParent.slideName;
                            }
                            else
                            {
                                conflict.localInfoText = "Removed from sheet";
                            }
                            if (onlineParent != null)
                            {
                                conflict.onlineInfoText = "Moved to " + onlineParent.slideName;
                            }
                            else
                            {
                                conflict.onlineInfoText = "Removed from sheet";
                            }
                            conflict.useOnlineVersion = () =>
                            {
                                l.removeSlideFromHoloAndKeepChildren();
                                setParentOfSlideAndChildrenSlides(l, self);
                                self.addSlide(l, conflict.order);
                            };
                        }

                    }
                }
                else
                {
                    // Same parent on both sides, or still at the top level locally, so only the
                    // contents are merged recursively.
                    merge(l, b, o, mm);
                }

            }, x => x.removeSlideFromHoloAndKeepChildren(), (onlineSlide, slidesOrder) =>
            {
                //Add slide
                if (self.getSlideForId(onlineSlide.sId) == null)
                {
                    // Reached only when no slide with this id exists anywhere locally, so an id
                    // already present elsewhere is left where it is. The incoming slide and its
                    // nested children take this container as parent before they are inserted.
                    setParentOfSlideAndChildrenSlides(onlineSlide, self);
                    if (!onlineSlide.slideNodes.isNullOrEmpty())
                    {
                        //remove any children that are already part of anything else. Happens, when parent and child are moved in an online checkin
                        foreach (var child in onlineSlide.slideNodes)
                        {
                            // Children of the incoming slide that also exist elsewhere locally are
                            // detached first, keeping their own children, so each id appears only
                            // once after the add.
                            var localSlideOfOnlineSlideChild = self.getSlideForId(child.sId);
                            if (localSlideOfOnlineSlideChild != null)
                            {
                                localSlideOfOnlineSlideChild.removeSlideFromHoloAndKeepChildren();
                            }
                        }
                    }
                    self.addSlide(onlineSlide, MergeManager.SlideContainerOrder);
                }
            }, (parent, sID) => parent.getSlideForId(sID), (a, b) => findFirstDifferentVariable(a, b) == null && sameParent(a, b) && sameWaypoint(a, b), stringFromSlide);
            // Closes the visitObject call made at the start of this merge.
            m.leaveObject();
            return m.hasMergeChanges();
        }

        /// <summary>
        /// Full slide equality: no difference from findFirstDifferentVariable, the same parent
        /// slide and the same waypoint. It serves as the gate for slide merges.
        /// </summary>
        public static bool areSlidesEqual(Slide a, Slide b)
        {
            return findFirstDifferentVariable(a, b) == null && sameParent(a, b) && sameWaypoint(a, b);
        }

        /// <summary>
        /// Merges one slide. Scalar fields go through mergeAttribute, sub-objects through their own
        /// merge, child slides through an ordered id merge and nodes through a recursive id merge.
        /// Returns false when the gate stops it, otherwise whether the manager recorded changes.
        /// </summary>
        public static bool merge(Slide self, Slide baseVersion, Slide onlineVersion, MergeManager m)
        {
            if (!preMergeStep(self, baseVersion, onlineVersion, m, areSlidesEqual))
            {
                return false;
            }

            if (self.isFloorplanSlide())
            {
                m.visitObject("Sheet", self.slideName);
            }
            else
            {
                // Scenes are also labelled with their UTC timestamp, so two scenes with the same
                // name read differently in conflict texts.
                m.visitObject("Scene", self.slideName + " " + HoloModelExtensions.getTimeStampUtc(self));
            }
            var decision = checkAutomergeAttribute(self.cinematicDuration, baseVersion.cinematicDuration, onlineVersion.cinematicDuration);
            if (decision == MergeRes.onlineUsed)
            {
                self.cinematicDuration = onlineVersion.cinematicDuration;
            }
            // A duration conflict is not shown to the user; the longer duration wins. Example:
            // local 8, base 5, online 6 keeps 8, and local 4, base 5, online 6 takes 6.
            if (decision == MergeRes.conflict)
            {
                if (self.cinematicDuration < onlineVersion.cinematicDuration)
                {
                    self.cinematicDuration = onlineVersion.cinematicDuration;
                }
            }
            mergeAttribute(self.slideName, baseVersion.slideName, onlineVersion.slideName, m, "slide name", x => self.slideName = x);
            mergeAttribute(self.slideDescription, baseVersion.slideDescription, onlineVersion.slideDescription, m, "slide description", x => self.slideDescription = x);
            mergeAttribute(self.thumbnailUrl, baseVersion.thumbnailUrl, onlineVersion.thumbnailUrl, m, "thumbnail URL", x => self.thumbnailUrl = x);
            mergeAttribute(self.camera, baseVersion.camera, onlineVersion.camera, m, "camera", x => self.camera = x);
            mergeAttribute(self.savedCamRot, baseVersion.savedCamRot, onlineVersion.savedCamRot, m, "camera rotation", x => self.savedCamRot = x);
            mergeAttribute(self.timeStamp, baseVersion.timeStamp, onlineVersion.timeStamp, m, "timestamp", x => self.timeStamp = x);

            mergeAttribute(self.marker, baseVersion.marker, onlineVersion.marker, m, "marker", x => self.marker = x);
            mergeAttribute(self.markerUrl, baseVersion.markerUrl, onlineVersion.markerUrl, m, "marker URL", x => self.markerUrl = x);
            // Height and width are decided together, so a local change to one and an online change
            // to the other give one conflict instead of a mixed result.
            mergeAttribute(new[] { self.markerHeight, self.markerWidth }, new[] { baseVersion.markerHeight, baseVersion.markerWidth },
                new[] { onlineVersion.markerHeight, onlineVersion.markerWidth }, m, "marker dimensions", new Action<float>[] { x => self.markerHeight = x, x => self.markerWidth = x });
            mergeAttribute(self.pointcloudName, baseVersion.pointcloudName, onlineVersion.pointcloudName, m, "point cloud name", x => self.pointcloudName = x);
            // Point cloud URL and UUID are kept together as a pair in the same way.
            mergeAttribute(new[] { self.pointcloudUrl, self.pointcloudUuid }, new[] { baseVersion.pointcloudUrl, baseVersion.pointcloudUuid },
           new[] { onlineVersion.pointcloudUrl, onlineVersion.pointcloudUuid }, m, "point cloud URL", new Action<string>[] { x => self.pointcloudUrl = x, x => self.pointcloudUuid = x });
            merge(self.measurementTools, baseVersion.measurementTools, onlineVersion.measurementTools, m, self.slideName);
            merge(self.markerV2, baseVersion.markerV2, onlineVersion.markerV2, m);
            merge(self.markerV3, baseVersion.markerV3, onlineVersion.markerV3, m);

            mergeAttribute(self.gpsData, baseVersion.gpsData, onlineVersion.gpsData, m, "GPS data", x => self.gpsData = x);

            // Unlike the container's slide list, a child list missing on one side is not replaced
            // here. The id merge below adds or keeps the child slides instead.
            var stDec = mergeNullObjects(self.slideNodes, baseVersion.slideNodes, onlineVersion.slideNodes, m);
            switch (stDec)
            {
                case MergeRes.onlineUsed:
                    m.signalMerge();
                    break;
                case MergeRes.noChange:
                    break;
                default:
                    m.signalMerge();
                    break;
            }
            if (baseVersion.slideNodes == null)
            {
                baseVersion.slideNodes = new List<Slide>();
            }
            if (self.slideNodes == null)
            {
                self.slideNodes = new List<Slide>();
            }
            if (onlineVersion.slideNodes == null)
            {
                onlineVersion.slideNodes = new List<Slide>();
            }

            // Only sheets get a merged child order; for other slides the order is null.
            var slideNodeOrder = self.isFloorplanSlide() ? createOrder(self.slideNodes, baseVersion.slideNodes, onlineVersion.slideNodes, getIDList) : null;
            if (slideNodeOrder != null)
            {

                self.slideNodes.Sort((x, y) => slideNodeOrder.getValue(x.sId, 0) - slideNodeOrder.getValue(y.sId, 0));
            }
            // Add callbacks and conflicts read this order from the manager.
            m.CurrentOrder = slideNodeOrder;
            mergeLists<Slide, long>(self.slideNodes, baseVersion.slideNodes, onlineVersion.slideNodes, MergeExtensions.typeFromSlide, m, x => x.sId, (l, b, o, mm) =>
            {
                //Check if Slide was moved (parent changed), but waypoint not (setPos not needed)
                if (self.slideNodes.FindIndex(x => x.sId == l.sId) < 0 && !sameParent(l, o)) //Slides are different. They could be moved within slides and nodes
                {
                    // This is the same move handling as at the container level, one level down:
                    // the child is nested elsewhere locally and online has it under a different
                    // parent.
                    var indexInOnline = onlineVersion.slideNodes.FindIndex(x => x.sId == l.sId);
                    var indexInBase = baseVersion.slideNodes.FindIndex(x => x.sId == b.sId);
                    if (indexInBase < 0)
                    {
                        if (sameParent(l, b) && sameWaypoint(l, b)) //Slide has only changed its position, but keep waypoint
                        {
                            // The slide is re-added under this slide at the waypoint that online
                            // gives it.
                            var newFloorplanItem = o.getFloorplanItem();
                            l.removeSlideFromHoloAndKeepChildren();
                            addSlideOnParent(l, newFloorplanItem, self, m.CurrentOrder);

                        }
                        else //Slide was moved somewhere else and its waypoint was changed. Conflict!
                        {
                            var conflict = m.registerNewMergeConflict();
                            // The order is captured for the deferred move.
                            conflict.order = m.CurrentOrder;
                            var localParent = l.getParentSlide();
                            var onlineParent = o.getParentSlide();
                            conflict.mergeCaption = MergeExtensions.stringFromSlide(l) + ": ";
                            if (localParent != null)
                            {
                                conflict.localInfoText = "Scene waypoint moved on " + localParent.slideName;
                                conflict.mergeCaption += "Scene waypoint moved" + " / ";
                            } else
                            {
                                conflict.localInfoText = "Scene waypoint deleted";
                                conflict.mergeCaption += "Scene waypoint deleted / ";
                            }
                            if (onlineParent != null)
                            {
                                conflict.onlineInfoText = "Scene waypoint moved on " + onlineParent.slideName;
                                conflict.mergeCaption += "Scene waypoint moved";
                            }
                            else
                            {
                                conflict.onlineInfoText = "Scene waypoint deleted";
                                conflict.mergeCaption += "Scene waypoint deleted";
                            }
                            conflict.useOnlineVersion = () =>
                            {
                                var newFloorplanItem = o.getFloorplanItem();
                                l.removeSlideFromHoloAndKeepChildren();
                                addSlideOnParent(l, newFloorplanItem, self, conflict.order);
                            };
                        }
                    }
                }
                else
                {
                    merge(l, b, o, mm);
                    // The nested merge sets the manager's order for its own children, or null for
                    // a scene, so it is restored before the next sibling is added.
                    mm.CurrentOrder = slideNodeOrder;
                }
            }, x => x.removeSlideFromHoloAndKeepChildren(), (onlineSlide, order) =>
            {
                // Online-only children are placed under this slide at their online waypoint with
                // the order passed in.
                addSlideOnParent(onlineSlide, onlineSlide.getFloorplanItem(), self, order);
            }, (parent, sID) => parent.getSlideForId(sID), (a, b) => findFirstDifferentVariable(a, b) == null && sameParent(a, b) && sameWaypoint(a, b), stringFromSlide);
            if (slideNodeOrder != null)
            {
                // Cleared so merges outside this slide do not pick up this order. The order check
                // only logs.
                m.CurrentOrder = null;
                checkOrderOfList(self.slideNodes, slideNodeOrder, x => x.sId);
            }

            // The floorplan merge receives this slide and the online slide for its conflict
            // caption.
            merge(self.floorplanDetails, baseVersion.floorplanDetails, onlineVersion.floorplanDetails, m, self, onlineVersion);

            //Set Waypoint on 360 Slides if there was no conflict before
            if (self.is360Slide() && !self.isTimetravelChild())
            {
                var selfWaypoint = self.getFloorplanItem();
                var baseWaypoint = baseVersion.getFloorplanItem();
                var onlineWaypoint = onlineVersion.getFloorplanItem();
                // FloorplanItem values are compared with their own Equals. Only x and y are copied
                // from online onto the existing local waypoint object; when either waypoint is
                // missing nothing changes.
                var waypointDecision = checkAutomergeAttribute(selfWaypoint, baseWaypoint, onlineWaypoint);
                switch (waypointDecision)
                {
                    case MergeRes.conflict:
                        if (onlineWaypoint != null && selfWaypoint != null)
                        {
                            var conflict = m.registerNewMergeConflict();
                            conflict.mergeCaption = MergeExtensions.stringFromSlide(self) + ": Scene waypoint moved / Scene waypoint moved";
                            conflict.localInfoText = "Waypoint moved";
                            conflict.onlineInfoText = "Waypoint moved";
                            conflict.useOnlineVersion = () =>
                            {
                                
                                if (onlineWaypoint!=null)
                                {
                                    selfWaypoint.x = onlineWaypoint.x;
                                    selfWaypoint.y = onlineWaypoint.y;
                                }
                            };
                        }
                        break;

                    case MergeRes.onlineUsed:
                        if (selfWaypoint != null && onlineWaypoint != null)
                        {
                            selfWaypoint.x = onlineWaypoint.x;
                            selfWaypoint.y = onlineWaypoint.y;
                        }
                        break;
                    default:
                        //No default Action
                        break;
                }
            }

            // A node list missing on one side is resolved first, then each node matched by id
            // merges recursively.
            if (mergeNullObjects(self.nodes, baseVersion.nodes, onlineVersion.nodes, m) == MergeRes.onlineUsed)
            {
                self.nodes = onlineVersion.nodes;
            }
            mergeLists<Node, string>(self.nodes, baseVersion.nodes, onlineVersion.nodes, MergeExtensions.typeStringFromNode, m, x => x.getID(), (l, b, o, mm) =>
            {
                merge(l, b, o, mm);
            });

            m.leaveObject();
            return m.hasMergeChanges();
        }

        /// <summary>
        /// Merges sheet image data, decided by the url. When online wins, url, blobKey and md5hash
        /// are copied together so all three describe the same image; sameParent and the sheet
        /// comparison read md5hash. Every branch past the gate returns true.
        /// </summary>
        public static bool merge(Floorplan self, Floorplan baseVersion, Floorplan onlineVersion, MergeManager m, Slide floorplanSlide, Slide onlineSlide)
        {
            if (!preMergeStep(self, baseVersion, onlineVersion, m))
            {
                return m.hasMergeChanges();
            }
            var decision = checkAutomergeAttribute(self.url, baseVersion.url, onlineVersion.url);
            switch (decision)
            {
                case MergeRes.onlineUsed:
                    self.url = onlineVersion.url;
                    self.blobKey = onlineVersion.blobKey;
                    self.md5hash = onlineVersion.md5hash;
                    break;
                case MergeRes.conflict:
                    var conflict = m.registerNewMergeConflict();
                    conflict.mergeCaption = "Sheet " + floorplanSlide.slideName + "image changed";
                    conflict.localInfoText = self.url;
                    conflict.onlineInfoText = onlineVersion.url;
                    conflict.localImgUrl = self.url;
                    conflict.onlineImgUrl = onlineVersion.url;
                    conflict.useOnlineVersion = () =>
                    {
                        self.url = onlineVersion.url;
                        self.blobKey = onlineVersion.blobKey;
                        self.md5hash = onlineVersion.md5hash;
                    };
                    break;
                default:
                    return true;
            }

            return true;
        }

        /// <summary>
        /// Returns a category label with a trailing space: sheet first, then time-travel step,
        /// otherwise scene. A sheet that is also a time-travel child is labelled a sheet.
        /// </summary>
        public static string typeFromSlide(this Slide s)
        {
            string type = string.Empty;
            if (s.isFloorplanSlide())
            {
                type += "Sheet ";
            }
            else if (s.isTimetravelChild())
            {
                type += "TimeTravel step ";
            }
            else
            {
                type += "Scene ";
            }
            return type;
        }

        /// <summary>
        /// Returns the name, empty when null, plus a space and the UTC timestamp for every slide
        /// that is not a sheet.
        /// </summary>
        public static string nameFromSlide(this Slide s)
        {
            string nameString = string.Empty;
            if (s.slideName != null)
            {
                nameString += s.slideName;
            }
            if (!s.isFloorplanSlide())
            {
                nameString += " " + HoloModelExtensions.getTimeStampUtc(s);
            }
            return nameString;
        }


        /// <summary>
        /// Combines the category and name into the label used in conflict captions and difference
        /// texts.
        /// </summary>
        public static string stringFromSlide(this Slide s)
        {
            return typeFromSlide(s) + " " + nameFromSlide(s);
        }

        /// <summary>
        /// Holds two texts for one difference: a short description and a value text. A null for
        /// either is replaced by the other, so callers can read both fields; when both are null,
        /// both stay null.
        /// </summary>
        private class DifferenceString
        {
            public string description;
            public string value;

            public DifferenceString(string description, string value)
            {
                this.description = description != null ? description : value;
                this.value = value != null ? value : description;
            }
        }

        /// <summary>
        /// Dispatches on the runtime type of a. Callers with a generic T land here, while callers
        /// whose static type is Slide or Node bind to the typed overloads directly. A null a or an
        /// unlisted type gives empty texts rather than null, so the result still counts as a
        /// difference.
        /// </summary>
        private static DifferenceString findFirstDifferentVariable<T>(T a, T b)
        {
            if (a is Slide)
            {
                return findFirstDifferentVariable(a as Slide, b as Slide);
            }
            if (a is Node)
            {
                return findFirstDifferentVariable(a as Node, b as Node);
            }
            if (a is Floorplan)
            {
                return findFirstDifferentVariable(a as Floorplan, b as Floorplan);
            }
            if (a is MarkerV3)
            {
                return findFirstDifferentVariable(a as MarkerV3, b as MarkerV3);
            }
            return new DifferenceString(string.Empty, string.Empty);
        }

        /// <summary>
        /// Returns the first difference found, or null when nothing differs. The checks run in
        /// order: presence, name, description, thumbnail, view, date, waypoint, sheet image for
        /// sheets, marker for 360 and marker slides, then child slides and nodes in both
        /// directions, so an item missing on either side is reported. b's values fill the texts, so
        /// a is the old side and b the new one.
        /// </summary>
        private static DifferenceString findFirstDifferentVariable(Slide a, Slide b)
        {
            // The same reference, or both null, leaves nothing to report.
            if (a == b)
            {
                return null;
            }
            if (a == null)
            {
                return new DifferenceString(stringFromSlide(b) + " added", null);
            }
            if (b == null)
            {
                return new DifferenceString(stringFromSlide(a) + " deleted", null);
            }
            // String != compares by value, so equal names loaded from different files match.
            if (a.slideName != b.slideName)
            {
                return new DifferenceString("Scene renamed", "New name: " + b.slideName);
            }
            if (a.slideDescription != b.slideDescription)
            {
                return new DifferenceString("Description changed", "New description: " + b.slideDescription);
            }
            if (a.thumbnailUrl != b.thumbnailUrl)
            {
                return new DifferenceString("Thumbnail changed", "New thumbnail image");
            }
            // Compared by value, since the versions come from separate json files.
            if (a.savedCamRot == null ? b.savedCamRot != null : !a.savedCamRot.Equals(b.savedCamRot))
            {
                return new DifferenceString("Default view changed", "Default view changed");
            }
            if (a.camera == null ? b.camera != null : !a.camera.Equals(b.camera))
            {
                return new DifferenceString("Default view changed", "Default view changed");
            }
            if (!HoloModelExtensions.getTimeStampUtc(a).Equals(HoloModelExtensions.getTimeStampUtc(b)))
            {
                return new DifferenceString("Date changed", "New date: " + HoloModelExtensions.getTimeStampUtc(b));
            }
            if (!sameWaypoint(a, b))
            {
                return new DifferenceString("Waypoint changed", "Waypoint changed");
            }
            if (a.isFloorplanSlide())
            {
                var res = findFirstDifferentVariable(a.floorplanDetails, b.floorplanDetails);
                if (res != null)
                {
                    return res;
                }
            }
            if (a.is360Slide() || a.isArWithMarkerSlide())
            {
                var res = findFirstDifferentVariable(a.markerV3, b.markerV3);
                if (res != null)
                {
                    return res;
                }
            }
            // Child slides are matched by sId and compared recursively. An id missing from b is
            // reported as a deletion, and in the loop below an id missing from a is reported as an
            // addition.
            if (!a.slideNodes.isNullOrEmpty())
            {
                foreach (var sn in a.slideNodes)
                {
                    var o = !b.slideNodes.isNullOrEmpty() ? b.slideNodes.Find(x => x.sId == sn.sId) : null;
                    if (o != null)
                    {
                        var res = findFirstDifferentVariable(sn, o);
                        if (res != null)
                        {
                            return res;
                        }
                    }
                    else
                    {
                        return new DifferenceString(typeFromSlide(sn) + " deleted", stringFromSlide(sn) + " deleted from " + stringFromSlide(a));
                    }
                }
            }
            if (!b.slideNodes.isNullOrEmpty())
            {
                foreach (var sn in b.slideNodes)
                {
                    var o = !a.slideNodes.isNullOrEmpty() ? a.slideNodes.Find(x => x.sId == sn.sId) : null;
                    if (o != null)
                    {
                        var res = findFirstDifferentVariable(sn, o);
                        if (res != null)
                        {
                            return res;
                        }
                    }
                    else
                    {
                        return new DifferenceString(typeFromSlide(sn) + " added", stringFromSlide(sn) + " added to " + stringFromSlide(b));
                    }
                }
            }
            // Nodes are matched by getID in both directions in the same way, with their own
            // comparison for matches.
            if (!a.nodes.isNullOrEmpty())
            {
                foreach (var n in a.nodes)
                {
                    var o = !b.nodes.isNullOrEmpty() ? b.nodes.Find(x => x.getID() == n.getID()) : null;
                    if (o != null)
                    {
                        var res = findFirstDifferentVariable(n, o);
                        if (res != null)
                        {
                            return res;
                        }
                    }
                    else
                    {
                        return new DifferenceString(typeStringFromNode(n) + " deleted", typeStringFromNode(n) + " deleted from " + stringFromSlide(a));
                    }
                }
            }
            if (!b.nodes.isNullOrEmpty())
            {
                foreach (var n in b.nodes)
                {
                    var o = !a.nodes.isNullOrEmpty() ? a.nodes.Find(x => x.getID() == n.getID()) : null;
                    if (o != null)
                    {
                        var res = findFirstDifferentVariable(n, o);
                        if (res != null)
                        {
                            return res;
                        }
                    }
                    else
                    {
                        return new DifferenceString(typeStringFromNode(n) + " added", typeStringFromNode(n) + " added to " + stringFromSlide(b));
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Compares a sphere marker: presence, then rotation by Equals when either side has one,
        /// then slices by sequence.
        /// </summary>
        private static DifferenceString findFirstDifferentVariable(MarkerV3 a, MarkerV3 b)
        {
            if (a == b)
            {
                return null;
            }
            if (a == null)
            {
                return new DifferenceString("Sphere added", "Sphere added");
            }
            if (b == null)
            {
                return new DifferenceString("Sphere deleted", "Sphere deleted");
            }
            if (a.rotation != null || b.rotation != null)
            {
                if (a.rotation == null || !a.rotation.Equals(b.rotation))
                {
                    return new DifferenceString("Sphere rotation changed", "Sphere rotation changed");
                }
            }
            if (a.slices != null)
            {
                if (b.slices != null && !a.slices.SequenceEqual(b.slices))
                {
                    return new DifferenceString("Sphere exchanged", "Sphere exchanged");
                }
            }
            else if (b.slices != null)
            {
                return new DifferenceString("Sphere deleted", "Sphere deleted");
            }
            return null;
        }

        /// <summary>
        /// Compares only the image hash and the hotspot list. The value texts are null and so take
        /// the description. Hotspot lists are compared by sequence, so reordered hotspots are also
        /// reported as a move.
        /// </summary>
        private static DifferenceString findFirstDifferentVariable(Floorplan a, Floorplan b)
        {
            if (a == b)
            {
                return null;
            }
            if (a == null)
            {
                return new DifferenceString("Sheet added", null);
            }
            if (b == null)
            {
                return new DifferenceString("Sheet deleted", null);
            }
            if (a.md5hash != b.md5hash)
            {
                return new DifferenceString("Sheet Image exchanged", null);
            }
            if (a.hotspotsV2 != null)
            {
                if (b.hotspotsV2 != null)
                {
                    if (!a.hotspotsV2.SequenceEqual(b.hotspotsV2))
                    {
                        return new DifferenceString("Waypoint moved", null);
                    }

                }
                else
                {
                    return new DifferenceString("Waypoints removed", null);
                }
            }
            else if (b.hotspotsV2 != null)
            {
                return new DifferenceString("Waypoints added", null);
            }
            return null;
        }

        /// <summary>
        /// Compares the child node list, rotation, position, scale, color, animation and action, in
        /// that order, and reports the first difference. Child nodes are compared with
        /// SequenceEqual, so both order and each child's Equals count.
        /// </summary>
        private static DifferenceString findFirstDifferentVariable(Node a, Node b)
        {
            if (a == b)
            {
                return null;
            }
            if (a == null)
            {
                return new DifferenceString(typeStringFromNode(b) + " added", typeStringFromNode(b) + " " + b.displayName + " added");
            }
            if (b == null)
            {
                return new DifferenceString(typeStringFromNode(a) + " deleted", typeStringFromNode(a) + " " + a.displayName + " deleted");
            }
            if (a.nodes != null) //subnode check
            {
                if (b.nodes != null)
                {
                    if (!a.nodes.SequenceEqual(b.nodes))
                    {
                        return new DifferenceString("Objects in Group " + a.displayName + " changed", null);
                    }

                }
                else
                {
                    return new DifferenceString("Objects in Group " + a.displayName + " deleted", null);
                }
            }
            else if (b.nodes != null)
            {
                return new DifferenceString("Objects in Group " + a.displayName + " added", null);
            }
            if (a.rotation != null || b.rotation != null)
            {
                if (a.rotation == null || !a.rotation.Equals(b.rotation))
                {
                    return new DifferenceString("Rotation changed", a.displayName + " Rotation changed");
                }
            }
            if (a.position != null || b.position != null)
            {
                if (a.position == null || !a.position.Equals(b.position))
                {
                    return new DifferenceString("Position changed", a.displayName + " Position changed");
                }
            }
            if (a.scale != null || b.scale != null)
            {
                if (a.scale == null || !a.scale.Equals(b.scale))
                {
                    return new DifferenceString("Scale changed", a.displayName + " Scale changed");
                }
            }
            if (a.color != b.color)
            {
                return new DifferenceString("Color changed", a.displayName + " color changed");
            }
            var animationDifferent = differenceWithEquals(a.animationKeyFrames, b.animationKeyFrames, "Animation", stringFromNode(a));
            if (animationDifferent != null) { return animationDifferent; };
            var commandDifferent = differenceWithEquals(a.command, b.command, "Action", stringFromNode(a));
            if (commandDifferent != null) { return commandDifferent; };

            return null;
        }

        /// <summary>
        /// Null-aware comparison for IEquatable fields. The value text names the parent when one is
        /// given, so variableName "Animation" with parent "Object Door" and a null a gives
        /// "Animation added to Object Door".
        /// </summary>
        private static DifferenceString differenceWithEquals<T>(T a, T b, string variableName, string parentName = null) where T : IEquatable<T>
        {
            if (a == null)
            {
                if (b == null)
                {
                    return null;
                }
                return new DifferenceString(variableName + " added", variableName + " added" + (parentName != null ? " to " + parentName : string.Empty));
            }
            if (b == null)
            {
                return new DifferenceString(variableName + " deleted", variableName + " deleted" + (parentName != null ? " from " + parentName : string.Empty));
            }
            if (a.Equals(b))
            {
                return null;
            }
            return new DifferenceString(variableName + " changed", parentName + " " + variableName + " changed");
        }

        public static string stringFromNode(Node n)
        {
            return typeStringFromNode(n) + " " + n.displayName;
        }

        /// <summary>
        /// Only "ModelGroup" is labelled Group; every other type, including null, which a C# string
        /// switch sends to default, is Object.
        /// </summary>
        public static string typeStringFromNode(Node n)
        {
            switch (n.type)
            {
                case "ModelGroup":
                    return "Group";
                default:
                    return "Object";
            }
        }

        /// <summary>
        /// Merges the edit-button flag and the branding settings one attribute at a time. The
        /// branding object is read on all three sides, so each side must have one.
        /// </summary>
        public static bool merge(Premium self, Premium baseVersion, Premium onlineVersion, MergeManager m)
        {
            if (!preMergeStep(self, baseVersion, onlineVersion, m))
            {
                return m.hasMergeChanges();
            }
            mergeAttribute(self.removeEditButton, baseVersion.removeEditButton, onlineVersion.removeEditButton, m, "remove edit button", x => self.removeEditButton = x);
            mergeAttribute(self.branding.useWhiteLabel, baseVersion.branding.useWhiteLabel, onlineVersion.branding.useWhiteLabel, m, "branding white label switch", x => self.branding.useWhiteLabel = x);
            mergeAttribute(self.branding.brandingWebsiteUrl, baseVersion.branding.brandingWebsiteUrl, onlineVersion.branding.brandingWebsiteUrl, m, "branding website URL", x => self.branding.brandingWebsiteUrl = x);
            mergeAttribute(self.branding.brandingLogoUrl, baseVersion.branding.brandingLogoUrl, onlineVersion.branding.brandingLogoUrl, m, "branding logo URL", x => self.branding.brandingLogoUrl = x);
            mergeAttribute(self.branding.isBranded, baseVersion.branding.isBranded, onlineVersion.branding.isBranded, m, "is branded", x => self.branding.isBranded = x);
            return true;
        }

        /// <summary>
        /// Merges the project settings one attribute at a time, so unrelated local and online
        /// changes both survive without a conflict.
        /// </summary>
        public static bool merge(Settings self, Settings baseVersion, Settings onlineVersion, MergeManager m)
        {
            if (!preMergeStep(self, baseVersion, onlineVersion, m))
            {
                return m.hasMergeChanges();
            }
            mergeAttribute(self.showStatistics, baseVersion.showStatistics, onlineVersion.showStatistics, m, "show statistics", x => self.showStatistics = x);
            mergeAttribute(self.opcuaServerUrl, baseVersion.opcuaServerUrl, onlineVersion.opcuaServerUrl, m, "OPC UA server URL", x => self.opcuaServerUrl = x);
            mergeAttribute(self.opcuaEnabled, baseVersion.opcuaEnabled, onlineVersion.opcuaEnabled, m, "OPC UA enabled", x => self.opcuaEnabled = x);
            mergeAttribute(self.projectFormatVersion, baseVersion.projectFormatVersion, onlineVersion.projectFormatVersion, m, "project format version", x => self.projectFormatVersion = x);
            mergeAttribute(self.jwAppVersion, baseVersion.jwAppVersion, onlineVersion.jwAppVersion, m, "Job Walk App version", x => self.jwAppVersion = x);
            // The local unit system is copied and written back after the merge; the merge's setter
            // updates the copy too, so an online value chosen by the merge is kept.
            string unitSystem = self.unitSystem;
            mergeAttribute(unitSystem, baseVersion.unitSystem, onlineVersion.unitSystem, m, "unit system", x => self.unitSystem = unitSystem = x);
            self.unitSystem = unitSystem;

            return true;
        }

        /// <summary>
        /// Merges the marker dimensions as a pair and the slice list as one combined attribute.
        /// temp copies i because a C# for loop shares one variable across iterations; without the
        /// copy every setter would write to the index after the last slice.
        /// </summary>
        public static bool merge(MarkerV2 self, MarkerV2 baseVersion, MarkerV2 onlineVersion, MergeManager m)
        {
            if (!preMergeStep(self, baseVersion, onlineVersion, m))
            {
                return m.hasMergeChanges();
            }
            mergeAttribute(new[] { self.dimX, self.dimY }, new[] { baseVersion.dimX, baseVersion.dimY },
                new[] { onlineVersion.dimX, onlineVersion.dimY }, m, "dimensions of marker", new Action<int>[] { x => self.dimX = x, x => self.dimY = x });
            mergeAttribute(self.thumbnail, baseVersion.thumbnail, onlineVersion.thumbnail, m, "marker thumbnail", x => self.thumbnail = x);
            mergeAttribute(self.onServer, baseVersion.onServer, onlineVersion.onServer, m, "on server", x => self.onServer = x);
            if (mergeNullObjects(self.slices, baseVersion.slices, onlineVersion.slices, m) == MergeRes.onlineUsed)
            {
                self.slices = onlineVersion.slices;
            }
            Action<string>[] sliceActions = new Action<string>[self.slices.Count];
            for (int i = 0; i < self.slices.Count; i++)
            {
                int temp = i;
                sliceActions[i] = x => self.slices[temp] = x;
            }
            // The slice lists are compared index by index up to the local length. Any conflicting
            // index makes the whole list a single conflict, and choosing online writes every
            // index.
            mergeAttribute(self.slices.ToArray(), baseVersion.slices.ToArray(), onlineVersion.slices.ToArray(), m, "marker slices", sliceActions);
            return true;
        }

        /// <summary>
        /// Camera height is merged as one attribute; walls and lines are value lists matched by
        /// uniqueId, with conflicts reported using their own texts.
        /// </summary>
        public static bool merge(MeasurementTools self, MeasurementTools baseVersion, MeasurementTools onlineVersion, MergeManager m, string slideName)
        {
            if (!preMergeStep(self, baseVersion, onlineVersion, m))
            {
                return m.hasMergeChanges();
            }
            mergeAttribute(self.cameraHeight, baseVersion.cameraHeight, onlineVersion.cameraHeight, m, "Camera height", x => self.cameraHeight = x);
            if (mergeNullObjects(self.walls, baseVersion.walls, onlineVersion.walls, m) == MergeRes.onlineUsed)
            {
                self.walls = onlineVersion.walls;
            }
            mergeLists(self.walls, baseVersion.walls, onlineVersion.walls, "wall", x => x.uniqueId, m);
            if (mergeNullObjects(self.lines, baseVersion.lines, onlineVersion.lines, m) == MergeRes.onlineUsed)
            {
                self.lines = onlineVersion.lines;
            }
            mergeLists(self.lines, baseVersion.lines, onlineVersion.lines, "line", x => x.uniqueId, m);
            return true;
        }

        public static bool merge(MarkerV3 self, MarkerV3 baseVersion, MarkerV3 onlineVersion, MergeManager m)
        {
            if (!preMergeStep(self, baseVersion, onlineVersion, m))
            {
                return m.hasMergeChanges();
            }
            // Slices are compared by sequence; a null on only one side counts as different. The
            // rest of the marker, such as thumbnail, image and name, follows the slices.
            var decision = checkAutomergeAttribute(self.slices, baseVersion.slices, onlineVersion.slices, (a, b) => a == null ? b == null : (b != null && a.SequenceEqual(b)));
            switch (decision)
            {
                case MergeRes.conflict:
                    var conflict = m.registerNewMergeConflict();
                    conflict.mergeCaption = "Conflicting marker in " + m.getCurrentPath();
                    if (self.slices == null)
                    {
                        conflict.localInfoText = "Marker deleted";
                    } else
                    {
                        conflict.localInfoText = "Marker changed";
                        conflict.localImgUrl = self.thumbnail;
                    }
                    if (onlineVersion.slices == null)
                    {
                        conflict.onlineInfoText = "Marker deleted";
                    }
                    else
                    {
                        conflict.onlineInfoText = "Marker changed";
                        conflict.onlineImgUrl = onlineVersion.thumbnail;
                    }
                    conflict.useOnlineVersion = () =>
                    {
                        self.slices = onlineVersion.slices;
                        self.thumbnail = onlineVersion.thumbnail;
                        self.originImageUrl = onlineVersion.originImageUrl;
                        self.rotation = onlineVersion.rotation;
                        self.name = onlineVersion.name;
                    };
                    break;
                case MergeRes.onlineUsed:
                    self.slices = onlineVersion.slices;
                    self.thumbnail = onlineVersion.thumbnail;
                    self.originImageUrl = onlineVersion.originImageUrl;
                    self.rotation = onlineVersion.rotation;
                    self.name = onlineVersion.name;
                    break;
                default:
                    // Reached for noChange and localUsed on the slices: rotation is then merged
                    // alone, with string matching turned off.
                    mergeAttribute(self.rotation, baseVersion.rotation, onlineVersion.rotation, m, "rotation", x => self.rotation = x, false);
                    break;

            }
            return true;
        }

        /// <summary>
        /// Merges the photo through its local file reference, after the gate has handled a photo
        /// missing on one side.
        /// </summary>
        public static bool merge(LocalMarkerV3Photo self, LocalMarkerV3Photo baseVersion, LocalMarkerV3Photo onlineVersion, MergeManager m)
        {
            if (!preMergeStep(self, baseVersion, onlineVersion, m))
            {
                return m.hasMergeChanges();
            }
            return merge(self.localPhotoFile, baseVersion.localPhotoFile, onlineVersion.localPhotoFile, m);
        }

        /// <summary>
        /// Merges the dimensions as a pair and the source paths as a value list keyed by the path
        /// itself.
        /// </summary>
        public static bool merge(SlicePack self, SlicePack baseVersion, SlicePack onlineVersion, MergeManager m)
        {
            if (!preMergeStep(self, baseVersion, onlineVersion, m))
            {
                return m.hasMergeChanges();
            }
            mergeAttribute(new[] { self.dimX, self.dimY }, new[] { baseVersion.dimX, baseVersion.dimY },
                new[] { onlineVersion.dimX, onlineVersion.dimY }, m, "dimensions of marker", new Action<int>[] { x => self.dimX = x, x => self.dimY = x });
            if (mergeNullObjects(self.sources, baseVersion.sources, onlineVersion.sources, m) == MergeRes.onlineUsed)
            {
                self.sources = onlineVersion.sources;
            }
            mergeLists(self.sources, baseVersion.sources, onlineVersion.sources, "source path", x => x, m);
            return true;
        }

        /// <summary>
        /// Folds results per part. Any conflict, or localUsed on one part with onlineUsed on
        /// another, gives conflict; otherwise the one side that changed wins, and noChange parts
        /// are ignored. Example: [noChange, localUsed, localUsed] gives localUsed, [onlineUsed,
        /// localUsed] gives conflict, and an empty array gives noChange.
        /// </summary>
        public static MergeRes combineMergeResults(MergeRes[] res)
        {
            var result = MergeRes.noChange;
            foreach (var localResult in res)
            {
                if (localResult == MergeRes.conflict)
                {
                    return MergeRes.conflict;
                }
                else if (localResult == MergeRes.localUsed)
                {
                    if (result == MergeRes.onlineUsed)
                    {
                        return MergeRes.conflict;
                    }
                    result = MergeRes.localUsed;
                }
                else if (localResult == MergeRes.onlineUsed)
                {
                    if (result == MergeRes.localUsed)
                    {
                        return MergeRes.conflict;
                    }
                    result = MergeRes.onlineUsed;
                }
            }
            return result;
        }

        /// <summary>
        /// Merges one node, recursing into child nodes first, then visibility, transform, action,
        /// color, name and animation.
        /// </summary>
        public static bool merge(Node self, Node baseVersion, Node onlineVersion, MergeManager m) //merges node recursivley
        {
            if (!preMergeStep(self, baseVersion, onlineVersion, m))
            {
                return m.hasMergeChanges();
            }

            // Only logs when a local source file exists and differs from online; the file
            // reference itself is not merged.
            if (self.localSrc.isNotNullAndExists() && !self.localSrc.Equals(onlineVersion.localSrc))
            {
                Debug.LogError("File in Node " + self.getID() + " was changed.");
            }

            if (mergeNullObjects(self.nodes, baseVersion.nodes, onlineVersion.nodes, m) == MergeRes.onlineUsed)
            {
                self.nodes = onlineVersion.nodes;
            }
            mergeLists<Node, string>(self.nodes, baseVersion.nodes, onlineVersion.nodes, MergeExtensions.typeStringFromNode, m, x => x.getID(), (l, b, o, mm) =>
            {
                merge(l, b, o, mm);
            });

            mergeAttribute(self.showOnDefault, baseVersion.showOnDefault, onlineVersion.showOnDefault, m, "show on default", x => self.showOnDefault = x);
            // 2D items merge position and scale only, while other nodes include rotation; either
            // way the parts form one group, so one conflict covers the whole transform.
            if (self.type == "2dModel" || self.modelSource == "dropped_2d_tool")
            {
                mergeAttribute(new[] { self.position, self.scale }, new[] { baseVersion.position, baseVersion.scale },
                    new[] { onlineVersion.position, onlineVersion.scale }, m, "position of Object", new Action<Float4>[] { x => self.position = x, x => self.scale = x });
            }
            else
            {
                mergeAttribute(new[] { self.position, self.rotation, self.scale }, new[] { baseVersion.position, baseVersion.rotation, baseVersion.scale },
                        new[] { onlineVersion.position, onlineVersion.rotation, onlineVersion.scale }, m, "position of Object", new Action<Float4>[] { x => self.position = x, x => self.rotation = x, x => self.scale = x });
            }
            // An action missing on one side gets its own conflict text or takes online. Otherwise
            // the command's own merge runs, and its gate handles nulls.
            switch (mergeNullObjects(self.command, baseVersion.command, onlineVersion.command, m))
            {
                case MergeRes.conflict:
                    var conflict = m.registerNewMergeConflict();
                    conflict.mergeCaption = "Conflicting action object in " + m.getCurrentPath();
                    if (self.command == null)
                    {
                        conflict.localInfoText = "Action deleted";
                    }
                    else
                    {
                        conflict.localInfoText = "Action changed";
                    }
                    if (onlineVersion.command == null)
                    {
                        conflict.onlineInfoText = "Action deleted";
                    }
                    else
                    {
                        conflict.onlineInfoText = "Action changed";
                    }
                    conflict.useOnlineVersion = () =>
                    {
                        self.command = onlineVersion.command;
                    };
                    break;
                case MergeRes.onlineUsed:
                    self.command = onlineVersion.command;
                    m.signalMerge();
                    break;
                default:
                    merge(self.command, baseVersion.command, onlineVersion.command, m);
                    break;
            }

            mergeAttribute(self.color, baseVersion.color, onlineVersion.color, m, "color", x => self.color = x);
            mergeAttribute(self.displayName, baseVersion.displayName, onlineVersion.displayName, m, "display name", x => self.displayName = x);
            mergeAttribute(self.animationKeyFrames, baseVersion.animationKeyFrames, onlineVersion.animationKeyFrames, m, "animation", x => self.animationKeyFrames = x);
            return true;
        }

        /// <summary>
        /// Merges a file reference by its path only.
        /// </summary>
        public static bool merge(this FileX self, FileX baseVersion, FileX onlineVersion, MergeManager m)
        {
            if (!preMergeStep(self, baseVersion, onlineVersion, m))
            {
                return m.hasMergeChanges();
            }
            // Path strings also get the containment fallback, so a path that contains the other
            // side's path wins a conflict.
            mergeAttribute(self.path, baseVersion.path, onlineVersion.path, m, "path", x => self.path = x);
            return true;
        }

        /// <summary>
        /// Returns true when the names differed before merging or the value merge reports true,
        /// which it does whenever its gate lets it through.
        /// </summary>
        public static bool merge(HoloCommand self, HoloCommand baseVersion, HoloCommand onlineVersion, MergeManager m)
        {
            if (!preMergeStep(self, baseVersion, onlineVersion, m))
            {
                return m.hasMergeChanges();
            }
            var isModified = !self.name.Equals(onlineVersion.name);
            mergeAttribute(self.name, baseVersion.name, onlineVersion.name, m, "name", x => self.name = x);

            isModified |= merge(self.value, baseVersion.value, onlineVersion.value, m);

            return isModified;
        }

        /// <summary>
        /// Merges every field of the action value separately, so a local url change and an online
        /// info text change both survive without a conflict.
        /// </summary>
        public static bool merge(HoloCommandValue self, HoloCommandValue baseVersion, HoloCommandValue onlineVersion, MergeManager m)
        {
            if (!preMergeStep(self, baseVersion, onlineVersion, m))
            {
                return m.hasMergeChanges();
            }
            mergeAttribute(self.slideNr, baseVersion.slideNr, onlineVersion.slideNr, m, "slide number", x => self.slideNr = x);
            mergeAttribute(self.telNumber, baseVersion.telNumber, onlineVersion.telNumber, m, "telephone number", x => self.telNumber = x);
            mergeAttribute(self.url, baseVersion.url, onlineVersion.url, m, "url", x => self.url = x);
            mergeAttribute(self.info, baseVersion.info, onlineVersion.info, m, "info text", x => self.info = x);
            mergeAttribute(self.warningText, baseVersion.warningText, onlineVersion.warningText, m, "warning text", x => self.warningText = x);
            mergeAttribute(self.urlToAudio, baseVersion.urlToAudio, onlineVersion.urlToAudio, m, "url to audio", x => self.urlToAudio = x);
            mergeAttribute(self.fileName, baseVersion.fileName, onlineVersion.fileName, m, "filename", x => self.fileName = x);
            mergeAttribute(self.urlToFile, baseVersion.urlToFile, onlineVersion.urlToFile, m, "url to file", x => self.urlToFile = x);
            mergeAttribute(self.fileType, baseVersion.fileType, onlineVersion.fileType, m, "file type", x => self.fileType = x);
            mergeAttribute(self.mailAddress, baseVersion.mailAddress, onlineVersion.mailAddress, m, "mail address", x => self.mailAddress = x);
            mergeAttribute(self.autoplay, baseVersion.autoplay, onlineVersion.autoplay, m, "autoplay", x => self.autoplay = x);
            mergeAttribute(self.repeat, baseVersion.repeat, onlineVersion.repeat, m, "repeat", x => self.repeat = x);
            mergeAttribute(self.newIframe, baseVersion.newIframe, onlineVersion.newIframe, m, "newIframe", x => self.newIframe = x);

            // Group ids are their own keys, so as with tags no conflict can arise and the callback
            // only logs.
            mergeLists(self.groupIDs, baseVersion.groupIDs, onlineVersion.groupIDs, x => x, (a, b) =>
            {
                Log.e("Merge conflict in groupIDs of HoloCommandValue. This should not be possible.");

            }, false);

            return true;
        }

        /// <summary>
        /// Builds a readable path through the parent slides, such as "Level 1 -&gt; Kitchen" for
        /// scene Kitchen on sheet Level 1.
        /// </summary>
        private static string getPathThroughParentsToSlide(Slide self)
        {
            var parent = self.getParentSlide();
            if (parent != null)
            {
                return getPathThroughParentsToSlide(parent) + " -> " + self.slideName;
            }
            return self.slideName;
        }

        /// <summary>
        /// Searches the whole node tree of the slide for the id.
        /// </summary>
        public static Node getNodeForId(Slide slideParent, string nodeId)
        {
            return getNodeForIdInList(slideParent.nodes, nodeId);
        }

        /// <summary>
        /// Searches depth-first: each top-level node and then its subtree, before the next
        /// top-level node, returning the first match. Example: for nodes [A with child B, C], a
        /// search for C visits A, B, then C.
        /// </summary>
        public static Node getNodeForIdInList(List<Node> nodes, string nodeId)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                var n = nodes[i];
                if (n.getID() == nodeId)
                {
                    return n;
                }
                var res = findNodeByNodeId(n, nodeId);
                if (res != null)
                {
                    return res;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches one node and its descendants recursively. Returns null when the id is absent or
        /// when the node has no child list.
        /// </summary>
        public static Node findNodeByNodeId(Node node, string nodeId)
        {
            if (node.getID() == nodeId)
            {
                return node;
            }
            Node result = null;
            if (node.nodes != null)
            {
                for (int i = 0; i < node.nodes.Count; i++)
                {
                    result = findNodeByNodeId(node.nodes[i], nodeId);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return result;
        }

    }
}
