// The host's part, as a POS screen does it: register the library, point it at the company server
// named by VPOS_CLOUD_URL, link and sync, sell the first item found for the argument, and write the
// receipt preview to receipt.png.
using System.Collections.ObjectModel;
using Microsoft.Extensions.DependencyInjection;
using vPOSCoreDataAccess.ObjectLayer.Schema;
using vPOSRetailLibrary.CoreLibrary;
using vPOSRetailLibrary.PrinterLibrary;

var services = new ServiceCollection();
services.AddvPOSRetailLibrary();
var cloudUrl = Environment.GetEnvironmentVariable("VPOS_CLOUD_URL");
if (!string.IsNullOrEmpty(cloudUrl))
{
	// The named client is configured again only when the variable is set; otherwise the client
	// keeps the base address that AddvPOSRetailLibrary registers.
	services.AddHttpClient("CloudSyncClient", c => c.BaseAddress = new Uri(cloudUrl));
}
var core = services.BuildServiceProvider().GetRequiredService<vPosRetailCore>();

Collection<TcItems> found = new();
TcReceipt? order = null;
// The delegates are set before Initialization because it calls them. The tests show that syncing
// waits until this returned task completes, so pressing Enter here is what lets sync begin.
core.CoreUIDelegates.DisplayCmpylink = LinkNumber =>
{
	Console.WriteLine($"Link number: {LinkNumber}. Enter it at the company server, then press Enter.");
	Console.ReadLine();
	return Task.CompletedTask;
};
core.CoreUIDelegates.DisplaySyncstatus = Status => Console.WriteLine(Status);
// QueryItems reports hits only through this delegate, and with empty text it makes no call, so
// found stays empty and the program stops with no item found.
core.CoreUIDelegates.DisplayQueryItemsDelegate = Items => found = Items;
core.CoreUIDelegates.DisplayCurrentOrderDelegate = Order =>
{
	order = Order;
	Console.WriteLine($"Order {Order.rNumber}: {Order.rItemCount} lines, {Order.rTotalAmount:N0}");
};

await core.Initialization();
Console.WriteLine($"Staff: {core.StaffUser?.umName}, sales: {core.SalesUser?.umName}");
// The first number is the one the next checkout takes; each checkout moves it on by one, so
// AB00000001 is followed by AB00000002.
core.SetInvoiceNumber("AB00000001", "AB00000001", "AB00000100");
core.QueryItems(args.Length > 0 ? args[0] : "");
if (found.Count == 0)
{
	Console.WriteLine("No item found.");
	return;
}
core.AddProductToCurrentOrder(found[0]);
// The order is captured before checkout, because checkout replaces the current order with a new
// empty one through DisplayCurrentOrderDelegate.
var sold = order!;
core.CurrentOrderCheckout();
Console.WriteLine($"Checked out {sold.rNumber} as invoice {sold.rTaxNumber}.");

var printer = new PrinterDrawer("P1", "Receipt Printer", "Welcome", "vPOS Retail", "02-1234-5678", "1 Main Road");
// rCheckoutTime is nullable, so the order date is used when it is not set.
printer.SetReceiptData(sold.rCheckoutTime ?? sold.rDate, sold.rTaxNumber, sold.rItemCount, sold.rTotalQty, sold.rTotalAmount,
	sold.Details.Select(d => (d.item.iName, string.Join(", ", d.Optionals.Select(o => o.iName)), (double)d.rdQuantity, d.rdPrice)).ToList());
File.WriteAllBytes("receipt.png", printer.PreView());
Console.WriteLine("Receipt written to receipt.png.");
