/*
 * Keeps the in-memory order being rung up at the POS and its selected line, and writes it through
 * OrderDataModelAccess at checkout. CurrentOrder is created lazily by GenerateOrder, so reading it
 * always yields an order. Adding products, options and deletions move the selected detail, and a
 * successful checkout clears the order and advances CurrentInvoiceNumber. The constructor calls
 * OrderMarkClean once before any order is generated.
 */
using PioLibraryCore.UtilityLayer;
using System.Collections.ObjectModel;
using vPOSCoreDataAccess;
using vPOSCoreDataAccess.ObjectLayer.Schema;
namespace vPOSRetailLibrary.CoreLibrary
{
	using PioLibraryCore;

	internal class OrderManage : IOrderManage
	{
		IDeviceManage deviceManage { get; set; }
		vPosRetailCore core { get; set; }
		IDataBase db { get; set; }
		public string CurrentInvoiceNumber { get; set; } = "";
		public string InvoiceNumberBegin { get; set; } = "";
		public string InvoiceNumberEnd { get; set; } = "";
		public Collection<TcReceipt> Orders { get; set; } = new Collection<TcReceipt>();
		public OrderManage(vPosRetailCore core, IDeviceManage deviceManage, IDataBase db)
		{
			this.core = core;
			this.deviceManage = deviceManage;
			this.db = db;
			using (var dm = new OrderDataModelAccess(db))
			{
				dm.OrderMarkClean();
			}

		}
		private TcReceipt? _currentOrder;
		/// <summary>
		/// Reading this creates and registers a new order when none exists, so even a null check on
		/// it starts a new receipt.
		/// </summary>
		public TcReceipt CurrentOrder
		{
			get
			{
				if (_currentOrder is null) { GenerateOrder(); }
				return _currentOrder;
			}
		}

		//-------------------------
		private TcReceiptDetail? _currentOrderDetail;
		public TcReceiptDetail? CurrentOrderDetail
		{
			get
			{
				if (_currentOrderDetail is null)
				{
					// With no explicit selection, the last detail line becomes current; an empty
					// order gives null.
					_currentOrderDetail = (CurrentOrder?.Details.Count > 0)? CurrentOrder.Details[CurrentOrder.Details.Count - 1]: null;
				}
				return _currentOrderDetail;
			}
		}
		public void ChangeStaff(TcUnitMember Staff)
		{
			CurrentOrder.updater = Staff.UnitMemberId;
		}
		public void ChangeSales(TcUnitMember Sales)
		{
			CurrentOrder.rTradUser = Sales.UnitMemberId;
		}
		//---------------------------------

		public void GenerateOrder()
		{
			DateTime now = DateTime.Now;

			using (var dm = new OrderDataModelAccess(db))
			{
				// The mark is the day's last mark plus one, so orders on the same day number 1, 2,
				// 3 and so on.
				var rMark = dm.GetCurrentOrderMark(utilDate.GetDateNumber(now)) + 1;
				_currentOrder = new TcReceipt()
				{
					ReceiptId= Ulid.NewUlid().ToGuid().ToString(),
					rDate = now,
					rMark = rMark,
					rNumber = $"{now:yy}{now.DayOfYear:D3}{deviceManage.dName}{rMark.ToString().PadLeft(3, '0')}",
					rType = 2,
					rTradUser= core.SalesUser.UnitMemberId,
					//-------------------
					updater = core.StaffUser.UnitMemberId,
					updated = now,

				};
				Orders.Add(_currentOrder);
			}
		}

		public TcReceiptDetail? AddProductToCurrentOrder(TcItems item)
		{
			TcReceiptDetail? addItem = null;
			// A product already on the order only gets its quantity raised by 1; otherwise a new
			// line is added with rdSort equal to the line count before the add.
			foreach (var o in CurrentOrder.Details)
			{
				if (o.ItemId == item.ItemId)
				{
					addItem = o;
					addItem.rdQuantity += 1;
					break;
				}
			}
			if (addItem is null)
			{
				addItem = new TcReceiptDetail()
				{
					item = item,
					ItemId = item.ItemId,
					ReceiptDetailId = Ulid.NewUlid().ToGuid().ToString(),
					ReceiptId = CurrentOrder.ReceiptId,
					rdSort = CurrentOrder.Details.Count,
					rdPrice = item.iPriceBase,
					rdQuantity = 1,
				};
				CurrentOrder.Details.Add(addItem);
			}
			_currentOrderDetail = addItem;
			return addItem;
		}
		public bool SetCurrentOrderDetail(TcReceiptDetail NewCurrentOrderDetail)
		{
			// Returns false both when the detail is not on the current order and when it is
			// already selected.
			if (CurrentOrder.Details.Contains(NewCurrentOrderDetail)
				&& _currentOrderDetail != NewCurrentOrderDetail)
			{

				_currentOrderDetail = NewCurrentOrderDetail;
				return true;
			}
			return false;
		}
		public TcReceiptDetail? CurrentOrderDetailAddOptional(TcItems item)
		{
			// Only items with iType 11 act as options, and at most one option is kept on a line at
			// a time.
			if (CurrentOrderDetail is not null && item.iType == 11)
			{
				if (CurrentOrderDetail.Optionals.Contains(item))
				{
					// Picking the selected option again removes it and restores the base price.
					CurrentOrderDetail.Optionals.Remove(item);
					CurrentOrderDetail.rdPrice = CurrentOrderDetail.item.iPriceBase;
				}
				else
				{
					CurrentOrderDetail.Optionals.Clear();
					CurrentOrderDetail.Optionals.Add(item);
					if (item.iUnit == "1")
					{
						// Unit "1" adds the option price: base 100 with option 20 gives 120.
						CurrentOrderDetail.rdPrice = CurrentOrderDetail.item.iPriceBase + item.iPriceBase;
					}
					else if (item.iUnit == "2")
					{
						// Unit "2" treats the option price as a factor, base - base*(1-p) =
						// base*p: base 100 with p 0.8 gives 80. Other units leave the price
						// unchanged.
						CurrentOrderDetail.rdPrice = CurrentOrderDetail.item.iPriceBase - (CurrentOrderDetail.item.iPriceBase) * (1 - item.iPriceBase);
					}
					
				}
			}
			return CurrentOrderDetail;
		}
		public bool DeleteCurrentOrderDetail()
		{
			if (CurrentOrderDetail is not null)
			{
				var result= CurrentOrder.Details.Remove(CurrentOrderDetail);
				if(result)
				{
					if(CurrentOrder.Details.Count>0)
					{
						// After a delete, selection moves to the last remaining line, or to null
						// when the order is empty.
						_currentOrderDetail = CurrentOrder.Details[CurrentOrder.Details.Count - 1];
						return result;
					}
					_currentOrderDetail = null;
				}
				return result;
			}
			return false;
		}

		public bool DeleteCurrentOrder()
		{
			// Uses the field rather than CurrentOrder so deleting does not create a new order.
			if (_currentOrder is not null)
			{
				Orders.Remove(_currentOrder);
				_currentOrder = null;
				_currentOrderDetail = null;
				return true;
			}
			return false;
		}
		public void CurrentOrderCheckout()
		{
			if (CurrentOrder is not null && CurrentOrder.Details.Count > 0)
			{
				CurrentOrder.Calculate();
				//---------------
				using (var dm = new OrderDataModelAccess(db))
				{
					CurrentOrder.rTaxNumber = CurrentInvoiceNumber;
					CurrentOrder.rCheckout = 1;
					CurrentOrder.rCheckoutTime = DateTime.Now;
					// Only a successful save clears the current order and advances the invoice
					// number; on failure the order stays current.
					if (dm.CalculateOrder(CurrentOrder))
					{
						_currentOrder = null;
						_currentOrderDetail = null;
						// The first two characters are a prefix and the rest a number padded to
						// eight digits, e.g. "AB00000123" becomes "AB00000124"; the number needs
						// at least two characters.
						int cNumberInt =PioLibraryCore.ParentSys.ToInt32(CurrentInvoiceNumber.Substring(2));
						cNumberInt++;
						CurrentInvoiceNumber= CurrentInvoiceNumber.Substring(0, 2)+cNumberInt.ToString().PadLeft(8, '0') ;
					}
				}
				//---------------
			}
		}

	}
}
