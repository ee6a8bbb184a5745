namespace Welririx.Search
{
	using System.Linq;
	using Welririx.Core;
	using Welririx.Core.Data;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;

	/// <summary> An applet whose view searches into its grid. </summary>
	public abstract class SearchApplet : ChildVisualApplet
	{
		private bool m_SearchOnLoad;

		protected Result InitView(bool p_Modal, bool p_SearchOnLoad, string p_Url)
		{
			m_SearchOnLoad = p_SearchOnLoad;
			return Result.Success;
		}

		protected override Result InitialLoad()
		{
			Result result = base.InitialLoad();
			if (result.IsSuccess && m_SearchOnLoad)
				result += PerformSearch();
			return result;
		}

		public Result PerformSearch()
		{
			return PerformSearch(new DBOperativeCollection(), false);
		}

		/// <summary> Fills the view's grid with the rows that meet the conditions. </summary>
		protected virtual Result PerformSearch(DBOperativeCollection p_Wheres, bool p_Substitute)
		{
			Grid grid = Page.All(Page.View).OfType<Grid>().First();
			grid.State.Rows = Database.Select(grid.Table, grid.Columns, p_Wheres);
			return Result.Success;
		}

		/// <summary> The value of the view's control whose ID contains p_Part. </summary>
		public object GetControlValueContaining(string p_Part)
		{
			return GetControlValue(Page.All(Page.View).First(c => c.ID != null && c.ID.Contains(p_Part)).ID);
		}

		public Result OpenMessageBox(string p_Message, CmdShowMessageBox.MessageBoxType p_Type)
		{
			return Page.AddCommand(new CmdShowMessageBox(p_Message, p_Type));
		}
	}
}
