using System.Collections.ObjectModel;

namespace vPOSCoreDataAccess.ObjectLayer.Schema
{
	/// <summary>
	/// A cItem row: an item for sale, or with iType 11 an optional for another item, whose iUnit
	/// "1" adds iPriceBase to the price and "2" takes iPriceBase as a factor.
	/// </summary>
	public class TcItems
	{
		public string ItemId { get; set; } = "";
		public string iName { get; set; } = "";
		public int iType { get; set; }
		public string iUnit { get; set; } = "";
		public double iPriceBase { get; set; }
		public DateTime updated { get; set; }
	}

	/// <summary>
	/// A cUnit row: a unit of the company, such as a shop.
	/// </summary>
	public class TcUnit
	{
		public string UnitId { get; set; } = "";
		public string uName { get; set; } = "";
		public DateTime updated { get; set; }
	}

	/// <summary>
	/// A cUnitMember row: umType "2" is staff, "3" is sales.
	/// </summary>
	public class TcUnitMember
	{
		public string UnitMemberId { get; set; } = "";
		public string umName { get; set; } = "";
		public string umType { get; set; } = "";
		public string? umTel { get; set; }
		public DateTime updated { get; set; }
	}

	/// <summary>
	/// A cOffers row: a combination offer.
	/// </summary>
	public class TcOffers
	{
		public string OffersId { get; set; } = "";
		public string oName { get; set; } = "";
		public DateTime updated { get; set; }
	}

	/// <summary>
	/// An order; once checked out, a Receipt row with its ReceiptDetail rows.
	/// </summary>
	public class TcReceipt
	{
		public string ReceiptId { get; set; } = "";
		public DateTime rDate { get; set; }
		public int rMark { get; set; }
		public string rNumber { get; set; } = "";
		public int rType { get; set; }
		public string rTradUser { get; set; } = "";
		public string rTaxNumber { get; set; } = "";
		public int rCheckout { get; set; }
		public DateTime? rCheckoutTime { get; set; }
		public int rItemCount { get; set; }
		public int rTotalQty { get; set; }
		public double rTotalAmount { get; set; }
		public string updater { get; set; } = "";
		public DateTime updated { get; set; }
		public Collection<TcReceiptDetail> Details { get; } = new Collection<TcReceiptDetail>();

		/// <summary>
		/// Fills the totals from the detail lines: their count, their quantities and price times
		/// quantity.
		/// </summary>
		public void Calculate()
		{
			rItemCount = Details.Count;
			rTotalQty = Details.Sum(d => d.rdQuantity);
			rTotalAmount = Details.Sum(d => d.rdPrice * d.rdQuantity);
		}
	}

	public class TcReceiptDetail
	{
		public string ReceiptDetailId { get; set; } = "";
		public string ReceiptId { get; set; } = "";
		public string ItemId { get; set; } = "";
		public int rdSort { get; set; }
		public double rdPrice { get; set; }
		public int rdQuantity { get; set; }
		public TcItems item { get; set; } = new TcItems();
		public Collection<TcItems> Optionals { get; } = new Collection<TcItems>();
	}
}
