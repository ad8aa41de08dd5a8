/*
 * Shows online projects as a checklist with a select-all checkbox in the action bar, a search
 * field and a footer holding open-in-browser, share and download buttons. Each CheckedListItem row
 * reports a toggle to the ProjectChecklist that ui reports as the current modifier, through
 * updateFooter. updateFooter keeps a running count of checked rows and passes it to
 * showDownloadButton. Download is enabled while the count is above zero, and share and
 * open-in-browser are enabled only when the count is exactly one and a project is given. The
 * download button's dialog recounts checked projects and their size, and confirming closes the
 * screen and calls onSelectionDone. The static theme colour is shared by all instances and rows.
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.UI.Helper;
using UnityEngine;

using UnityEngine.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.Animations;
using CyneZo;

public class ProjectChecklist : UiScreen
{
	/// <summary>
	/// Every constructor overwrites this with themeP, and new rows tint their icon with whatever
	/// value it holds when they are built.
	/// </summary>
	public static Color theme = ColorUtil.HexToColor("2e90c3");
	FilterableList<Pair<Project, bool>> projectList;
	private Func<bool> onSelectionDone;
	private Func<bool,bool> onSelectAllSaved;
	string iconDownloadButton;
    string iconShareButton;
    string iconOpenBrowserButton;
    private Func<bool,SimpleUiFactory,bool> onSelectAllValueChanged;
	private GameObject downloadButton;
	/// <summary>
	/// Running count of checked rows: updateFooter moves it by one and select-all resets it by
	/// recounting through getSelectedProj.
	/// </summary>
	private int countOfSelectedProjects;
	private GameObject footer;
	private GameObject shareButton;
	private GameObject openInBrowserButton;

    public ProjectChecklist(List<Pair<Project, bool>> projectList, Color themeP, Func<bool> onSelectionDone, string iconDownloadButton, string ic_shareButt, string ic_openBrowserButt)
	{
		if(this.projectList == null)
		{
			this.projectList = new FilterableList<Pair<Project, bool>>(projectList);
		}
		this.onSelectionDone = onSelectionDone;
		this.iconDownloadButton = iconDownloadButton;
        this.iconOpenBrowserButton = ic_openBrowserButt;
        this.iconShareButton = ic_shareButt;
        ProjectChecklist.theme = themeP;
        // Accepts every value the select-all checkbox reports.
        onSelectAllSaved = onSelectAll => {
            return true;
        };
        onSelectAllValueChanged = (allProjectsSelected, f) => {
            // Iterates the filterable field, so only the rows shown under the current search change.
            for(int i = 0; i < this.projectList.Count; i++)
            {
                Pair<Project, bool> pair = this.projectList.get(i);
                // Projects that are downloading or uploading keep their current flag.
                if (!pair.first.isStatusDownloading() && !pair.first.isStatusUploading())
                {
                    pair.setSecond(allProjectsSelected);
                }
            }
            // Recounts the checked pairs so the running counter agrees with the list again.
            getSelectedProj(selected => countOfSelectedProjects = selected.first);
            // The unqualified projectList here is the constructor parameter, so the count passed
            // is the caller's full list size or zero rather than the recount. A null project turns
            // share and open-in-browser off.
            showDownloadButton(f, (allProjectsSelected ? projectList.Count : 0), null);
            this.projectList.refreshList();
            return true;
        };
	}

	public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
	{
		// Set on the factory before any widget is built, so these colours apply to everything
		// created below.
		f.colorBg = Color.white;
		f.colorButtonText = Color.white;
		GameObject actionbar = f.newActionbar(ui, "Holobuilder Projects");
		if(projectList.Count == 0)
		{
			GameObject container = f.newDefaultVerticalContainer(target);
			container.aEx_addChild(actionbar);
			GameObject horizontalPanel = container.aEx_addChild(f.newHorizontalPanel(15, 15));
			horizontalPanel.aEx_addChild(f.newTextCaption("Currently there are no online projects that haven't been downloaded to your device", 20));
		}
		else
		{
			target.aEx_addChild(newListUiForOnlineProjects(ui, f, actionbar));
		}
	}

	GameObject newListUiForOnlineProjects(SimpleUiScreen ui, SimpleUiFactory f, GameObject actionBar)
	{
		GameObject panel = f.newVerticalPanel();
		panel.aEx_addChild(actionBar);
		// The checkbox starts checked only when every pair is already flagged, and its changes go
		// to onSelectAllValueChanged with this factory.
		actionBar.aEx_addChild(f.newCheckbox(null, isAllProjectsSelected(), onSelectAllSaved, isChecked => onSelectAllValueChanged(isChecked, f)));
		var horizontalLayoutGroup = actionBar.aEx_GetOrAddComponent<HorizontalLayoutGroup>();
		// padding is a RectOffset, a reference type, so setting top and bottom on this local
		// changes the layout group itself.
		var hlgPadding = horizontalLayoutGroup.padding;
		hlgPadding.top = 0;
		hlgPadding.bottom = 0;
		addSearchPanel(projectList, f, panel);

        footer = f.newHorizontalPanel(TextAnchor.MiddleCenter);
        footer.aEx_GetOrAddComponent<Image>().color = "#000000CF".HexToColor();

        setupShareButton(ui, f);
        setupOpenInBrowserButton(ui, f);
        setupDownloadButton(ui, f);

        // Runs after all three icons exist. Share and open-in-browser start non-interactive, and
        // download stays disabled until a row is checked.
        initButtonsOpenWebShare();
        activateDownloadButton(false);

        footer.aEx_addChild(openInBrowserButton);
        footer.aEx_addChild(shareButton);
        footer.aEx_addChild(downloadButton);

        return f.createListUi<Pair<Project, bool>, CheckedListItem>(ui, projectList, panel, footer);
	}

    void setupOpenInBrowserButton(SimpleUiScreen ui, SimpleUiFactory f)
    {
        // Created without a click handler; showShareAndOpeninBrowserButt attaches one once a
        // single project is selected.
        openInBrowserButton = f.newIcon(iconOpenBrowserButton, null);
    }

    void setupShareButton(SimpleUiScreen ui, SimpleUiFactory f)
    {
        shareButton = f.newIcon(iconShareButton, null);
    }

    void initButtonsOpenWebShare()
    {
        // The Button added here is the one enableShareAndOpenInBrowserButt later finds with
        // GetComponent.
        var buttonOpenInBrowser = openInBrowserButton.AddComponent<Button>();
        buttonOpenInBrowser.interactable = false;

        var buttonShare = shareButton.AddComponent<Button>();
        buttonShare.interactable = false;
    }

    void setupDownloadButton(SimpleUiScreen ui, SimpleUiFactory f)
    {
		this.downloadButton = f.newIcon(iconDownloadButton, a => {
			DialogBoxOverlay.showOverlay((db_ui, db_f, db_target) => {

				// The dialog body recounts at the moment it opens, so it reflects the flags at
				// click time rather than the running counter.
				getSelectedProj(totalSize =>
				{
					// For example, three checked projects totalling 2500 give "Start download of 3
					// project(s), which required 2 MB of storage on this device?".
					string message = "Start download of " + totalSize.first + " project(s), which required " + totalSize.second + " MB of storage on this device?";
					if(totalSize.first == 0)
					{
						// The Download action is still offered with this message; it then closes
						// the screen and calls onSelectionDone as usual.
						message = "Nothing to download";
					}
					db_target.aEx_addChild(db_f.newText(message));
				});
			}, "Download", () => {
				if(ui.saveAndCloseScreen())
				{
					onSelectionDone?.Invoke();
				}
			}, "Cancel");
		});
    }

	void addSearchPanel(FilterableList<Pair<Project, bool>> tourListItems, SimpleUiFactory f, GameObject verticalPanelHeader)
    {
		GameObject horizontalPanel = verticalPanelHeader.aEx_addChild(f.newHorizontalPanel());
		GameObject searchRow = horizontalPanel.aEx_addChild(f.newInputField("Search", 1f, string.Empty,
		null, newValue =>
		{
			// Both the name and the typed text are lowered, so matching ignores case.
			tourListItems.setFilter(m => m.first.name.ToLower().Contains(newValue.ToLower()));
		}));
		// Clicking the search icon moves focus into the search field and starts text entry.
		horizontalPanel.aEx_addChild(f.newIcon("RenraVo/SimpleUi/Icons/white/toolbar/ic_search_white_48dp", a => {
			var inputField = searchRow.GetComponentInChildren<InputField>();
			inputField.Select();
			inputField.ActivateInputField();
		}));
    }

	/// <summary>
	/// Walks projectList through Count and get, the same view as the select-all loop, and passes
	/// the number of checked pairs and their size to the callback.
	/// </summary>
	void getSelectedProj(Action<Pair<int, int>> totalSize)
	{
		int amountOfSelectedProjects = 0;
		double selectedTotalSize = 0;
		for (int i = 0; i < projectList.Count; i++) {
			if (projectList.get(i).second == true) {
				amountOfSelectedProjects++;
				selectedTotalSize += projectList.get(i).first.totalSize;
			}
		}
		if (totalSize != null) {
			// The sum is kept as a double, then truncated to int and divided by 1000 with integer
			// division: sizes 1500 and 700 give 2200 and then 2.
			int selectedTotalSizeInMB = ((int)selectedTotalSize) / 1000;
			totalSize.Invoke(new Pair<int, int>(amountOfSelectedProjects, selectedTotalSizeInMB));
		}
	}
    /// <summary>
    /// Returns true for an empty list, and false at the first unchecked pair.
    /// </summary>
    public bool isAllProjectsSelected()
    {
        for (int i = 0; i < projectList.Count; i++)
        {
            if (projectList.get(i).second == false)
            {
                return false;
            }
        }
        return true;
    }

	/// <summary>
	/// Keeps a running counter rather than recounting, so it drifts from the list if a refused
	/// toggle changes checks without passing through here; select-all resets it by recounting.
	/// </summary>
	void updateFooter(SimpleUiFactory f, bool newValue, Project proj)
	{
		if (newValue) {
			countOfSelectedProjects++;
		} else {
			countOfSelectedProjects--;
		}

		showDownloadButton(f, countOfSelectedProjects, proj);
	}

	/// <summary>
	/// The countOfSelectedProjects parameter shadows the field; proj is the project whose row
	/// triggered the call, or null from select-all.
	/// </summary>
	void showDownloadButton(SimpleUiFactory f, int countOfSelectedProjects, Project proj)
	{
		if (downloadButton != null) {
			if (countOfSelectedProjects > 0) {
				activateDownloadButton(true);
			} else {
				activateDownloadButton(false);
			}
		}
        if (countOfSelectedProjects == 1 && proj != null)
        {
            showShareAndOpeninBrowserButt(f, proj);
        }
        else
        {
            enableShareAndOpenInBrowserButt(false);
        }
		// The footer animation is optional; when it is present, every count change fades the
		// footer in.
		UiTranslateAnimation translateAnim = footer.GetComponent<UiTranslateAnimation>();
		if(translateAnim != null)
		{
			translateAnim.fadeIn();
		}
	}

	void activateDownloadButton(bool activate)
	{
		if (downloadButton != null) {
			Button buttonDownload = downloadButton.GetComponent<Button>();
			buttonDownload.interactable = activate;
		}
	}

    void enableShareAndOpenInBrowserButt(bool activate)
    {
        if(shareButton != null)
        {
            var buttonShare = shareButton.GetComponent<Button>();
            buttonShare.interactable = activate;
        }
        if(openInBrowserButton != null)
        {
            var buttonOpenNBrowser = openInBrowserButton.GetComponent<Button>();
            buttonOpenNBrowser.interactable = activate;
        }
    }

    void showShareAndOpeninBrowserButt(SimpleUiFactory f, Project proj)
    {
        // Binds click handlers that capture this proj, so share and open-in-browser act on the
        // project passed in the latest call.
        if(shareButton != null)
        {
            f.setOnClick(shareButton, a => {
                ShareHelper.shareUrl(proj.getShareUrlForHolo());
            });
        }
        if(openInBrowserButton != null)
        {       
            f.setOnClick(openInBrowserButton, a => {
                ShareHelper.openUrl(proj.getShareUrlForHolo(), false);
            });
        }
        enableShareAndOpenInBrowserButt(true);
    }

    /// <summary>
    /// Row view for one project pair. The list reuses row objects, so this class keeps references
    /// to its icon, texts and checkbox and rebinds them in setupUi.
    /// </summary>
    class CheckedListItem : ListUiItem<Pair<Project, bool>>
    {
        Image image;
        GameObject imageGo;
        Text mainText;
        GameObject mainTextGo;
        Text subText;
        GameObject subTextGo;
        private const int textCaptionSize = 20;
        private const int textSubtextSize = 14;
        GameObject checkListGO;
        string statusSubText;

        /// <summary>
        /// Loaded once for the class and shared by every row.
        /// </summary>
        static Sprite cloudImg = IO.loadAsset<Sprite>("RenraVo/SimpleUi/Icons/white/ic_cloud_white");
		static Sprite cloudDownload = IO.loadAsset<Sprite>("CaldaDor/Icons/yellow/ic_cloud_download");
        static Sprite cloudUpdating = IO.loadAsset<Sprite>("CaldaDor/Icons/white/ic_cloud_upload_white");

        Color greyCaption = "757575".HexToColor();
        bool changeable = true;

        public GameObject setupUi(GameObject reusableObj, SimpleUiScreen ui, SimpleUiFactory f, Pair<Project, bool> pair)
        {
			Project p = pair.first;
            bool itemIsChecked = pair.second;
            Sprite spriteIcon = cloudImg;
            // Reset on every bind, because a recycled row may have held a project that could not
            // be changed.
            changeable = true;
            statusSubText = "Last modified at: " + getProjTimeStamp(p);
            // Needing a download takes precedence over uploading or pending upload. Either status
            // makes the row unchangeable and replaces the timestamp subtext.
            if(p.isStatusNeedToDownload())
            {
                spriteIcon = cloudDownload;
                changeable = false;
                statusSubText = "This project has online changes!";
            }
            else if(p.isStatusUploading() || p.isStatusPendingUpload())
            {
                spriteIcon = cloudUpdating;
                changeable = false;
                statusSubText = "This project has local changes";
            }
            // A null reusableObj builds a new row. Otherwise the existing row's texts, icon sprite
            // and toggle listener are replaced for the new pair.
            if(reusableObj == null)
			{
				reusableObj = f.newHorizontalPanel(8, 3);
                var hlgPadding = reusableObj.aEx_GetOrAddComponent<HorizontalLayoutGroup>().padding;
                hlgPadding.left = textCaptionSize;
                hlgPadding.right = textCaptionSize;

                imageGo = reusableObj.aEx_addChild(f.newImage(spriteIcon, .2f));
                image = imageGo.GetComponent<Image>();
                image.color = theme;
				reusableObj.aEx_addChild(f.newPlaceholder());
				mainTextGo = reusableObj.aEx_addChild(f.newTextCaption(p.name, textCaptionSize, TextAnchor.MiddleLeft));
                updateMainTextGO(f, p);
                checkListGO = reusableObj.aEx_addChild(f.newCheckbox(null, itemIsChecked, null,
                newOnValueChangedListener(ui, f, pair, changeable)));
            }
			else
			{
				mainText.text = p.name;
                subText.text = statusSubText;

                image = imageGo.GetComponent<Image>();
                image.sprite = spriteIcon;

                var toggle = checkListGO.GetComponentInChildren<Toggle>();
				// Listeners are removed before isOn is set, so showing the recycled row's state
				// does not run the previous pair's handler or move the footer count.
				toggle.onValueChanged.RemoveAllListeners();
                toggle.isOn = itemIsChecked;
                toggle.onValueChanged.AddListener(newValue =>
                {
                    // changeable is read from the field when the toggle fires, which holds the
                    // value set by this row's latest setupUi.
                    var onValueChanged = newOnValueChangedListener(ui, f, pair, changeable);
                    bool valueWasReverted = !onValueChanged(newValue);
                    if(valueWasReverted)
                    {
                        Debug.Log("onValueChanged");
                        // Setting isOn fires this listener again with the reverse value. For an
                        // unchecked unchangeable row clicked on, the count goes up by one, the
                        // click is refused, and the re-fire with false lowers the count and is
                        // accepted.
                        toggle.isOn = !newValue;
                    }
                });
            }
            // Clicking anywhere on the row flips the toggle, which runs the toggle's value-changed
            // listener.
            f.setOnClick(reusableObj, a => {
                var gameObjToggle = checkListGO.GetComponentInChildren<Toggle>();
                gameObjToggle.isOn = !gameObjToggle.isOn;
            });
            return reusableObj;
        }

        string getProjTimeStamp(Project p)
        {
            // modifiedAt is treated as a Unix timestamp and shown in local time as
            // year-month-day-hour-minute, joined by dashes, on a 24-hour clock.
            DateTime dt = (new DateTime()).NewDateTimeFromUnixTimestamp(p.modifiedAt).ToLocalTime();
            return dt.ToString("yyyy-MM-dd-HH-mm");
        }

        Func<bool, bool> newOnValueChangedListener(SimpleUiScreen ui, SimpleUiFactory f, Pair<Project, bool> pair, bool changeable)
        {
            return newValue =>
            {
                // The footer is updated before the change is accepted or refused, so a refusal
                // relies on the revert's second call to undo the count.
                var projCheckList = ui.getCurrentUiModifier<ProjectChecklist>();
                if (projCheckList != null)
                {
                    projCheckList.updateFooter(f, newValue, pair.first);
                }
                else
                {
                    Debug.LogError("ui.getCurrentUiModifier<ProjectChecklist>() was null");
                }

                if (changeable)
                {
                    // Unchecking a synced project only shows a notice about removing its local
                    // copy; the change is still accepted.
                    if (pair.first.isStatusSynced() && newValue == false)
                    {

                        TransparentOverlay.showOverlay((dui, df, verticalPanel) =>
                        {
                            verticalPanel.aEx_addChild(df.newTextCaption("The local copy of project: " + pair.first.name + " will be removed from this device."));
                        });
                    }
                    pair.setSecond(newValue);
                    return true;
                }
                else
                {
                    // An unchangeable row accepts only a value equal to its current flag, which is
                    // what the revert's re-fire sends.
                    return pair.second == newValue;
                }


            };
        }
        void updateMainTextGO(SimpleUiFactory f, Project p)
        {
            mainText = mainTextGo.GetComponentInChildren<Text>();
            mainText.text = p.name;
            addSubTextGO(f, p);
        }

        void addSubTextGO(SimpleUiFactory f, Project p)
        {
            // The subtext is a child of the caption object and is greyed and shrunk by
            // setGreyText.
            subTextGo = mainTextGo.aEx_addChild(f.newText(statusSubText));
            subText = subTextGo.GetComponent<Text>();
            subText.color = mainText.color;
            setGreyText(subText);
        }
        void setGreyText(Text text)
        {
            text.color = greyCaption;
            text.fontSize = textSubtextSize;
        }
    }
}
