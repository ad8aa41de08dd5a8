using System;
using System.Collections.Generic;
using System.Linq;
using MaterialUI;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace RenraVo.SimpleUi.UI.ListUi {
	/// <summary>
	/// Ein CrudListFactory erstellt ausgehend einer Itemliste samt ihrer Bearbeitungs-Callbacks, eine Liste(ListView/Grid) von sich.
	/// Bietet auch diverse einfache Darstellungsmöglichkeiten seiner Items, ...
	/// zusätzlich dazu, wird von einem CrudListFactory eine Aktionsleiste für ein mög Hinzufügen, Bearbeiten, Löschen zur Liste erstellt. 
	/// </summary>
	public static class CrudListFactory {
		/// <summary>
		/// Erzeugt die Geschwister des gegebnen Targets.<br/><br/>
		/// 
		/// Geschwister heißt hier eine Liste von Items, von der ein oder mehrere gleichzeitig ausgewählt und manipuliert 
		/// werden können, und wobei ein Item eine Kombination aus Eingabe/Labeltext und Icon ist.<br/>
		/// Einfache Features/UI werden durch ihre von 'CrudListConfig' gegebenen Konfigurierungen implizit erstellt/angeboten, während
		/// überladene Methoden noch freieres Erstellen bieten.<br/><br/>
		/// 
		/// Als einfaches Beispiel-Anwendungsszenario wäre ein Antworten-Dialog zu nennen, wo mehrere Antworten zustandekommen können. 
		/// Man möchte vlt.: die Antworten auch benennen (einzigartig) können / taggen können (Kategorisieren) / bearbeiten können (states allow||mustn'tBeOverwritten) / loeschen können (exist && notLast) / multi-Emotion-Bilder hinzufügen? /favorite-markieren/??.<br/><br/>
		/// 
		/// FilterableList: einmalig (pro secondtime nur die Items übergeben, wo true ist, dann true vor, sonst 0) Items über 'setFilter' konfiguriert/gesetzt werden sein. 
		/// danoch ist es jederzeit möglich durch einen erneutigen Aufruf entweder alle Items auszublenden/einzublenden oder nur jene zu zeigen, die der neu gesetzte Filter als gültig empfindet.<br/>
		/// ListUiFactory: handle main construction of list | setTargetContainer -> instantiate -> fill short lists|fill Long lists over time respectively on user input.
		/// (nicht handeln: contextwechsel, instant item icon changes, selection color opts,(...)) <br/><br/>
		/// 
		/// Die ListItems in zb. einem RecyclerView, egal ob grid/gap/flow, liegen in einem durch das System gemanagtem Ereignissystem, welches
		/// auch als Liebe in der Not dient zB. das verschieben, hinzufuegen, loeschen,(bearbeiten).<br/><br/>
		/// 
		/// Alle Ziele dieser Controller-Klasse, dieses OK, ist das glätten und kapseln so viel als möglich an wiederkehrendem Code,<br/>
		/// Leitsystem:<br/>
		/// Wichtig: Fehlt eine Funktion zur Gui-Erstellung, so wird sie aus der Librarie/Mod SimpleUiFactory/TweenUi, oder gleich als Wrapper/Extender, verwendet.<br/>
		/// Jegliche Erstellungs-UI-Events sind in der UiFactory gekapselt.<br/>
		/// Generisches wird hier Oeffentlich angeboten. Techniken und neue Zykluss öffnen + erweitern methoden.<br/>
		/// 
		/// </summary>
		/// <param name="f">UiFactory::ListController a Base-Features access, to create Ui Element</param>
		/// <param name="controller">Callbacks/events support</param>
		/// <param name="items">The item list as reference/Pointerized. </param>
		/// <param name="title">Ein kleine Subheadline  zur kategorization der modifizier-/Bearbeitbarene Liste</param>
		/// <param name="config">Alle wünschenswerte Konfigurierungsmöglichkeiten.</param>
		public static GameObject newCrudList<T>(this SimpleUiFactory f, SimpleUiScreen ui, CrudListEvents<Pair<T, Boolean>> controller,
			FilterableList<Pair<T, Boolean>> items, String title, CrudListConfig config) where T : CrudListItem {
			// Overload taking a title: fills in any header or footer the caller left null, then
			// builds the list through the overload without a title. The single-select footer gets
			// no default here, so it stays null unless the caller set it.
			if (config.header == null)
				config.header = config.newDefaultHeader(ui, f, controller, items, title);

			if (config.nonSelectFooter == null)
				config.nonSelectFooter = f.newHorizontalPanel(TextAnchor.MiddleCenter);
			if (config.multiSelectFooter == null)
				config.multiSelectFooter = f.newHorizontalPanel(TextAnchor.MiddleCenter);

			return newCrudList(f, ui, controller, items, config);
		}

		/// <summary>
		///  
		/// <br/><br/>
		/// 
		/// Geschwister heißt hier eine Liste von Items, von der ein oder mehrere gleichzeitig ausgewählt und manipuliert 
		/// werden können, und wobei ein Item eine Kombination aus Eingabe/Labeltext und Icon ist.<br/>
		/// Einfache Features/UI werden durch ihre von 'CrudListConfig' gegebenen Konfigurierungen implizit erstellt/angeboten, während
		/// überladene Methoden noch freieres Erstellen bieten.<br/><br/>
		/// 
		/// Als einfaches Beispiel-Anwendungsszenario wäre ein Antworten-Dialog zu nennen, wo mehrere Antworten zustandekommen können. 
		/// Man möchte vlt.: die Antworten auch benennen (einzigartig) können / taggen können (Kategorisieren) / bearbeiten können (states allow||mustn'tBeOverwritten) / loeschen können (exist && notLast) / multi-Emotion-Bilder hinzufügen? /favorite-markieren/??.<br/><br/>
		/// 
		/// FilterableList: einmalig (pro secondtime nur die Items übergeben, wo true ist, dann true vor, sonst 0) Items über 'setFilter' konfiguriert/gesetzt werden sein. 
		/// danoch ist es jederzeit möglich durch einen erneutigen Aufruf entweder alle Items auszublenden/einzublenden oder nur jene zu zeigen, die der neu gesetzte Filter als gültig empfindet.<br/>
		/// ListUiFactory: handle main construction of list | setTargetContainer -> instantiate -> fill short lists|fill Long lists over time respectively on user input.
		/// (nicht handeln: contextwechsel, instant item icon changes, selection color opts,(...)) <br/><br/>
		/// 
		/// Die ListItems in zb. einem RecyclerView, egal ob grid/gap/flow, liegen in einem durch das System gemanagtem Ereignissystem, welches
		/// auch als Liebe in der Not dient zB. das verschieben, hinzufuegen, loeschen,(bearbeiten).<br/><br/>
		/// 
		/// Alle Ziele dieser Controller-Klasse, dieses OK, ist das glätten und kapseln so viel als möglich an wiederkehrendem Code,<br/>
		/// Leitsystem:<br/>
		/// Wichtig: Fehlt eine Funktion zur Gui-Erstellung, so wird sie aus der Librarie/Mod SimpleUiFactory/TweenUi, oder gleich als Wrapper/Extender, verwendet.<br/>
		/// Jegliche Erstellungs-UI-Events sind in der UiFactory gekapselt.<br/>
		/// Generisches wird hier Oeffentlich angeboten. Techniken und neue Zykluss öffnen + erweitern methoden.<br/>
		/// 
		/// </summary>
		/// <param name="f">UiFactory::ListController a Base-Features access, to create Ui Element</param>
		/// <param name="controller">Callbacks/events support</param>
		/// <param name="items">The item list as reference/Pointerized. </param>
		/// <param name="config">Alle wünschenswerte Konfigurierungsmöglichkeiten.</param>
		public static GameObject newCrudList<T>(this SimpleUiFactory f, SimpleUiScreen ui, CrudListEvents<Pair<T,Boolean>> controller,
			FilterableList<Pair<T,Boolean>> items, CrudListConfig config) where T : CrudListItem {

			GameObject checkboxGo = null;

			// On a refresh the footers are updated only when the list is empty, so the
			// none-selected footer shows again after the last item goes. A refresh with items
			// still present leaves the footers as the click and delete handlers last set them.
			items.addRefreshRequestListener((a, bb, c) => {  if (items.isNullOrEmpty()) updateFooterVisibility(items, config); });

			// Shared click handler for a row toggle and for the select-all box, which passes null.
			// In single-select mode a newly checked item unchecks every other selected pair before
			// the list refreshes. A null item or an uncheck skips that step and only updates the
			// footers and the select-all icon.
			Action<Pair<T, Boolean>> onClickListener = (item) => {
				//uncheck other items aevtl.
				if (!config.allowMultiSelect && item != null && item.second == true) { 
					getSelectedPairs(items).ForEach(e => { uncheck(e,item); }); items.refreshList();
				}
				updateFooterVisibility(items, config);
				// checkboxGo is captured by reference. It is still null when this lambda is built
				// and is assigned only afterwards, in multi-select mode; updatedShownIcon ignores
				// null.
				updatedShownIcon(checkboxGo, areAllChecked(items));						
			};
			// Deletes every checked pair, plus the row's own pair when a row's delete icon passes
			// it. Footer buttons pass null. A row's item that is also checked appears twice in the
			// list sent to onRemoveRequest.
			Action<Pair<T, Boolean>> onItemDeleteAction = (itemToDelete) => { 
				List<Pair<T, Boolean>> markedItems = getSelectedPairs(items).ToList();
				if (itemToDelete != null) markedItems.Add(itemToDelete);
				controller.onRemoveRequest(ui, items, markedItems);
				updateFooterVisibility(items, config);
			};

			//1. Standard Features setter
			if (config.allowMultiSelect) checkboxGo = config.header.aEx_addChild(newSelectAllCheckbox(f, items, onClickListener));
			// The add button is placed in the none-selected footer here, and again in the single
			// and multi footers by addDefaultButtonsToFooter, so it stays reachable whatever the
			// selection count.
			if (config.allowCreate) config.nonSelectFooter.aEx_addChild(newAddButton(ui,f, controller, items, config));
			config.singleSelectFooter.addDefaultButtonsToFooter(f, ui,controller,items,config, onItemDeleteAction);
			config.multiSelectFooter.addDefaultButtonsToFooter(f, ui, controller, items, config, onItemDeleteAction);

			// X. Build Ui
			GameObject footer = f.newVerticalPanel();
			// setupFooterUi hides each footer. The first updateFooterVisibility call, on the next
			// update or on enable, decides which one shows.
			footer.aEx_addChild( config.setupFooterUi(config.nonSelectFooter,f));
			footer.aEx_addChild( config.setupFooterUi(config.singleSelectFooter, f));
			footer.aEx_addChild( config.setupFooterUi(config.multiSelectFooter, f));
			// The header and the stacked footers go to createListUi. The row type CrudItemUi<T>
			// reads the values stored under the keys below when it builds its first view.
			GameObject target = f.createListUi<Pair<T, Boolean>, CrudItemUi<T>>(ui, items, config.header, footer, -1F, false, true, true);

			//Store data of this ui 'ONCE'
			ui.getCurrentUi().aEx_setUserValue(KEY_CRUD_EVENTS_LISTENER, controller);
			ui.getCurrentUi().aEx_setUserValue(KEY_ON_ITEM_CLICKED_ACTION, onClickListener);
			ui.getCurrentUi().aEx_setUserValue(KEY_ON_ITEM_DELETED_ACTION, onItemDeleteAction);
			ui.getCurrentUi().aEx_setUserValue(KEY_CRUD_LIST_CONFIG, config);

			// Deferred by one update so the list exists before it is filtered. A null search term
			// passes every non-null item to the controller's filter, and null entries are always
			// hidden.
			MonoCommandFactory.execOnNextUpdate(target, () => { items.setFilter(e => e != null ? controller.onSearchFilterRequest(e, null) : false); updateFooterVisibility(items, config); });
			
			LifecycleListener lifetimebuu = target.aEx_GetOrAddComponent<LifecycleListener>();
			// Re-applies footer visibility each time the list object becomes enabled again,
			// because the selection may have changed while it was inactive.
			lifetimebuu.taskOnEnable = () => updateFooterVisibility(items, config);

			return target;
		}

		/// <summary>
		/// Adds the delete button (only if allowed), the add button (only if allowed) and the
		/// confirm button to one footer. A null footer is skipped, which is how an unset
		/// single-select footer ends up without buttons.
		/// </summary>
		static void addDefaultButtonsToFooter<T>(this GameObject footer, SimpleUiFactory f, SimpleUiScreen ui, CrudListEvents<Pair<T, Boolean>> controller, FilterableList<Pair<T,Boolean>> items, CrudListConfig config, Action<Pair<T, Boolean>> onItemDeleteAction) where T : CrudListItem {
			if (footer == null) { return; }
			if (config.allowDelete == true) { footer.aEx_addChild(f.newIconButtonWithText(config.deleteBtnIcon, config.deleteBtnText, Color.white, Color.clear, (a) =>
			{  onItemDeleteAction(null); }, config.scaleFactor, 0.5F)); }

			if (config.allowCreate == true) footer.aEx_addChild(newAddButton(ui, f, controller,items,config));


			// The confirm button always hands the currently checked pairs to onItemsSelected, even
			// when the selection is empty.
			footer.aEx_addChild(f.newIconButtonWithText(config.confBtnIcon, config.confBtnText, Color.white, Color.clear, (a) =>
			{ controller.onItemsSelected(ui, getSelectedPairs(items)); }, config.scaleFactor, 0.5F));
		}

		/// <summary>
		/// The initial icon reflects the state at build time. Later changes go through
		/// updatedShownIcon, called from the click handler.
		/// </summary>
		static GameObject newSelectAllCheckbox<T>(SimpleUiFactory f, FilterableList<Pair<T,Boolean>> items, Action<Pair<T,Boolean>> onItemClickedAction) where T : CrudListItem {
			GameObject iconBtn;
			String checkboxPath = areAllChecked(items) ? "RenraVo/MaterialUi/Images/Checkbox/checkbox_200%" : "RenraVo/MaterialUi/Images/Checkbox/checkboxframe_thin_200%";

			iconBtn = f.newIcon(checkboxPath, (clickedCheckboxGo) => {
				// Toggles all items together: when all are checked, all are unchecked, and
				// otherwise all become checked. With 3 of 5 checked, one click checks all 5.
				bool newState = !areAllChecked(items);
				items.ForEach(i => i.setSecond(newState));
				items.refreshList();
				onItemClickedAction(null);
			}, true);

			return iconBtn;
		}

		/// <summary>
		/// Compares references, so only the exact pair just clicked keeps its check.
		/// </summary>
		static void uncheck<T>(Pair<T, Boolean> e, Pair<T, Boolean> item) { if (item != e) e.setSecond(false); }

		static GameObject newAddButton<T>(SimpleUiScreen ui, SimpleUiFactory f, CrudListEvents<Pair<T, Boolean>> c, FilterableList<Pair<T, Boolean>> items, CrudListConfig config) where T : CrudListItem { return f.newIconButtonWithText(config.addButtonIcon, config.addButtonText, Color.white, Color.clear, (a) => { c.onAddRequest(ui, items); }, config.scaleFactor, 0.5F); }

		static void updatedShownIcon(GameObject checkboxGo, Boolean newState) {
			if (checkboxGo == null) { return; }
			String checkboxPath = newState ? "RenraVo/MaterialUi/Images/Checkbox/checkbox_200%" : "RenraVo/MaterialUi/Images/Checkbox/checkboxframe_thin_200%";
			checkboxGo.GetComponentInChildren<Image>().aEx_setImageSprite(checkboxPath);
		}

		static void updateFooterVisibility<T>(FilterableList<Pair<T, Boolean>> items, CrudListConfig config) where T : CrudListItem {
			int selectionCount = getSelectedItems(items).Count();
			// 0 selected shows the none-selected footer. 1 selected shows the single-select footer
			// only when one exists. Any other count, including 1 with no single footer, shows the
			// multi-select footer.
			if (selectionCount == 0) {                     config.nonSelectFooter.aEx_SetActive(true);  config.singleSelectFooter.aEx_SetActive(false);  config.multiSelectFooter.aEx_SetActive(false); }     // case none selected
			else if (config.singleSelectFooter != null && selectionCount == 1) { config.nonSelectFooter.aEx_SetActive(false); config.singleSelectFooter.aEx_SetActive(true);  config.multiSelectFooter.aEx_SetActive(false); }          // case single selected
			else {                                         config.nonSelectFooter.aEx_SetActive(false); config.singleSelectFooter.aEx_SetActive(false); config.multiSelectFooter.aEx_SetActive(true); }       // case multiple selected
			items.onNowScrollingUp.InvokeIfNotNull();
		}

		/// <summary>
		/// Compares against items.Count, so an empty list counts as all checked and shows the
		/// filled checkbox.
		/// </summary>
		static Boolean areAllChecked<T>(FilterableList<Pair<T, Boolean>> items) where T : CrudListItem { return getSelectedPairs(items).Count() == items.Count; }

		static IEnumerable<T> getSelectedItems<T>(FilterableList<Pair<T, Boolean>> items) where T : CrudListItem { return getSelectedPairs(items).Map(e => e.first);  }
		static IEnumerable<Pair<T, Boolean>> getSelectedPairs<T>(FilterableList<Pair<T, Boolean>> items) where T : CrudListItem { return items.Filter(p => p.second); }


		static readonly string KEY_CRUD_EVENTS_LISTENER = "CrudListEvents";
		static readonly string KEY_CRUD_LIST_CONFIG = "CrudListConfig";
		static readonly string KEY_ON_ITEM_CLICKED_ACTION = "OnItemClickedAction";
		static readonly string KEY_ON_ITEM_DELETED_ACTION = "OnItemDeletedAction";


		/// <summary>
		/// Zum kompakten setzen jeglicher Eigenschaft.
		/// Fabrik/Konfigurierer.
		/// Accessed by viewHolders {owner:{viewHolder#3:0,#4:1):...})
		/// </summary>
		public class CrudListConfig {
			//Very Optional - overwrite default
			public GameObject header, nonSelectFooter, singleSelectFooter, multiSelectFooter;
			public Action<CrudListItem, Text, Text, Image> onUiForItemUpdated;
			/// <summary>
			/// False if the UiBuilder shall just accept newly built items like a boss 
			/// True if for example: 4 elements selected/Checked. does at least on should be 
			/// Changeable within ListEvents(config option ofc; set default:TRUE)
			/// </summary>
			public Boolean
				 allowMultiSelect = true
				,allowCreate = true
				,allowDelete = true;
			public float scaleFactor = 0.6F;
			public String
				 confBtnIcon	= "RenraVo/SimpleUi/Icons/white/toolbar/25643"
				,confBtnText = "Select";
			internal String deleteBtnIcon = "RenraVo/SimpleUi/Icons/white/toolbar/can";
			public String
				 deleteBtnText = "Delete" //--*------------------------Change settings to your desire--------------------------*--
				,addButtonIcon = "RenraVo/SimpleUi/Icons/white/toolbar/ic_add_white_48dp"
				,addButtonText = "Add";

			public CrudListConfig(Boolean allowMultiSelect, Boolean allowCreate, Boolean allowDelete) {
				this.allowMultiSelect = allowMultiSelect;
				this.allowCreate = allowCreate;
				this.allowDelete = allowDelete; 
			}   
			// The same settings for another list: a header and footers belong to one list only.
			internal CrudListConfig copyWithoutUi() {
				var copy = (CrudListConfig) MemberwiseClone();
				copy.header = copy.nonSelectFooter = copy.singleSelectFooter = copy.multiSelectFooter = null;
				return copy;
			}
			public GameObject setupFooterUi(GameObject footer,SimpleUiFactory f) {
				// The transparent background is given only to footers that have children, and a
				// null footer goes on to the SetActive call below.
				if(footer != null && footer.aEx_GetChildCount() > 0) footer.aEx_GetOrAddComponent<Image>().color = f.colorTransparent;
				footer.aEx_SetActive(false);
				return footer;
			}

			internal GameObject newDisableIconButtonWithText(SimpleUiFactory f, String iconPath, String text) {
				GameObject disabledIcon = f.newIconButtonWithText(iconPath, text, Color.white, Color.clear, null, scaleFactor, 0.5F);
				Button btn = disabledIcon.GetComponent<Button>();
				btn.interactable = false;
				disabledIcon.GetComponentInChildren<RippleConfig>().enabled = false;

				GameObject imagegoWithConig = disabledIcon.aEx_GetChild("Image");

				Image img = imagegoWithConig.GetComponent<Image>();
				img.color = btn.colors.disabledColor;
				return disabledIcon;
			}

			public GameObject newDefaultHeader<T>(SimpleUiScreen ui, SimpleUiFactory f, CrudListEvents<Pair<T, Boolean>> controller, FilterableList<Pair<T, Boolean>> items, String title) where T : CrudListItem {
				GameObject actionbar = f.newActionbar(ui, title, TextAnchor.MiddleLeft);
				actionbar.aEx_addChild(newSearchButton(f,controller,items,title,actionbar));
				return actionbar;
			}
			public GameObject newIconButtonWithText(SimpleUiFactory f, String icon, String text, UnityAction<GameObject> onClick) { return f.newIconButtonWithText(icon,text,Color.white,Color.clear, onClick, scaleFactor, 0.5F); }

			static GameObject newSearchButton<T>(SimpleUiFactory f, CrudListEvents<Pair<T, Boolean>> controller, FilterableList<Pair<T,Boolean>> items, String title, GameObject target) where T : CrudListItem {
				String searchIcon = "RenraVo/SimpleUi/Icons/white/toolbar/ic_search_white_48dp";
				return f.newIcon(searchIcon, searchButton =>
				{
					// The first Text in the action bar, the title label, becomes the search input.
					// hasInput records whether search is already open, so this button toggles
					// search on and off.
					Text t = target.GetComponentInChildren<Text>();
					Boolean hasInput = t.gameObject.GetComponent<InputField>() != null;
					InputField inputField = t.gameObject.aEx_GetOrAddComponent<InputField>();
					UnityAction<String> changeOrDemand = (searchString) =>{

						// An empty term closes the search: it removes the input field, restores
						// the search icon and, one update later, the title text. It then clears
						// the filter with a null term. Non-empty terms are lowercased before they
						// reach onSearchFilterRequest.
						if (searchString.isNullOrEmpty()) {
							inputField.setEnabled(false);
							inputField.aEx_RemoveFromParent();
							searchButton.GetComponent<Image>().aEx_setImageSprite(searchIcon);
							MonoCommandFactory.execOnNextUpdate(target, () => { t.text = title; });
							searchString = null;
						}else{
							searchString = searchString.ToLower();
						}
						items.setFilter(e => e != null ? controller.onSearchFilterRequest(e, searchString) : false);
					};

					// A second press while the input exists acts as clear, running the empty-term
					// path.
					if (hasInput) { changeOrDemand(null); return;}
					
					inputField.textComponent = t;
					inputField.text = String.Empty;
					inputField.Select();
					inputField.ActivateInputField();
					searchButton.GetComponent<Image>().aEx_setImageSprite("RenraVo/SimpleUi/Icons/white/toolbar/ic_clear_white_48dp");
					inputField.onValueChanged.AddListener(changeOrDemand);
				});
			}
		}






		/// <summary>
		/// Row view reused by the list. The first call builds the widgets and caches the handlers
		/// from the current UI. Later calls with a reusable object only rebind texts, icon and
		/// listeners to the new model pair.
		/// </summary>
		class CrudItemUi<T> : ListUiItem<Pair<T, Boolean>> where T : CrudListItem {

			Text name, descr;
			Image icon;
			Toggle pickTggle;
			GameObject deleteIcon;
			Action<Pair<T, Boolean>> onClickListener;

			Action<Pair<T, Boolean>> onDeleteItemListener;
			CrudListConfig crudListConfig;

			public GameObject setupUi(GameObject reusableObj, SimpleUiScreen ui, SimpleUiFactory f, Pair<T, Boolean> m) {			
				T item = m.first; Boolean isSelected = m.second;

				//Hier werden alle Komponenten der Ansicht(s), zum ersten Mal zuweisung,..instanziiert
				if (reusableObj == null) {
					reusableObj = f.newHorizontalPanel();
					icon = reusableObj.aEx_addChild(f.newIcon(item.getIconPath(), null, false)).GetComponent<Image>();
					GameObject pVert = reusableObj.aEx_addChild(f.newTextCaption(item.getTitle(), f.defaultSubcaptionFontSize, TextAnchor.MiddleLeft));
					name = pVert.GetComponentInChildren<Text>();
					descr = pVert.aEx_addChild(f.newText(item.getSubtext())).GetComponent<Text>();

					onClickListener = ui.getCurrentUi().aEx_getUserValue<Action<Pair<T, Boolean>>>(KEY_ON_ITEM_CLICKED_ACTION, null);
					crudListConfig = ui.getCurrentUi().aEx_getUserValue<CrudListConfig>(KEY_CRUD_LIST_CONFIG, null);

					if (crudListConfig.allowMultiSelect) {
						pickTggle = reusableObj.aEx_addChild(f.newCheckbox(null, isSelected, null, newOnToggleListener(m,onClickListener) )).GetComponentInChildren<Toggle>();
					} else { if (crudListConfig.allowDelete) {
						onDeleteItemListener = ui.getCurrentUi().aEx_getUserValue<Action<Pair<T, Boolean>>>(KEY_ON_ITEM_DELETED_ACTION, null);
						deleteIcon = reusableObj.aEx_addChild(f.newIcon("RenraVo/SimpleUi/Icons/white/toolbar/can", deleteIcon => { onDeleteItemListener(m); }));
					}}
				} else { //Hier folgt eine Ansicht der Komponenten, die den Model-daten(Wert/Zustand) entspricht
					name.text = item.getTitle();
					descr.text = item.getSubtext();

					Sprite loadedAssetIcon = IO.loadAsset<Sprite>(item.getIconPath());
					icon.sprite = loadedAssetIcon;

					if (pickTggle != null) {
						// Old listeners are removed before isOn is set, so that assigning the
						// model state does not fire the previous pair's handler.
						pickTggle.onValueChanged.RemoveAllListeners();
						pickTggle.isOn = isSelected; //aus Model[List[Pair[item,istChecked]] states pair.secondAttribute.second/get()
						pickTggle.onValueChanged.AddListener((newValue) => {
							if (!newOnToggleListener(m, onClickListener)(newValue)){
								// Reverts the toggle if the handler returns false;
								// newOnToggleListener as shown always returns true.
								pickTggle.isOn = ! newValue; //if Event decides to deny, uncheck
							}						
						});
					}else{
						// Rebinds the delete icon to the current pair, because the icon was built
						// for the pair of the first bind.
						if (onDeleteItemListener != null) { f.setOnClick(deleteIcon, deleteIcon => { onDeleteItemListener(m); }); }
					}
				}

				// Clicking the row itself asks the controller first. A false result flips the
				// checkbox, which then runs the toggle listener; a true result means the
				// controller handled the click.
				if (pickTggle != null) { f.setOnClick(reusableObj, (a) => { if (!getCrudListEventListener(ui).onSingleItemClicked(ui, m)) { pickTggle.isOn = !pickTggle.isOn; } }); }
				else {                   f.setOnClick(reusableObj, (a) => { var b = getCrudListEventListener(ui).onSingleItemClicked(ui, m); }); }          


				// Runs after every bind so custom styling applies to reused rows as well as new
				// ones.
				if (crudListConfig != null) crudListConfig.onUiForItemUpdated.InvokeIfNotNull(m.first,name,descr,icon);
				return reusableObj;
			}
			static CrudListEvents<Pair<T, Boolean>> getCrudListEventListener(SimpleUiScreen ui) { return ui.getCurrentUi().aEx_getUserValue<CrudListEvents<Pair<T, Boolean>>>(KEY_CRUD_EVENTS_LISTENER, null); }
			 

			static System.Func<Boolean, Boolean> newOnToggleListener(Pair<T,Boolean> modelPair, Action<Pair<T,Boolean>> onClickListener) {
				return newValue => {
					modelPair.setSecond( newValue);
					if (onClickListener != null)  onClickListener(modelPair);
					else Log.e("CrudList:onClickListener was null");
					return true;
				};
			}



		}
	}
}
