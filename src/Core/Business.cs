namespace Welririx.Core.Business
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;
	using Welririx.Core.Data;

	public static class NullDefault
	{
		public const string StringDefault = "";
	}

	/// <summary> A formula: a handler of a business object's event. </summary>
	public interface IEventHandler
	{
		int HandlerKey { get; set; }
		string HandlerDisplayName { get; set; }
		Result Clear();
		Result LoadByKey();
	}

	public interface IEventHandlerCollection : IEnumerable
	{
		Result Load(DBOperativeCollection p_Wheres);
	}

	public class EventHandler : IEventHandler
	{
		public int HandlerKey { get; set; }
		public string HandlerDisplayName { get; set; } = NullDefault.StringDefault;

		public Result Clear()
		{
			HandlerKey = 0;
			HandlerDisplayName = NullDefault.StringDefault;
			return Result.Success;
		}

		/// <summary> Fills the name from the key; no such handler: IsNoDataFound. </summary>
		public Result LoadByKey()
		{
			EventHandlerCollection handlers = new EventHandlerCollection();
			handlers.Load(new DBOperativeCollection { new IDOperativeByCommonID("Core", "EventHandler.HandlerKey", ComparisonOperator.EQUALS, HandlerKey) });
			if (handlers.Count == 0)
				return Result.NoDataFound;
			HandlerDisplayName = handlers[0].HandlerDisplayName;
			return Result.Success;
		}
	}

	public class EventHandlerCollection : List<IEventHandler>, IEventHandlerCollection
	{
		/// <summary> Fills the collection with the handlers that meet the conditions. </summary>
		public Result Load(DBOperativeCollection p_Wheres)
		{
			foreach (DataRow row in Database.Select("EventHandler", "HandlerKey, HandlerDisplayName", p_Wheres).Rows)
				Add(new EventHandler { HandlerKey = Convert.ToInt32(row[0]), HandlerDisplayName = (string)row[1] });
			return Result.Success;
		}
	}
}
