namespace Welririx.Core
{
	using System;

	public enum ResultSeverity { None, Error }

	/// <summary> Outcome of an operation: a success, or the first failure with its code and message. </summary>
	public class Result
	{
		public static Result Success { get { return new Result(0L, ResultSeverity.None, ""); } }
		/// <summary> A success that found no row. </summary>
		public static Result NoDataFound { get { return new Result(0L, ResultSeverity.None, "") { IsNoDataFound = true }; } }

		public long Code { get; }
		public ResultSeverity Severity { get; }
		public string Message { get; }
		public bool IsNoDataFound { get; private set; }
		public bool IsSuccess { get { return Severity != ResultSeverity.Error; } }

		public Result(object source, long code, ResultSeverity severity, string message) : this(code, severity, message) { }
		public Result(long code, ResultSeverity severity, string message)
		{
			Code = code;
			Severity = severity;
			Message = message;
		}

		public static Result operator +(Result a, Result b)
		{
			Result first = a.IsSuccess ? b : a;
			return new Result(first.Code, first.Severity, first.Message) { IsNoDataFound = a.IsNoDataFound || b.IsNoDataFound };
		}

		/// <summary> Throws when this is a failure. </summary>
		public void Assert()
		{
			if (!IsSuccess)
				throw new InvalidOperationException(Code + ": " + Message);
		}
	}

	public static class Converter
	{
		public static string CastToString(object p_Value)
		{
			return Convert.ToString(p_Value) ?? "";
		}

		public static bool StringToBoolean(string p_Value)
		{
			return bool.Parse(p_Value);
		}
	}
}
