/*
 * Checks the SQL and parameters built from conditions, a Class record's add, update, load and
 * delete against the SQLite database, and loading handlers through their event. The data tests
 * expect rows the database already holds, such as the handler named "End Of Next Month".
 */
namespace Welririx.Tests
{
	using System;
	using System.Linq;
	using Mono.Data.Sqlite;
	using Welririx.Billing;
	using Welririx.Core.Business;
	using Welririx.Core.Data;
	using Xunit;

	public class DataTests
	{
		[Fact]
		public void WhereRendersEachOperatorAndNest()
		{
			// No connection is needed, because only the SQL text and the parameters are built.
			SqliteCommand command = new SqliteCommand();
			DBOperativeCollection nest = new DBOperativeCollection
			{
				new IDOperativeByCommonID("Billing", "Class.ExpireDate", ComparisonOperator.GreaterThanEqualToField, new DateTime(2026, 2, 3)),
				new IDOperativeByCommonID("Billing", "Class.ExpireDate", ComparisonOperator.IS, "null"),
			};
			DBOperativeCollection wheres = new DBOperativeCollection
			{
				new IDOpNestCollection(nest, Concatinator.AND, Concatinator.OR),
				new IDOperativeByCommonID("Billing", "Class.EffectiveDate", ComparisonOperator.LessThanEqualToField, new DateTime(2026, 2, 3)),
				new IDOperativeByCommonID("Billing", "Class.Code", ComparisonOperator.Contains, "x"),
				new IDOperativeByCommonID("Core", "EventHandler.Event.Name", ComparisonOperator.EQUALS, "y"),
			};
			// The nest joins its own conditions with OR and the rest with AND; a three-part ID
			// becomes a subquery, and parameters are numbered in the order they are added.
			Assert.Equal("(Class.ExpireDate >= @p0 OR Class.ExpireDate IS @p1) AND Class.EffectiveDate <= @p2 AND Class.Code LIKE @p3"
				+ " AND (SELECT Name FROM Event WHERE Event.rowid = EventHandler.Event) = @p4", wheres.ToSql(command));
			// Dates become yyyy-MM-dd text, "null" with IS becomes DBNull, and Contains wraps the
			// value in %.
			Assert.Equal(new object[] { "2026-02-03", DBNull.Value, "2026-02-03", "%x%", "y" }, command.Parameters.Cast<SqliteParameter>().Select(p => p.Value));
		}

		[Fact]
		public void ClassRoundTripAndRefusals()
		{
			// The code is made from the clock's ticks, so runs against the same database file
			// don't collide.
			Class accountClass = new Class { Code = "U" + DateTime.Now.Ticks, Description = "one", EffectiveDate = new DateTime(2026, 1, 2) };
			Assert.True(accountClass.LoadByKey().IsNoDataFound);
			// Updating a record that has not been added fails with the code asserted here.
			Assert.Equal(2018L, accountClass.Update().Code);
			// Set before Add; loading the record later fills in the handler's display name from
			// this key.
			accountClass.DueDateFormula.HandlerKey = 3;
			Assert.True(accountClass.Add().IsSuccess);
			accountClass.Description = "two";
			Assert.True(accountClass.Update().IsSuccess);

			Class loaded = new Class { Code = accountClass.Code };
			Assert.False(loaded.LoadByKey().IsNoDataFound);
			Assert.Equal(("two", new DateTime(2026, 1, 2), (DateTime?)null), (loaded.Description, loaded.EffectiveDate.Value, loaded.ExpireDate));
			Assert.Equal("End Of Next Month", loaded.DueDateFormula.HandlerDisplayName);
			Assert.Equal(0, loaded.DelinquentDateFormula.HandlerKey);

			// The same value fills both columns; while an Account row has this code, Delete
			// returns the failure code asserted below.
			Database.Execute("INSERT INTO Account VALUES (@p0, @p0)", accountClass.Code);
			Assert.Equal(6012L, accountClass.Delete().Code);
			Database.Execute("DELETE FROM Account WHERE Code = @p0", accountClass.Code);
			Assert.True(accountClass.Delete().IsSuccess);
			Assert.True(loaded.LoadByKey().IsNoDataFound);
		}

		[Fact]
		public void HandlersLoadThroughTheirEvent()
		{
			EventHandlerCollection handlers = new EventHandlerCollection();
			// The three-part ID selects handlers by the Name of the Event row each one points at.
			handlers.Load(new DBOperativeCollection { new IDOperativeByCommonID("Core", "EventHandler.Event.Name", ComparisonOperator.EQUALS, "DelinquentDateFormula") });
			Assert.Equal(new[] { 4, 5 }, handlers.Select(h => h.HandlerKey));
		}
	}
}
