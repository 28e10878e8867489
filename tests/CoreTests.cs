/*
 * Tests the core through the company server fixture, starting a new core for each test. Start
 * wires the order, detail and item-list delegates after startup, so the fields hold whatever the
 * core reported last. Find depends on that wiring, because QueryItems returns nothing directly.
 * Sync, order editing, optionals, order marks and checkout are checked against the shipped company
 * data, where Latte costs 120 and Americano 90. One test uses its own database file to check how
 * order marks are kept.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using PioLibraryCore;
using PioLibraryCore.UtilityLayer;
using vPOSCoreDataAccess;
using vPOSCoreDataAccess.ObjectLayer.Schema;
using vPOSRetailLibrary.CoreLibrary;
using Xunit;

namespace vPOSRetailLibrary.Tests
{
	[Collection("CloudServer")]
	public class CoreTests
	{
		private readonly CloudServerFixture cloud;
		private TcReceipt order = null!;
		private TcReceiptDetail? detail;
		private Collection<TcItems>? shown;

		public CoreTests(CloudServerFixture cloud)
		{
			this.cloud = cloud;
		}

		private async Task<vPosRetailCore> Start(bool Fresh = true)
		{
			var core = await cloud.StartCore(Fresh);
			// These delegates are assigned after StartCore has already run Initialization, so they
			// capture only events from later calls.
			core.CoreUIDelegates.DisplayCurrentOrderDelegate = o => order = o;
			core.CoreUIDelegates.DisplayCurrentOrderDetailDelegate = d => detail = d;
			core.CoreUIDelegates.DisplayQueryItemsDelegate = items => shown = items;
			return core;
		}

		private TcItems Find(vPosRetailCore core, string Name)
		{
			core.QueryItems(Name);
			// Single throws unless exactly one shown item has exactly this name; partial matches
			// are filtered out here.
			return shown!.Single(i => i.iName == Name);
		}

		[Fact]
		public void RegistrationResolvesTheCoreWithItsClientAndDatabase()
		{
			var provider = new ServiceCollection().AddvPOSRetailLibrary().BuildServiceProvider();

			Assert.NotNull(provider.GetRequiredService<vPosRetailCore>());
			Assert.IsType<TSQLite32>(provider.GetRequiredService<IDataBase>());
			var client = provider.GetRequiredService<IHttpClientFactory>().CreateClient("CloudSyncClient");
			// With no host override, the named client keeps the base address built into the
			// registration.
			Assert.Equal("https://erp.pos-vendor.example/api/vPOSRetail/", client.BaseAddress!.ToString());
		}

		[Fact]
		public async Task InitializationLinksSyncsAndPicksStaffAndSales()
		{
			var statuses = new List<string>();
			var core = await cloud.StartCore(Setup: c =>
			{
				c.CoreUIDelegates.DisplaySyncstatus = s => statuses.Add(s);
				c.CoreUIDelegates.DisplayCmpylink = async n =>
				{
					// The delay and the empty-status check show that sync does not begin until the
					// link delegate's task has finished.
					await Task.Delay(200);
					Assert.Empty(statuses);
					await cloud.Link(n);
				};
			});

			Assert.Single(cloud.LinkNumbers);
			// The server draws link numbers from 100000 to 999999, so a link number is always six
			// digits.
			Assert.Matches("^[0-9]{6}$", cloud.LinkNumbers[0]);
			Assert.Contains("更新品項完成,總共6筆...", statuses);
			Assert.Contains("更新單位相關人員完成,總共3筆...", statuses);
			Assert.Contains("更新組合優惠主檔完成,總共1筆...", statuses);
			// The last status is an empty string, which clears the status display.
			Assert.Equal("", statuses[^1]);
			Assert.Equal(["M001", "M002"], core.StaffList.Select(m => m.UnitMemberId));
			Assert.Equal("M002", core.StaffUser!.UnitMemberId);
			Assert.Equal("M003", core.SalesUser!.UnitMemberId);
		}

		[Fact]
		public async Task SecondSyncBringsOnlyChangedRows()
		{
			var core = await Start();
			// The milliseconds are kept so the final assert proves the timestamp survives storage
			// and parsing at full precision.
			cloud.ChangeCompanyItem("I002", 95, new DateTime(2026, 12, 1, 8, 0, 0, 123));
			var statuses = new List<string>();
			core.CoreUIDelegates.DisplaySyncstatus = s => statuses.Add(s);

			await core.Initialization();

			// Only rows newer than the local maximum of updated are fetched, so the second sync
			// brings back just the changed item and none of the unchanged units or members.
			Assert.Contains("更新品項完成,總共1筆...", statuses);
			Assert.Contains("更新單位完成,總共0筆...", statuses);
			Assert.Contains("更新單位相關人員完成,總共0筆...", statuses);
			Assert.Equal(95, Find(core, "Americano").iPriceBase);
			Assert.Equal(new DateTime(2026, 12, 1, 8, 0, 0, 123), new DataModelAccess(cloud.DataBase).GetTableLastUpdated("cItem", "updated", DateTime.MinValue));
		}

		[Fact]
		public async Task ChangeStaffAndSalesSetTheCurrentOrder()
		{
			var core = await Start();

			core.ChangeStaff(core.StaffList[0]);
			core.ChangeSales(core.SalesList[0]);

			Assert.Equal("M001", order.updater);
			Assert.Equal("M003", order.rTradUser);
			Assert.Equal("M001", core.StaffUser!.UnitMemberId);
		}

		[Fact]
		public async Task QueryItemsShowsAtMostTenAndIgnoresEmptyText()
		{
			var core = await Start();
			// The twelve items go straight into the local table, bypassing sync, so the query has
			// more hits than it shows.
			new DataModelAccess(cloud.DataBase).UpdatecItem(Enumerable.Range(1, 12).Select(i => new TcItems { ItemId = $"G{i}", iName = $"Green Tea {i}", iType = 1, iPriceBase = 50 }));

			core.QueryItems("Tea");
			Assert.Equal(10, shown!.Count);
			Assert.All(shown, i => Assert.Contains("Tea", i.iName));
			shown = null;
			core.QueryItems("");
			Assert.Null(shown);
		}

		[Fact]
		public async Task OrderEditingBumpsChangesSelectsAndDeletesLines()
		{
			var core = await Start();
			var latte = Find(core, "Latte");
			var americano = Find(core, "Americano");

			core.AddProductToCurrentOrder(latte);
			core.AddProductToCurrentOrder(latte);
			// Adding an item that is already in the order raises its line's quantity instead of
			// adding a second line.
			Assert.Equal(2, Assert.Single(order.Details).rdQuantity);
			core.AddProductToCurrentOrder(americano);
			Assert.Equal("I002", detail!.ItemId);
			core.CurrentOrderDetailQuantityChange(-1);
			Assert.Equal(1, detail.rdQuantity);
			core.CurrentOrderDetailQuantityChange(2);
			Assert.Equal(3, detail.rdQuantity);
			// The total comes from the lines: 2 × 120 + 3 × 90 = 510.
			Assert.Equal(2 * 120 + 3 * 90, order.rTotalAmount);

			core.SetCurrentOrderDetail(order.Details[0]);
			Assert.Equal("I001", detail.ItemId);
			core.CurrentOrderDetailDelete();
			Assert.Equal("I002", Assert.Single(order.Details).ItemId);
			// Deleting the selected line selects the line that remains; deleting the last line
			// leaves no selection.
			Assert.Same(order.Details[0], detail);
			Assert.Equal(3 * 90, order.rTotalAmount);
			core.CurrentOrderDetailDelete();
			Assert.Empty(order.Details);
			Assert.Null(detail);
		}

		[Fact]
		public async Task OptionalsAddAPriceOrAFactorAndPickedAgainRestore()
		{
			var core = await Start();
			core.AddProductToCurrentOrder(Find(core, "Latte"));

			core.CurrentOrderDetailAddOptional("O001");
			Assert.Equal(140, detail!.rdPrice);
			core.CurrentOrderDetailAddOptional("O002");
			// Picking O002 leaves it as the only optional, so the price is 120 × 0.8 = 96 rather
			// than 140 scaled; the precision argument absorbs floating-point error.
			Assert.Equal(96, detail.rdPrice, 6);
			Assert.Equal("O002", Assert.Single(detail.Optionals).ItemId);
			// Picking the same optional again removes it and restores the base price.
			core.CurrentOrderDetailAddOptional("O002");
			Assert.Equal(120, detail.rdPrice);
			Assert.Empty(detail.Optionals);
			// I002 is not an optional, so the call leaves the total unchanged.
			core.CurrentOrderDetailAddOptional("I002");
			Assert.Equal(120, order.rTotalAmount);
		}

		[Fact]
		public async Task GeneratedOrdersTakeConsecutiveMarksEvenAfterARestart()
		{
			var core = await Start();
			core.GenerateOrder();
			var first = order;
			core.GenerateOrder();
			var now = DateTime.Now;

			// The order number is the two-digit year, the three-digit day of the year, the host
			// name and the three-digit mark; for example, year 2026, day 5 and mark 7 give 26005,
			// then the host, then 007.
			Assert.Equal($"{now:yy}{now.DayOfYear:D3}{System.Net.Dns.GetHostName()}{first.rMark:D3}", first.rNumber);
			Assert.Equal(first.rMark + 1, order.rMark);
			core.CurrentOrderDelete();
			// Deleting the current order starts a new one, which takes the next mark.
			Assert.Equal(first.rMark + 2, order.rMark);

			// A non-fresh start keeps the database file, so the day's mark counter continues
			// across the restart.
			core = await Start(Fresh: false);
			core.GenerateOrder();
			Assert.Equal(first.rMark + 3, order.rMark);
		}

		[Fact]
		public void OrderMarkCleanDropsEarlierDaysOnly()
		{
			var db = new TSQLite32(Path.GetFullPath("marks-test.db"));
			using var dm = new OrderDataModelAccess(db);
			dm.CheckDBSchema();
			int today = utilDate.GetDateNumber(DateTime.Now), yesterday = utilDate.GetDateNumber(DateTime.Now.AddDays(-1));
			dm.GetCurrentOrderMark(yesterday);
			var todayMark = dm.GetCurrentOrderMark(today);

			dm.OrderMarkClean();

			// Yesterday's row was dropped, so its counter starts again at 0, while today's
			// continues from where it was.
			Assert.Equal(0, dm.GetCurrentOrderMark(yesterday));
			Assert.Equal(todayMark + 1, dm.GetCurrentOrderMark(today));
		}

		[Fact]
		public async Task CheckoutStoresTheOrderAndAdvancesTheInvoiceNumber()
		{
			var core = await Start();
			int calculateViews = 0, invoiceViews = 0;
			core.CoreUIDelegates.DisplayCalculateViewDelegate = o => calculateViews++;
			core.CoreUIDelegates.DisplayGenerateInvoiceViewDelegate = () => invoiceViews++;
			core.SetInvoiceNumber("AB00000099", "AB00000001", "AB00000200");

			core.PreCalculateOrder();
			// With no lines in the order, PreCalculateOrder does not show the calculate view.
			Assert.Equal(0, calculateViews);
			core.AddProductToCurrentOrder(Find(core, "Latte"));
			core.CurrentOrderDetailQuantityChange(1);
			// The Latte line now has quantity 2, so the order totals 240.
			core.PreCalculateOrder();
			core.PrepareGenerateInvoice();
			Assert.Equal(1, calculateViews);
			Assert.Equal(1, invoiceViews);
			var sold = order;
			core.CurrentOrderCheckout();
			core.AddProductToCurrentOrder(Find(core, "Americano"));
			core.CurrentOrderCheckout();

			Assert.Empty(order.Details);
			var stored = cloud.DataBase.Query("select rTaxNumber, rTotalAmount, rCheckout from Receipt order by rTaxNumber");
			// The first checkout takes the set number AB00000099, and the next one takes
			// AB00000100.
			Assert.Equal("AB00000099", stored[0]["rTaxNumber"]);
			Assert.Equal(240.0, stored[0]["rTotalAmount"]);
			// SQLite returns integer columns as long, so the expected values are 1L and 2L.
			Assert.Equal(1L, stored[0]["rCheckout"]);
			Assert.Equal("AB00000100", stored[1]["rTaxNumber"]);
			var lines = cloud.DataBase.Query("select ItemId, rdQuantity from ReceiptDetail where ReceiptId = @p0", sold.ReceiptId);
			Assert.Equal("I001", lines.Single()["ItemId"]);
			Assert.Equal(2L, lines.Single()["rdQuantity"]);
		}
	}
}
