namespace Welririx.EventMaintenance
{
	using System;
	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.Data;
	using Welririx.Search;

	/// <summary> Lists the formulas (event handlers) of a business object's event; choosing one returns (HandlerKey, HandlerDisplayName). </summary>
	public class FormulaPopupApplet : SearchApplet
	{
		private string m_BusinessObject;
		private string m_Event;

		protected override string PageUrl
		{
			get { return this.PagePath + "/FormulaPopup.aspx"; }
		}

		/// <summary> Opens the window titled p_Title on the formulas of event p_Event of the business object that p_Moniker names. </summary>
		public Result InitView(bool p_Modal, string p_Moniker, string p_Event, int p_CurrentID, string p_Title, int p_Option1, int p_Option2, int p_Option3)
		{
			m_BusinessObject = p_Moniker.Substring(p_Moniker.LastIndexOf('.') + 1);
			m_Event = p_Event;
			return base.InitView(p_Modal, true, this.PageUrl) + OpenModalWindow(this.PageUrl, 400, 250, p_Title);
		}

		protected override Result PerformSearch(DBOperativeCollection p_Wheres, bool p_Substitute)
		{
			p_Wheres.Add(new IDOperativeByCommonID("Core", "EventHandler.Event.BusinessObjectName", ComparisonOperator.EQUALS, m_BusinessObject));
			p_Wheres.Add(new IDOperativeByCommonID("Core", "EventHandler.Event.Name", ComparisonOperator.EQUALS, m_Event));
			return base.PerformSearch(p_Wheres, p_Substitute);
		}

		/// <summary> Closes the window, handing the chosen formula to the caller. </summary>
		public Result OnSelectFormula(object p_Key)
		{
			IEventHandler handler = ServerApplication.NewComponent<IEventHandler>();
			handler.HandlerKey = Convert.ToInt32(p_Key);
			Result result = handler.LoadByKey();
			if (result.IsSuccess)
				result += CloseModalView(handler.HandlerKey, handler.HandlerDisplayName);
			return result;
		}
	}
}
