/*
 * Checks Result's + operator: a null left side is accepted, and after an error and NoDataFound are
 * added, the sum fails, reports no data found, and keeps the error's code and text.
 */
using Welririx.Core;
using Xunit;

namespace Welririx.Tests
{
	public class ResultTests
	{
		[Fact]
		public void SumFailsWhenAnyPartFailsAndToleratesNullLeftSide()
		{
			Result res = null;
			res += Result.Success;
			Assert.True(res.IsSuccess);
			res += new Result(6012, ResultSeverity.Error, "linked");
			res += Result.NoDataFound;
			Assert.False(res.IsSuccess);
			Assert.True(res.IsNoDataFound);
			Assert.Equal(6012, res.Code);
			Assert.Equal("linked", res[0].Description);
			Assert.Equal("linked", res.Message);
		}
	}
}
