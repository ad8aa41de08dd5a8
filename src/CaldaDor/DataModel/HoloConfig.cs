/*
 * Holds the settings shared by holo views: a model loader, a download task queue, a show flag, a
 * callback that builds a UnityAction for a node, file and GameObject, and a handler for pointer
 * clicks on a sphere.
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CaldaDor.DataModel
{
    public class HoloConfig
    {
        public bool show;
        public UcModelLoader.ModelLoader modelLoader;
        public TaskQueue<bool> downloadQueue;

        public HoloConfig(UcModelLoader.ModelLoader modelLoader, TaskQueue<bool> downloadQueue)
        {
            this.modelLoader = modelLoader;
            this.downloadQueue = downloadQueue;
        }

        internal System.Func<Node, FileX, GameObject, UnityAction> onCreateCommandForNode;
        internal UnityAction<PointerEventData> onClickCommandOnSphere;
    }
}
