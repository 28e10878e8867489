using PioLibraryCore;
using PioLibraryCore.UtilityLayer;
using vPOSCoreDataAccess.ObjectLayer.Schema;

namespace vPOSCoreDataAccess
{
	/// <summary>
	/// Order marks and checked-out orders. Each call opens and closes its own connection, so
	/// Dispose has nothing to release.
	/// </summary>
	public class OrderDataModelAccess : DataModelAccess, IDisposable
	{
		public OrderDataModelAccess(IDataBase db) : base(db)
		{
		}

		/// <summary>
		/// Drops the marks of days before today.
		/// </summary>
		public void OrderMarkClean()
		{
			db.Execute(("delete from cOrderMark where DateNumber < @p0", [utilDate.GetDateNumber(DateTime.Now)]));
		}

		/// <summary>
		/// The day's current mark, 0 at the day's first order. The call takes the next mark for the
		/// caller, so the next call, even after a restart, returns one more.
		/// </summary>
		public int GetCurrentOrderMark(int DateNumber)
		{
			db.Execute(("insert into cOrderMark (DateNumber, rMark) values (@p0, 1) on conflict (DateNumber) do update set rMark = rMark + 1", [DateNumber]));
			return Convert.ToInt32(db.Query("select rMark from cOrderMark where DateNumber = @p0", DateNumber)[0]["rMark"]) - 1;
		}

		/// <summary>
		/// Stores the receipt and its detail lines in one transaction; true when stored.
		/// </summary>
		public bool CalculateOrder(TcReceipt Receipt)
		{
			return db.Execute([.. Upsert("Receipt", [Receipt]), .. Upsert("ReceiptDetail", Receipt.Details)]) > 0;
		}

		public void Dispose()
		{
		}
	}
}
