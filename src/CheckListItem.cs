/*
 * Wraps a Project and an icon path for a CRUD list. The title is the project's name and the
 * subtext is its modification time.
 */
using CaldaDor.DataModel;
using RenraVo.SimpleUi.UI.ListUi;

public class CheckListItem : CrudListItem {
	public string icon;
	public Project project;

	public CheckListItem(Project proj, string icon) {
		this.project = proj;
		this.icon = icon;
	}

	public string getTitle() {
		return this.project.name;
	}

	public string getIconPath() {

		return this.icon;
	}

	public string getSubtext() {
		// modifiedAt is read as a Unix timestamp and shown in local time.
		System.DateTime dtDateTime = new System.DateTime().NewDateTimeFromUnixTimestamp(project.modifiedAt).ToLocalTime();
		return dtDateTime.ToString("yyyy/MM/dd HH:mm");
	}
}
