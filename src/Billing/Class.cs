/*
 * Class maps one row of table Class to an object. LoadByKey selects the row by Code and fills the
 * fields and both formula handlers. Add, Update and Delete each go through Execute, which binds
 * the same six values as @p0 to @p5 in column order. A formula is stored by its handler key: a key
 * of zero or less is written as NULL, and a NULL is read back as a cleared handler.
 */
namespace Welririx.Billing
{
	using System;
	using System.Data;
	using Mono.Data.Sqlite;
	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.Core.Data;

	/// <summary> An account class. </summary>
	public interface IClass
	{
		string Code { get; set; }
		string Description { get; set; }
		DateTime? EffectiveDate { get; set; }
		DateTime? ExpireDate { get; set; }
		IEventHandler DueDateFormula { get; set; }
		IEventHandler DelinquentDateFormula { get; set; }
		Result LoadByKey();
		Result Add();
		Result Update();
		Result Delete();
	}

	/// <summary> The account class of table Class, by Code. </summary>
	public class Class : IClass
	{
		public string Code { get; set; } = NullDefault.StringDefault;
		public string Description { get; set; } = NullDefault.StringDefault;
		public DateTime? EffectiveDate { get; set; }
		public DateTime? ExpireDate { get; set; }
		/// <summary>
		/// Each Class gets its own handler objects, which NewComponent builds from the interface
		/// name (EventHandler).
		/// </summary>
		public IEventHandler DueDateFormula { get; set; } = ServerApplication.NewComponent<IEventHandler>();
		public IEventHandler DelinquentDateFormula { get; set; } = ServerApplication.NewComponent<IEventHandler>();

		/// <summary> Loads the class of Code with its formulas; no such class: IsNoDataFound. </summary>
		public Result LoadByKey()
		{
			DataTable table = Database.Select("Class", "*", new DBOperativeCollection { new IDOperativeByCommonID("Billing", "Class.Code", ComparisonOperator.EQUALS, Code) });
			if (table.Rows.Count == 0)
				return Result.NoDataFound;
			DataRow row = table.Rows[0];
			Description = Converter.CastToString(row["Description"]);
			EffectiveDate = ToDate(row["EffectiveDate"]);
			ExpireDate = ToDate(row["ExpireDate"]);
			// The + keeps the first failure and carries IsNoDataFound from either side, so a
			// missing formula row makes an otherwise good load report IsNoDataFound.
			return LoadFormula(DueDateFormula, row["DueDateFormula"]) + LoadFormula(DelinquentDateFormula, row["DelinquentDateFormula"]);
		}

		public Result Add()
		{
			// There is no column list, so the table's column order must match the order of the
			// values that Execute binds.
			return Execute("INSERT INTO Class VALUES (@p0, @p1, @p2, @p3, @p4, @p5)");
		}

		/// <summary> Stores the class; no class of that Code: code 2018. </summary>
		public Result Update()
		{
			return Execute("UPDATE Class SET Description = @p1, EffectiveDate = @p2, ExpireDate = @p3, DueDateFormula = @p4, DelinquentDateFormula = @p5 WHERE Code = @p0");
		}

		/// <summary> Deletes the class; refused by a reference (an account uses it): code 6012. </summary>
		public Result Delete()
		{
			return Execute("DELETE FROM Class WHERE Code = @p0");
		}

		private Result Execute(string p_Sql)
		{
			try
			{
				// Every statement gets all six values, even where it uses only @p0. When zero rows
				// change, the result is code 2018.
				if (Database.Execute(p_Sql, Code, Description, EffectiveDate, ExpireDate, FormulaKey(DueDateFormula), FormulaKey(DelinquentDateFormula)) == 0)
					return new Result(this, 2018L, ResultSeverity.Error, "No account class " + Code);
				return Result.Success;
			}
			catch (SqliteException ex)
			{
				// Any SqliteException from any of the three statements becomes code 6012 with
				// SQLite's message.
				return new Result(this, 6012L, ResultSeverity.Error, ex.Message);
			}
		}

		private static object FormulaKey(IEventHandler p_Handler)
		{
			// A cleared handler has key 0, so it is stored as NULL and comes back through
			// LoadFormula as Clear.
			return p_Handler.HandlerKey > 0 ? (object)p_Handler.HandlerKey : null;
		}

		private static Result LoadFormula(IEventHandler p_Handler, object p_Key)
		{
			if (p_Key is DBNull)
				return p_Handler.Clear();
			p_Handler.HandlerKey = Convert.ToInt32(p_Key);
			return p_Handler.LoadByKey();
		}

		private static DateTime? ToDate(object p_Value)
		{
			// Dates are written as yyyy-MM-dd text. A value that is not a string, such as DBNull,
			// gives null.
			return p_Value is string text ? DateTime.Parse(text) : (DateTime?)null;
		}
	}
}
