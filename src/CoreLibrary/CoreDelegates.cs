/*
 * Holds nullable callback slots that the UI fills in, so core code can push sync status, company
 * link numbers, item query results, the current order and detail, and the checkout and invoice
 * views without knowing the UI type.
 */
namespace vPOSRetailLibrary.CoreLibrary
{
	using System.Collections.ObjectModel;
	using vPOSCoreDataAccess.ObjectLayer.Schema;

	public class CoreDelegates
	{
		/// <summary>
		/// The only callback that returns a Task, so callers can await the UI's handling of the
		/// link number.
		/// </summary>
		public delegate Task DisplayCmpyLink(string LinkNumber);
		public DisplayCmpyLink? DisplayCmpylink {  get; set; }
		//------------------------------
		public delegate void DisplaySyncStatus(string SyncStatus);
		/// <summary>
		/// Callers invoke this with ?. or a null check because the UI may leave it unset.
		/// </summary>
		public DisplaySyncStatus? DisplaySyncstatus { get; set; }
		//------------------------------
		public delegate void DisplayQueryItems(Collection<TcItems> items);
		public DisplayQueryItems? DisplayQueryItemsDelegate { get; set; }

		public delegate void DisplayCurrentOrder(TcReceipt Order);
		public DisplayCurrentOrder? DisplayCurrentOrderDelegate { get; set; }

		public delegate void DisplayCurrentOrderDetail(TcReceiptDetail OrderDetail);
		public DisplayCurrentOrderDetail? DisplayCurrentOrderDetailDelegate { get; set; }
		public delegate void DisplayCalculateView(TcReceipt Order);
		public DisplayCalculateView? DisplayCalculateViewDelegate { get; set; }
		public delegate void DisplayGenerateInvoiceView();
		public DisplayGenerateInvoiceView? DisplayGenerateInvoiceViewDelegate { get; set; }
	}
}
