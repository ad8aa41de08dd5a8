using System;
using System.Collections.Generic;
using System.Linq;
using UcAfterLife;
using CaldaDor;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Main screen listing projects on the device; each item pairs a project with a flag this class
/// never reads.
/// </summary>
internal class OfflineViewerMainScreenUI : UiScreen, CrudListEvents<Pair<Project, bool>> {


    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
    {
        // use project list from ProjectStatusManager
		FilterableList<Pair<Project, bool>> projectList = ZentaFen.ProjectStatusManager.getTours ();

		GameObject content = f.newDefaultVerticalContainer (target);
		bool hasButtonsAtBottom = false;
		bool canBeConfigured = true;
		// The config's third flag is allowDelete: a row's delete icon reaches onRemoveRequest.
		bool allowAddEditDeleteItems = true;
		string listTitle = "Offline Projects";
        // [add | edit | delete | select]

		GameObject crudScreenUi = CrudListFactory.newCrudList<Project> (f, ui, this, projectList, listTitle, new CrudListFactory.CrudListConfig(hasButtonsAtBottom, canBeConfigured, allowAddEditDeleteItems));
		target.addChild (crudScreenUi);

		// Reloads the list whenever the screen's lifecycle listener fires, so projects downloaded
		// or removed elsewhere show up on return.
		target.GetOrAddComponent<LifecycleListener> ().setup(() => {
			projectList.refreshList();
		});
    }
    public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<Project, bool>> selectedItems){
        return false;
    }
    /// <summary>
    /// Deletes the project files from the device before dropping the entry from the list; returning
    /// true reports the removal as handled.
    /// </summary>
    public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<Project, bool>> l, IEnumerable<Pair<Project, bool>> itemsToRemove){
        itemsToRemove.ForEach(it => {
            ZentaFen.ProjectStatusManager.deleteHoloFromDevice(it.first);
            l.Remove(it);
        });
        return true;
    }

    /// <summary>
    /// Screen that takes a project id or a share link and starts the download for it.
    /// </summary>
    public class AddOfflineProjectUI : UiScreen
    {
    
        FilterableList<Pair<Project, bool>> l;
        string projId;
    
        public AddOfflineProjectUI(FilterableList<Pair<Project, bool>> l){
            this.l = l;
        }
    
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            GameObject vert = f.newDefaultVerticalScreen (ui, target, "Add New Project");
            GameObject projectIdInputField = f.newInputFieldV2 ("Project ID or Share Link*", 1, string.Empty, inputText => 
            {
                // Returning false keeps the dialog open and shows the toast; a valid entry is
                // stored for the DOWNLOAD button.
                string projId = getProjectId(inputText);
                if(projId == null){
                    SimpleUi.UI.Toast.show("Please enter a valid URL or project ID");
                    return false;
                }
                this.projId = projId;
                return true;
            });
            vert.addChild (projectIdInputField);
    
            vert.addChild(f.newCancelOkButtonsV2(ui, "DOWNLOAD", () => {
                AfterLifeHelper.downloadProjectAssets(ui, projId);
            }), false, false);
        }
    
        /// <summary>
        /// Pulls the "p" query parameter out of a share link, for example "...?p=abc" gives "abc".
        /// Any input without "p=", including empty text, is returned unchanged. Null comes back for
        /// null input and for text with "p=" that is not an absolute URI.
        /// </summary>
        private string getProjectId(string inputText){
            if(inputText.isNullOrEmpty() == false && inputText.Contains("p=")){
                Uri uri;
                if (!Uri.TryCreate(inputText, UriKind.Absolute, out uri)) return null;
                Dictionary<string, string> paramList = uri.getQueryParams();
                if(paramList.isNullOrEmpty())
                    return inputText;
                else{
                    // A query with parameters but no "p" key, such as "?xp=1", gives the input back.
                    string projId;
                    paramList.TryGetValue ("p", out projId);
                    if (projId.isNullOrEmpty () == false) {
                        return projId;
                    }
                    return inputText;
                }
            }
            return inputText;
        }
    }

    public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<Project, bool>> l){
        return ui.show(new AddOfflineProjectUI(l), false);
    }

    public bool onSingleItemClicked (SimpleUiScreen ui, Pair<Project, bool> clickedItem){

            // A missing slide container means the files on the device are unusable, so the
            // download-failed overlay is shown instead of opening.
            if(ZentaFen.TourManager.getSlideContainer(clickedItem.first) == null)
            {
                TransparentOverlay.showOverlay(AfterLifeHelper.OnDownloadFailed);
            }
            else
            {
                if (HoloModelExtensions.isStatusSynced(clickedItem.first) == true)
                {
                    ZentaFen.TourManager.getSlideContainer(clickedItem.first);
                    AfterLifeHelper.openZenteRioViewer (ui, clickedItem.first);
                }
                //if status is not saved as "waiting to download", user can click it but nothing ever happens. This fixes this
                else if (HoloModelExtensions.isStatusNeedToDownload(clickedItem.first))
                {
                    AfterLifeHelper.downloadProjectAssets (ui, clickedItem.first.id);
                }
            }

        // Always true, so the click counts as handled even when the status neither is synced nor
        // needs a download.
        return true;
    }

    /// <summary>
    /// No filtering: every item matches any search text.
    /// </summary>
    public bool onSearchFilterRequest(Pair<Project, bool> elem, string searchString){
        return true;
    }
}
