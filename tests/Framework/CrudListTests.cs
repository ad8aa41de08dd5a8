/*
 * Builds a CRUD list on a bare screen from four Items, each wrapped in a Pair with a false flag.
 * It checks that the search icon plus typed text filters the rows through onSearchFilterRequest.
 * It also checks that Select hands only the checked row to onItemsSelected. Events stores the
 * selected names and returns false from every other callback.
 */
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityStub;
using Xunit;

public class CrudListTests : AppTest
{
    class Item : CrudListItem
    {
        public readonly string name;
        public Item(string name) { this.name = name; }
        public string getIconPath() { return "RenraVo/SimpleUi/Icons/white/ic_file_white"; }
        public string getTitle() { return name; }
        public string getSubtext() { return ""; }
    }

    class Events : CrudListEvents<Pair<Item, bool>>
    {
        public List<string> selected;
        public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<Item, bool>> items) { return false; }
        public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<Item, bool>> items) { selected = items.Select(p => p.first.name).ToList(); return true; }
        public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<Item, bool>> all, IEnumerable<Pair<Item, bool>> remove) { return false; }
        /// <summary>
        /// A null search keeps every row; otherwise it is a plain substring match, so "ta" keeps
        /// beta and delta and drops alpha and gamma.
        /// </summary>
        public bool onSearchFilterRequest(Pair<Item, bool> item, string search) { return search == null || item.first.name.Contains(search); }
        public bool onSingleItemClicked(SimpleUiScreen ui, Pair<Item, bool> item) { return false; }
    }

    /// <summary>
    /// Node returns the first node whose description contains the label; First throws when there is
    /// none, which fails the test.
    /// </summary>
    static UiNode Node(string label) => UiTree.List().First(n => UiTree.Describe(n).Contains(label));
    static List<string> Texts() => UiTree.List().Select(UiTree.Describe).ToList();

    [Fact]
    public void SearchFiltersTheRowsAndSelectReportsTheCheckedItems()
    {
        MainThread.getInstance();
        var ui = SimpleUiScreen.getOrAddScreen("ListScreen");
        var events = new Events();
        var items = new FilterableList<Pair<Item, bool>>(new[] { "alpha", "beta", "gamma", "delta" }.Select(n => new Pair<Item, bool>(new Item(n), false)).ToList());
        ui.show((u, f, target) => target.aEx_addChild(f.newCrudList(u, events, items, "Plans", new CrudListFactory.CrudListConfig(true, false, false))));
        Frames(10);
        Assert.Contains(Texts(), t => t.Contains("gamma"));

        Assert.True(Pointer.Click(Node("ic_search").GameObject));
        Frames(2);
        Assert.True(Pointer.Type(UiTree.List().First(n => n.Kind == UiKind.Input).GameObject, "ta"));
        Frames(5);
        // Rows missing after the search are checked by their text, since filtered rows no longer
        // appear in the UI tree.
        Assert.DoesNotContain(Texts(), t => t.Contains("gamma") || t.Contains("alpha"));

        // Clicking delta's row checks it, so Select must report exactly that one name.
        Assert.True(Pointer.Click(Node("delta").GameObject));
        Frames(3);
        Assert.True(Pointer.Click(Node("Select").GameObject));
        Frames(3);
        Assert.Equal(new[] { "delta" }, events.selected);
    }
}
