using System.Collections.Generic;
using UnityEngine;

namespace RenraVo.SimpleUi.UI.ListUi
{
    // Builds or refreshes the row of one list item. reusableObj is null for a new row; otherwise it
    // is a pooled row that must be filled with item and returned. Implementations need a public
    // parameterless constructor, as the lists create them through Activator.
    public interface ListUiItem<T>
    {
        GameObject setupUi(GameObject reusableObj, SimpleUiScreen ui, SimpleUiFactory f, T item);
    }

    // What a CrudList row shows of an item.
    public interface CrudListItem
    {
        string getIconPath();
        string getTitle();
        string getSubtext();
    }

    // Callbacks of a CrudList; each returns whether the request was handled.
    public interface CrudListEvents<T>
    {
        bool onAddRequest(SimpleUiScreen ui, FilterableList<T> items);
        bool onItemsSelected(SimpleUiScreen ui, IEnumerable<T> selectedItems);
        bool onRemoveRequest(SimpleUiScreen ui, FilterableList<T> allItems, IEnumerable<T> itemsToRemove);
        bool onSearchFilterRequest(T item, string searchString);
        bool onSingleItemClicked(SimpleUiScreen ui, T clickedItem);
    }
}
