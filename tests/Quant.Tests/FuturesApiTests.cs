/*
 * Exercises FuturesApi over the trade gateway, with its answers coming back through callbacks.
 * Each test turns its callback into a TaskCompletionSource and waits up to 5 s for it. The
 * constructor connects the market server and logs in stock account 10001234 only when
 * AccountManager holds another account. LoginFutures must run first in every test.
 */
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Quant.Common.Models;
using Quant.Futures;
using Quant.Services;
using Xunit;

namespace Quant.Tests
{
	/// <summary>
	/// FuturesApi over the trade gateway, its answers coming back on the feed.
	/// </summary>
	[Collection("program")]
	public class FuturesApiTests
	{
		private readonly StubServerFixture _fixture;

		public FuturesApiTests(StubServerFixture fixture)
		{
			_fixture = fixture;
			fixture.ConnectMarketServer();
			if (AccountManager.Account.FundID != "10001234")
			{
				Assert.True(AccountManager.Login("10001234", "123456").IsSuccess);
			}
		}

		/// <summary>
		/// Logs in to the fixture's futures port; the callback passes an error text, and an empty
		/// one means success.
		/// </summary>
		private void LoginFutures()
		{
			var login = new TaskCompletionSource<string>();
			Assert.True(FuturesApi.Login("127.0.0.1", _fixture.Server.FuturesPort, error => login.TrySetResult(error)));
			Assert.True(login.Task.Wait(5000), "no login answer");
			Assert.Equal("", login.Task.Result);
		}

		[Fact]
		public void QueryFundAfterLoginCallsBackWithTheAccountsRow()
		{
			LoginFutures();
			var answer = new TaskCompletionSource<DataTable>();
			Assert.True(FuturesApi.QueryFund((result, error) => answer.TrySetResult(result)));
			Assert.True(answer.Task.Wait(5000), "no fund answer");

			var account = _fixture.Server.Futures.Account("80001234");
			// The answer holds exactly one row, and its string columns are parsed and compared as
			// doubles with the fixture account's figures.
			DataRow row = answer.Task.Result.Rows.Cast<DataRow>().Single();
			Assert.Equal("80001234", row["AccountID"]);
			Assert.Equal((double)account.Balance, double.Parse((string)row["Balance"]));
			Assert.Equal((double)account.Available, double.Parse((string)row["Available"]));
		}

		[Fact]
		public void ACallRefusedForNoLoginOnItsConnectionIsSentAgainWithTheAccountAndReportsSuccess()
		{
			LoginFutures();
			// After the gateway forgets its logins, the query must still come back with the
			// account's row.
			_fixture.Server.Gateway.ForgetLogins();
			try
			{
				var answer = new TaskCompletionSource<DataTable>();
				Assert.True(FuturesApi.QueryFund((result, error) => answer.TrySetResult(result)));
				Assert.True(answer.Task.Wait(5000), "no fund answer");
				Assert.Equal("80001234", answer.Task.Result.Rows[0]["AccountID"]);
			}
			finally
			{
				// Logs the stock account in again in every case, so the tests that follow in the
				// collection find it logged in.
				Assert.True(AccountManager.Login("10001234", "123456").IsSuccess);
			}
		}

		[Fact]
		public void ARefusedOrderReachesTheCallbackAsFuturesError()
		{
			LoginFutures();
			var answer = new TaskCompletionSource<FuturesError>();
			// IF9999 is not a contract the front knows, so the answer carries a nonzero ErrorID
			// and a message naming that contract.
			Assert.True(FuturesApi.Order((result, error) => answer.TrySetResult(error), 0, 0, 0, 0, 0, "80001234", "IF9999", "0", 3500m, 1m, "0", "1", 1m,
				"2", "3", "1", "1", "0", 0, 0, 0, 0m, "", "", 1));
			Assert.True(answer.Task.Wait(5000), "no order answer");
			Assert.Equal("合约IF9999不存在", answer.Task.Result.ErrorMsg);
			Assert.NotEqual(0, answer.Task.Result.ErrorID);
		}
	}
}
