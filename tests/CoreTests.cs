/*
 * Checks how Result combines with +, Assert's throw on failure, and reading strings from the
 * embedded Strings.txt.
 */
namespace Welririx.Tests
{
	using System;
	using Welririx.Core;
	using Xunit;

	public class CoreTests
	{
		[Fact]
		public void SumKeepsFirstFailureAndNoDataFound()
		{
			Result first = new Result(7L, ResultSeverity.Error, "first");
			// Summed left to right: the first failure, code 7, wins over the later one, and
			// NoDataFound carries through the sum.
			Result sum = Result.Success + Result.NoDataFound + first + new Result(8L, ResultSeverity.Error, "second");
			Assert.False(sum.IsSuccess);
			Assert.Equal(7L, sum.Code);
			Assert.Equal("first", sum.Message);
			Assert.True(sum.IsNoDataFound);
			Assert.True((Result.Success + Result.Success).IsSuccess);
			Assert.Throws<InvalidOperationException>(() => sum.Assert());
		}

		[Fact]
		public void LoadLocalStringReadsKnownAndFailsUnknown()
		{
			// Preset to the ID; on success it is overwritten by the value from the matching line.
			string text = "InvalidFormula";
			Assert.True(ServerApplication.Strings.LoadLocalString(ref text, this, "InvalidFormula").IsSuccess);
			Assert.Contains("{0}", text);
			// An unknown ID returns a failure Result instead of throwing.
			Assert.False(ServerApplication.Strings.LoadLocalString(ref text, this, "NoSuchString").IsSuccess);
		}
	}
}
