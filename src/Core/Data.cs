namespace Welririx.Core.Data
{
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Data;
	using System.IO;
	using Mono.Data.Sqlite;

	public enum ComparisonOperator { EQUALS, Contains, IS, GreaterThanEqualToField, LessThanEqualToField }
	public enum Concatinator { AND, OR }

	/// <summary> One condition of a WHERE clause. </summary>
	public abstract class DBOperative
	{
		/// <summary> How it joins the conditions before it; null: as its collection says. </summary>
		internal Concatinator? m_Join;
		internal abstract string ToSql(SqliteCommand p_Command);
	}

	public class DBOperativeCollection : List<DBOperative>
	{
		/// <summary> The conditions as SQL, their values added to the command's parameters. </summary>
		internal string ToSql(SqliteCommand p_Command, Concatinator p_Join = Concatinator.AND)
		{
			string sql = "";
			foreach (DBOperative op in this)
				sql += (sql.Length == 0 ? "" : " " + (op.m_Join ?? p_Join) + " ") + op.ToSql(p_Command);
			return sql;
		}
	}

	/// <summary> A condition on "Table.Column", or on "Table.Ref.Column": Column of the Ref row that Table.Ref points at. </summary>
	public class IDOperativeByCommonID : DBOperative
	{
		private static readonly string[] m_SQL = { "=", "LIKE", "IS", ">=", "<=" };
		private readonly string m_CommonID;
		private readonly ComparisonOperator m_Operator;
		private readonly object m_Value;

		public IDOperativeByCommonID(string p_Module, string p_CommonID, ComparisonOperator p_Operator, object p_Value)
		{
			m_CommonID = p_CommonID;
			m_Operator = p_Operator;
			m_Value = p_Value;
		}

		internal override string ToSql(SqliteCommand p_Command)
		{
			string[] part = m_CommonID.Split('.');
			string column = part.Length == 2 ? m_CommonID
				: "(SELECT " + part[2] + " FROM " + part[1] + " WHERE " + part[1] + ".rowid = " + part[0] + "." + part[1] + ")";
			object value = m_Operator == ComparisonOperator.Contains ? "%" + m_Value + "%"
				: m_Operator == ComparisonOperator.IS && "null".Equals(m_Value) ? null : m_Value;
			return column + " " + m_SQL[(int)m_Operator] + " " + Database.AddParameter(p_Command, value);
		}
	}

	/// <summary> Conditions in brackets, joined to each other by one concatinator and to the rest by another. </summary>
	public class IDOpNestCollection : DBOperative
	{
		private readonly DBOperativeCollection m_Collection;
		private readonly Concatinator m_Inner;

		public IDOpNestCollection(DBOperativeCollection p_Collection, Concatinator p_Outer, Concatinator p_Inner)
		{
			m_Collection = p_Collection;
			m_Join = p_Outer;
			m_Inner = p_Inner;
		}

		internal override string ToSql(SqliteCommand p_Command)
		{
			return "(" + m_Collection.ToSql(p_Command, m_Inner) + ")";
		}
	}

	/// <summary> The SQLite database file of the Web.config setting "Database", made from schema.sql on first use. </summary>
	public static class Database
	{
		public static SqliteConnection Open()
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["Database"]);
			bool isNew = !File.Exists(path);
			if (isNew)
				Directory.CreateDirectory(Path.GetDirectoryName(path));
			SqliteConnection connection = new SqliteConnection("Data Source=" + path);
			connection.Open();
			string sql = "PRAGMA foreign_keys = ON;";
			if (isNew)
				sql += new StreamReader(typeof(Database).Assembly.GetManifestResourceStream("schema.sql")).ReadToEnd();
			new SqliteCommand(sql, connection).ExecuteNonQuery();
			return connection;
		}

		/// <summary> Adds the value as the next parameter and returns its name; dates go in as yyyy-MM-dd. </summary>
		internal static string AddParameter(SqliteCommand p_Command, object p_Value)
		{
			string name = "@p" + p_Command.Parameters.Count;
			p_Command.Parameters.AddWithValue(name, p_Value is DateTime date ? date.ToString("yyyy-MM-dd") : p_Value ?? DBNull.Value);
			return name;
		}

		public static DataTable Select(string p_Table, string p_Columns, DBOperativeCollection p_Wheres)
		{
			using (SqliteConnection connection = Open())
			{
				SqliteCommand command = new SqliteCommand(connection);
				string where = p_Wheres.ToSql(command);
				command.CommandText = "SELECT " + p_Columns + " FROM " + p_Table + (where.Length > 0 ? " WHERE " + where : "");
				DataTable table = new DataTable();
				table.Load(command.ExecuteReader());
				return table;
			}
		}

		/// <summary> Runs the statement with the values as @p0, @p1...; returns the rows it changed. </summary>
		public static int Execute(string p_Sql, params object[] p_Values)
		{
			using (SqliteConnection connection = Open())
			{
				SqliteCommand command = new SqliteCommand(p_Sql, connection);
				foreach (object value in p_Values)
					AddParameter(command, value);
				return command.ExecuteNonQuery();
			}
		}
	}
}
