/*
 * Maps the local SQLite tables to the schema classes by reflection. Upsert turns objects into
 * insert-or-replace commands with positional parameters, Read builds objects from the dictionaries
 * a query returns, and Columns decides which properties count for both. CheckDBSchema has to run
 * before the other calls, because they expect its tables.
 */
using PioLibraryCore;
using System.Collections.ObjectModel;
using System.Globalization;
using vPOSCoreDataAccess.ObjectLayer.Schema;

namespace vPOSCoreDataAccess
{
	/// <summary>
	/// The local tables: company data synced from the server, the day's order marks and the
	/// checked-out receipts. A row's columns are its class's properties of the same name.
	/// </summary>
	public class DataModelAccess
	{
		protected readonly IDataBase db;
		public DataModelAccess(IDataBase db)
		{
			this.db = db;
		}

		public void CheckDBSchema()
		{
			db.Execute(
				("create table if not exists cItem (ItemId text primary key, iName text, iType integer, iUnit text, iPriceBase real, updated text)", []),
				("create table if not exists cUnit (UnitId text primary key, uName text, updated text)", []),
				("create table if not exists cUnitMember (UnitMemberId text primary key, umName text, umType text, umTel text, updated text)", []),
				("create table if not exists cOffers (OffersId text primary key, oName text, updated text)", []),
				("create table if not exists cOrderMark (DateNumber integer primary key, rMark integer)", []),
				("create table if not exists Receipt (ReceiptId text primary key, rDate text, rMark integer, rNumber text, rType integer, rTradUser text, rTaxNumber text, rCheckout integer, rCheckoutTime text, rItemCount integer, rTotalQty integer, rTotalAmount real, updater text, updated text)", []),
				("create table if not exists ReceiptDetail (ReceiptDetailId text primary key, ReceiptId text, ItemId text, rdSort integer, rdPrice real, rdQuantity integer)", []));
		}

		/// <summary>
		/// The newest value of the column, or DefaultTime when the table is empty.
		/// </summary>
		public DateTime GetTableLastUpdated(string Table, string Column, DateTime DefaultTime)
		{
			// Table and Column are pasted into the SQL text, not bound, so they must be literal
			// names. An empty table still gives one row, whose last is null, and that selects
			// DefaultTime; the stored text is parsed back with the invariant culture.
			var last = db.Query($"select max({Column}) as last from {Table}")[0]["last"];
			return last is null ? DefaultTime : DateTime.Parse((string)last, CultureInfo.InvariantCulture);
		}

		public void UpdatecItem(IEnumerable<TcItems>? Items) => db.Execute(Upsert("cItem", Items));
		public void UpdatecUnit(IEnumerable<TcUnit>? Units) => db.Execute(Upsert("cUnit", Units));
		public void UpdatecUnitMember(IEnumerable<TcUnitMember>? Members) => db.Execute(Upsert("cUnitMember", Members));
		public void UpdatecOffers(IEnumerable<TcOffers>? Offers) => db.Execute(Upsert("cOffers", Offers));

		/// <summary>
		/// Items whose name holds the text, at most Max of them.
		/// </summary>
		public Collection<TcItems> GetItem(string Text, int Max)
		{
			// Text is wrapped as %Text% so it matches anywhere in the name, and the limit caps the
			// hits, so twelve matching items give only Max of them.
			return Read<TcItems>(db.Query("select * from cItem where iName like @p0 order by iName limit @p1", $"%{Text}%", Max));
		}

		public TcItems? GetItem(string ItemId)
		{
			return Read<TcItems>(db.Query("select * from cItem where ItemId = @p0", ItemId)).FirstOrDefault();
		}

		public Collection<TcUnitMember> UnitMembers(string umType)
		{
			return Read<TcUnitMember>(db.Query("select * from cUnitMember where umType = @p0 order by UnitMemberId", umType));
		}

		/// <summary>
		/// One insert-or-replace by id for each row, of the row's plain properties.
		/// </summary>
		protected static (string Sql, object?[] Values)[] Upsert<T>(string Table, IEnumerable<T>? Rows)
		{
			var props = Columns(typeof(T));
			// For TcUnit this builds "insert or replace into cUnit (UnitId, uName, updated) values
			// (@p0, @p1, @p2)", so property names must equal column names and keep the order the
			// values are read in.
			var sql = $"insert or replace into {Table} ({string.Join(", ", props.Select(p => p.Name))}) values ({string.Join(", ", props.Select((p, i) => $"@p{i}"))})";
			// Every row shares the same SQL text and gets its values in the same property order;
			// null Rows gives no commands at all.
			return (Rows ?? []).Select(r => (sql, props.Select(p => p.GetValue(r)).ToArray())).ToArray();
		}

		protected static Collection<T> Read<T>(List<Dictionary<string, object?>> Rows) where T : new()
		{
			var result = new Collection<T>();
			foreach (var row in Rows)
			{
				var o = new T();
				foreach (var p in Columns(typeof(T)))
				{
					// A column that is missing from the row, or null in it, leaves the property at
					// its initializer value.
					if (row.TryGetValue(p.Name, out var v) && v is not null)
					{
						var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
						// DateTime columns come back as text and are parsed; other values are
						// converted to the property's type, so a SQLite long becomes an int. A
						// DateTime? is handled through its underlying type.
						p.SetValue(o, type == typeof(DateTime) ? DateTime.Parse((string)v, CultureInfo.InvariantCulture) : Convert.ChangeType(v, type, CultureInfo.InvariantCulture));
					}
				}
				result.Add(o);
			}
			return result;
		}

		private static System.Reflection.PropertyInfo[] Columns(Type type)
		{
			// Only writable string or value-type properties are columns, so get-only collections
			// such as Details and Optionals, and class-typed ones such as item, are never read or
			// written.
			return type.GetProperties().Where(p => p.CanWrite && (p.PropertyType == typeof(string) || p.PropertyType.IsValueType)).ToArray();
		}
	}
}
