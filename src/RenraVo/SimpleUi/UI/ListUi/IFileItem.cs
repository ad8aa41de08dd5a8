using System.Collections.Generic;
using RenraVo.SimpleUi.Util;

namespace RenraVo.SimpleUi.UI.ListUi
{
    // A file or folder that FileBrowserUiV2 can list, open and change.
    public interface IFileItem : CrudListItem
    {
        bool createNewChild(SimpleUiScreen ui);
        FilterableList<Pair<IFileItem, bool>> getAllChildren();
        bool isAllowedInFileList(HashSet<string> allowedExtensions);
        bool removeChildren(SimpleUiScreen ui, FilterableList<Pair<IFileItem, bool>> allItems, IEnumerable<Pair<IFileItem, bool>> itemsToRemove);
    }
}
