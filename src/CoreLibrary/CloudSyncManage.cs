/*
 * Pulls incremental master data from the cloud API into the local database and supplies the typed
 * JSON GET and POST helpers that other services use. SyncDataAsync handles four tables one after
 * another: items, units, unit members and offers. For each table it reads the newest local
 * "updated" time, requests rows newer than that for the company, and passes them to the matching
 * DataModelAccess update. Progress text goes through the optional DisplaySyncStatus callback, and
 * an empty string is sent at the end.
 */
using System.Net.Http.Json;
using static vPOSRetailLibrary.CoreLibrary.CoreDelegates;
namespace vPOSRetailLibrary.CoreLibrary
{
	using Microsoft.Extensions.Http;
	using PioLibraryCore;
	using System.Collections.ObjectModel;
	using vPOSCoreDataAccess;
	using vPOSCoreDataAccess.ObjectLayer.Schema;

	internal class CloudSyncManage : ICloudSyncManage
	{
		/// <summary>
		/// Name of the HttpClient requested from the factory, so base address and handlers come
		/// from that named client's registration.
		/// </summary>
		public const string httpClientName = "CloudSyncClient";
		private readonly HttpClient _http;
		public static string BasicURL { get; } = "https://erp.pos-vendor.example/api/vPOSRetail/";
		public static string BasicURLDebug { get; } = "https://localhost:7105/api/vPOSRetail/";
		public CloudSyncManage(IHttpClientFactory factory)
		{
			_http = factory.CreateClient(httpClientName);
		}

		/// <summary>
		/// Posts the value as JSON and reads back a value of the same type. A non-success status
		/// returns default(T), which is null for reference types, and does not throw.
		/// </summary>
		public async Task<T> HttpClientPost<T>(string subUrl, T Post)
		{
			//----------------
			var response = await _http.PostAsJsonAsync<T>(subUrl,Post);
			//-------------------
			if (response.IsSuccessStatusCode)
			{
				return await response.Content.ReadFromJsonAsync<T>();
			}
			return default(T);
		}
		/// <summary>
		/// GetFromJsonAsync throws HttpRequestException on a non-success status, so unlike
		/// HttpClientPost a failed GET surfaces as an exception to the caller.
		/// </summary>
		public async Task<T> GetDataAsync<T>(string subUrl)
		{
			return await _http.GetFromJsonAsync<T>(subUrl);
		}

		public async Task SyncDataAsync(IDataBase DBBase, string Cmpy_Id,DisplaySyncStatus displaySyncstatus)
		{
			// A null or empty company id returns before any request, so no status callback fires
			// either.
			if(Cmpy_Id==null || Cmpy_Id == "") { return; }
			var dm = new DataModelAccess(DBBase);
			// Passed as the default date to every last-updated lookup below.
			var DefaultTime = new DateTime(2000, 1, 1);
			//------------------------------
			//品項檔
			//------------------------------
			var ItemLastTime = dm.GetTableLastUpdated("cItem", "updated", DefaultTime);

			displaySyncstatus?.Invoke($"連線中...");
			// The timestamp goes into the URL path with milliseconds, e.g. "SyncItem/C1/2000-01-01
			// 00:00:00.000", so the server receives the exact local high-water mark.
			var items = await GetDataAsync<Collection<TcItems>>($"SyncItem/{Cmpy_Id}/{ItemLastTime.ToString("yyyy-MM-dd HH:mm:ss.fff")}");
			// items?.Count keeps the message from throwing when the response body deserialises to
			// null.
			displaySyncstatus?.Invoke($"更新品項中,總共{items?.Count}筆...");
			dm.UpdatecItem(items);
			displaySyncstatus?.Invoke($"更新品項完成,總共{items?.Count}筆...");
			//------------------------------
			//單位檔
			//------------------------------
			var UnitLastTime = dm.GetTableLastUpdated("cUnit", "updated", DefaultTime);
			var cUnits = await GetDataAsync<Collection<TcUnit>>($"SyncUnit/{Cmpy_Id}/{UnitLastTime.ToString("yyyy-MM-dd HH:mm:ss.fff")}");
			displaySyncstatus?.Invoke($"更新單位中,總共{cUnits?.Count}筆...");
			dm.UpdatecUnit(cUnits);
			displaySyncstatus?.Invoke($"更新單位完成,總共{cUnits?.Count}筆...");
			//------------------------------
			//單位相關人員檔
			//------------------------------
			var UnitMemberLastTime = dm.GetTableLastUpdated("cUnitMember", "updated", DefaultTime);
			var cMembers = await GetDataAsync<Collection<TcUnitMember>>($"SyncUnitMember/{Cmpy_Id}/{UnitMemberLastTime.ToString("yyyy-MM-dd HH:mm:ss.fff")}");
			displaySyncstatus?.Invoke($"更新單位相關人員中,總共{cMembers?.Count}筆...");
			dm.UpdatecUnitMember(cMembers);
			displaySyncstatus?.Invoke($"更新單位相關人員完成,總共{cMembers?.Count}筆...");
			//------------------------------
			// 組合優惠主檔
			//------------------------------
			var OffersLastTime = dm.GetTableLastUpdated("cOffers", "updated", DefaultTime);
			var cOffers = await GetDataAsync<Collection<TcOffers>>($"SyncOffers/{Cmpy_Id}/{OffersLastTime.ToString("yyyy-MM-dd HH:mm:ss.fff")}");
			displaySyncstatus?.Invoke($"更新組合優惠主檔中,總共{cOffers?.Count}筆...");
			dm.UpdatecOffers(cOffers);
			displaySyncstatus?.Invoke($"更新組合優惠主檔完成,總共{cOffers?.Count}筆...");
			//------------------------------
			if (displaySyncstatus is not null)
			{
				// The empty message clears whatever status the UI last showed.
				displaySyncstatus("");
			}

		}
	}
}
