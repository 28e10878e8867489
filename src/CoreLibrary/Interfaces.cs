/*
 * Declares the three service contracts the retail core resolves from the container: cloud sync
 * over HTTP, device linking, and order handling. vPosRetailCore calls IOrderManage for every order
 * action and reads its CurrentOrder and CurrentOrderDetail afterwards to refresh the UI.
 */
using System.Collections.ObjectModel;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Threading.Tasks;
using vPOSCoreDataAccess.ObjectLayer.Schema;

namespace vPOSRetailLibrary.CoreLibrary
{
    interface ICloudSyncManage
    {
        public Task<T?> HttpClientPost<T>(string subUrl, T Post);
        public Task<T?> GetDataAsync<T>(string subUrl);
        /// <summary>
        /// Receives the shared local database, the linked company id and a UI callback for
        /// reporting sync progress.
        /// </summary>
        public Task SyncDataAsync(PioLibraryCore.IDataBase DBBase, string Cmpy_Id,CoreDelegates.DisplaySyncStatus displaySyncstatus);
    }
    interface IDeviceManage
    {
        public Task<bool> Init();
        public string LinkNumber { get; }
        public string DeviceID { get;}
        public string CmpyId { get; }
        public string dName { get; }
    }
    /// <summary>
    /// Keeps a current order and a current detail line; the edit methods act on these, and the
    /// invoice number properties hold the current number and its range.
    /// </summary>
    interface IOrderManage
    {
        public string CurrentInvoiceNumber { get ; set ; }
        public string InvoiceNumberBegin { get ; set ; }
        public string InvoiceNumberEnd { get ; set ; }
        public Collection<TcReceipt> Orders { get; }
        public TcReceipt CurrentOrder { get; }
        public TcReceiptDetail CurrentOrderDetail { get; }
        public void ChangeStaff(TcUnitMember Staff);
        public void ChangeSales(TcUnitMember Sales);
        public TcReceiptDetail AddProductToCurrentOrder(TcItems item);
        public bool SetCurrentOrderDetail(TcReceiptDetail NewCurrentOrderDetail);
        public TcReceiptDetail CurrentOrderDetailAddOptional(TcItems item);
        public bool DeleteCurrentOrderDetail();
        public bool DeleteCurrentOrder();
        public void GenerateOrder();
        public void CurrentOrderCheckout();
    }
}
