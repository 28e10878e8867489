/*
 * Registers the retail library's services in a dependency injection container and provides
 * vPosRetailCore, the facade the UI calls for staff, item search, order and invoice actions. Each
 * order action forwards to the IOrderManage singleton, then pushes the resulting current order and
 * current detail back through callbacks held in CoreUIDelegates. One IDataBase opened on
 * DataBasePath is shared by the facade's DataModelAccess and by cloud sync. Initialization runs
 * first: it checks the schema, waits until the device is linked, syncs, then loads the staff and
 * sales lists.
 */
using Microsoft.Extensions.DependencyInjection;
using PioLibraryCore;
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;
using vPOSCoreDataAccess;
using vPOSCoreDataAccess.ObjectLayer.Schema;

namespace vPOSRetailLibrary.CoreLibrary
{
    public static class vPOSRetailServiceCollectionExtensions
    {
        /// <summary>
        /// Adds the named HTTP client with BasicURL as its base address, then the three managers
        /// and the facade as singletons, so each resolve returns the same instance within the
        /// provider.
        /// </summary>
        public static IServiceCollection AddvPOSRetailLibrary(this IServiceCollection services)
        {
            // CloudSyncManage
            services.AddHttpClient(CloudSyncManage.httpClientName, c => { c.BaseAddress = new Uri(CloudSyncManage.BasicURL); });
            services.AddSingleton<ICloudSyncManage, CloudSyncManage>();
            services.AddSingleton<IDeviceManage, DeviceManage>();
            //OrderManage
            services.AddSingleton<IOrderManage, OrderManage>();
            services.AddSingleton<vPosRetailCore>();
            //Sqlitedatabase
            services.CreateLocalDataBase();
            return services;
        }

        public static IServiceCollection CreateLocalDataBase(this IServiceCollection services)
        {
            // The database object is built here, at registration time, so a single instance on
            // DataBasePath is shared by every consumer.
            IDataBase DBBase = new TSQLite32(vPosRetailCore.DataBasePath);
            services.AddSingleton(DBBase);
            return services;
        }
    }

    public class vPosRetailCore
    {
        #region PublicData
        public static string BasicPath { get; } = @"C:\vPOSRetail\";
        /// <summary>
        /// Resolves to C:\vPOSRetail\Data\data.db.
        /// </summary>
        public static string DataBasePath { get; } = BasicPath + "Data" + @"\data.db";

        #endregion

        #region Ctor

        private DataModelAccess myDMA;
        /// <summary>
        /// Cache for CurrentOrderDetailAddOptional, searched by ItemId before the database is read;
        /// entries are only ever added.
        /// </summary>
        Collection<TcItems> Optionals;

        private readonly IServiceProvider serviceProvider;
        private readonly IDataBase DBBase;
        public vPosRetailCore(IServiceProvider serviceProvider,IDataBase DBBase)
        {
            myDMA = new DataModelAccess(DBBase);
            Optionals = new Collection<TcItems>();

            this.serviceProvider = serviceProvider;
            this.DBBase = DBBase;
            CoreUIDelegates  = new CoreDelegates();
        }
        #endregion

        #region Private

        #region CallIOC
        /// <summary>
        /// Each access asks the service provider again; with singleton registrations this returns
        /// the same manager each time, or null if none is registered.
        /// </summary>
        internal ICloudSyncManage? CloudSyncmanage { get => serviceProvider.GetService<ICloudSyncManage>(); }

        internal IDeviceManage? Devicemanage { get => serviceProvider.GetService<IDeviceManage>(); }
        internal IOrderManage? Ordermanage { get => serviceProvider.GetService<IOrderManage>(); }
        #endregion

        #endregion

        #region Public

        public CoreDelegates CoreUIDelegates { get; set; }

        #region Staff
        public void ChangeStaff(TcUnitMember Staff)
        {
            StaffUser = Staff;
            Ordermanage?.ChangeStaff(Staff);
            CoreUIDelegates.DisplayCurrentOrderDelegate?.Invoke(Ordermanage?.CurrentOrder);
            CoreUIDelegates.DisplayCurrentOrderDetailDelegate?.Invoke(Ordermanage?.CurrentOrderDetail);
        }

        public TcUnitMember? StaffUser { get; private set; }

        public Collection<TcUnitMember> StaffList { get; private set; }
        #endregion

        #region Sales

        public void ChangeSales(TcUnitMember Sales)
        {
            SalesUser = Sales;
            Ordermanage?.ChangeSales(Sales);
            CoreUIDelegates.DisplayCurrentOrderDelegate?.Invoke(Ordermanage?.CurrentOrder);
            CoreUIDelegates.DisplayCurrentOrderDetailDelegate?.Invoke(Ordermanage?.CurrentOrderDetail);
        }

        public TcUnitMember? SalesUser { get; private set; }

        public Collection<TcUnitMember> SalesList { get; private set; }
        #endregion

        #region Query
        public void QueryItems(string Querytext)
        {
            // Null or empty text does nothing, so the UI's item list keeps its previous contents.
            if (Querytext != null && Querytext != "")
            {
                Collection<TcItems> Items = myDMA.GetItem(Querytext, 10);
                CoreUIDelegates.DisplayQueryItemsDelegate?.Invoke(Items);
            }
        }
        #endregion

        #region Order
        public void AddProductToCurrentOrder(TcItems item)
        {
            try
            {
                Ordermanage?.AddProductToCurrentOrder(item);
                // Totals are recalculated after the line change and before the UI callbacks run,
                // so the displayed order matches its lines.
                Ordermanage?.CurrentOrder.Calculate();
                CoreUIDelegates.DisplayCurrentOrderDelegate?.Invoke(Ordermanage?.CurrentOrder);
                CoreUIDelegates.DisplayCurrentOrderDetailDelegate?.Invoke(Ordermanage?.CurrentOrderDetail);
            }
            catch (Exception ex)
            {

            }
        }
        public void CurrentOrderDetailQuantityChange(int Quantity)
        {
            try
            {
                // Quantity is a delta: with rdQuantity 3, a delta of -2 gives 1 and is applied,
                // while -3 gives 0 and is ignored, so this path never takes a line below 1. A
                // missing manager or detail makes the comparison false.
                if (Ordermanage?.CurrentOrderDetail?.rdQuantity + Quantity > 0)
                {
                    Ordermanage?.CurrentOrderDetail?.rdQuantity = Ordermanage.CurrentOrderDetail.rdQuantity + Quantity;
                    Ordermanage?.CurrentOrder.Calculate();
                    CoreUIDelegates.DisplayCurrentOrderDelegate?.Invoke(Ordermanage?.CurrentOrder);
                    CoreUIDelegates.DisplayCurrentOrderDetailDelegate?.Invoke(Ordermanage?.CurrentOrderDetail);
                }
            }
            catch (Exception ex)
            {

            }
        }
        public void CurrentOrderDetailAddOptional(string ItemId)
        {
            TcItems? oitem = null;
            // Checks the Optionals cache first; only on a miss is the item read by id and added to
            // the cache for later calls.
            foreach (TcItems item in Optionals)
            {
                if (item.ItemId == ItemId)
                {
                    oitem = item; break;
                }
            }
            if (oitem == null)
            {
                oitem = myDMA.GetItem(ItemId);
                Optionals.Add(oitem);
            }
            Ordermanage?.CurrentOrderDetailAddOptional(oitem);
            Ordermanage?.CurrentOrder.Calculate();
            CoreUIDelegates.DisplayCurrentOrderDelegate?.Invoke(Ordermanage?.CurrentOrder);
            CoreUIDelegates.DisplayCurrentOrderDetailDelegate?.Invoke(Ordermanage?.CurrentOrderDetail);
        }
        public void CurrentOrderDetailDelete()
        {
            try
            {
                if (Ordermanage?.CurrentOrderDetail != null)
                {
                    Ordermanage?.DeleteCurrentOrderDetail();
                    Ordermanage?.CurrentOrder.Calculate();
                    CoreUIDelegates.DisplayCurrentOrderDelegate?.Invoke(Ordermanage?.CurrentOrder);
                    CoreUIDelegates.DisplayCurrentOrderDetailDelegate?.Invoke(Ordermanage?.CurrentOrderDetail);
                }
            }
            catch (Exception)
            {
            }
        }
        public void SetCurrentOrderDetail(TcReceiptDetail NewCurrentOrderDetail)
        {
            try
            {
                // Comparing with true treats the null result from an unresolved manager as
                // failure; only an accepted selection refreshes the detail view.
                if (Ordermanage?.SetCurrentOrderDetail(NewCurrentOrderDetail)==true)
                {
                    CoreUIDelegates.DisplayCurrentOrderDetailDelegate?.Invoke(Ordermanage?.CurrentOrderDetail);
                }
            }
            catch (Exception)
            {
            }
        }
        public void CurrentOrderDelete()
        {
            if (Ordermanage?.CurrentOrder != null)
            {
                // No recalculation follows, unlike the line edits; the UI is shown whatever order
                // and detail the manager leaves current.
                Ordermanage?.DeleteCurrentOrder();
                CoreUIDelegates.DisplayCurrentOrderDelegate?.Invoke(Ordermanage?.CurrentOrder);
                CoreUIDelegates.DisplayCurrentOrderDetailDelegate?.Invoke(Ordermanage?.CurrentOrderDetail);
            }
        }
        public void GenerateOrder()
        {
            Ordermanage?.GenerateOrder();
            CoreUIDelegates.DisplayCurrentOrderDelegate?.Invoke(Ordermanage?.CurrentOrder);
            CoreUIDelegates.DisplayCurrentOrderDetailDelegate?.Invoke(Ordermanage?.CurrentOrderDetail);
        }
        #endregion

        #region Invoice
        public void PrepareGenerateInvoice()
        {
            CoreUIDelegates.DisplayGenerateInvoiceViewDelegate?.Invoke();
        }
        public void PreCalculateOrder()
        {
            // The calculate view opens only when the current order has at least one line; a
            // missing manager makes the comparison false.
            if(Ordermanage?.CurrentOrder.Details.Count > 0)
            {
                CoreUIDelegates.DisplayCalculateViewDelegate?.Invoke(Ordermanage?.CurrentOrder);
            }
        }
        public void CurrentOrderCheckout()
        {
            Ordermanage?.CurrentOrderCheckout();
            CoreUIDelegates.DisplayCurrentOrderDelegate?.Invoke(Ordermanage?.CurrentOrder);
            CoreUIDelegates.DisplayCurrentOrderDetailDelegate?.Invoke(Ordermanage?.CurrentOrderDetail);
        }
        /// <summary>
        /// Values are stored on the order manager as given, without checks here.
        /// </summary>
        public void SetInvoiceNumber(string CurrentInvoiceNumber,string InvoiceNumberBegin,string InvoiceNumberEnd)
        {
            Ordermanage?.CurrentInvoiceNumber = CurrentInvoiceNumber;
            Ordermanage?.InvoiceNumberBegin = InvoiceNumberBegin;
            Ordermanage?.InvoiceNumberEnd = InvoiceNumberEnd;
        }
        #endregion

        public async Task Initialization()
        {
            // Order matters: the schema must exist before data is read, sync needs the company id
            // of a linked device, and the staff and sales lists are read last from the synced
            // database.
            await CheckDBSchema();
            await LinkCheck();
            await SyncData();
            await InitValueData();
        }

        public async Task CheckDBSchema()
        {
            new DataModelAccess(DBBase).CheckDBSchema();
        }

        public async Task LinkCheck()
        {
            // While the device is not linked, shows the link number through DisplayCmpylink,
            // awaits the UI, then checks again; the method returns only after Init reports
            // success.
            if ((Devicemanage == null) || !await Devicemanage.Init())
            {
                await CoreUIDelegates?.DisplayCmpylink?.Invoke(Devicemanage?.LinkNumber);
                await LinkCheck();
            }
        }
        #region Sync
        private async Task SyncData()
        {
            if (Devicemanage != null)
            {  
                // When no sync manager is resolved, a completed task is awaited instead.
                await (CloudSyncmanage?.SyncDataAsync(DBBase, Devicemanage.CmpyId, CoreUIDelegates?.DisplaySyncstatus) ?? Task.CompletedTask);
            }
        }
        #endregion
        private async Task InitValueData()
        {
            StaffList = myDMA.UnitMembers("2");
            foreach (TcUnitMember item in StaffList)
            {
                // The default staff user is the first member with a null or empty umTel; if none
                // qualifies, StaffUser keeps its current value.
                if (item.umTel == null || item.umTel == "")
                {
                    StaffUser = item;
                    break;
                }
            }

            SalesList = myDMA.UnitMembers("3");
            // The default sales user is the first list entry, or null when the list is null or
            // empty.
            SalesUser = ((SalesList != null) && (SalesList.Count > 0)) ? SalesList[0] : null;
        }

        public static string LibraryVersion
        {
            get
            {
                // Kept only if reading the attribute throws.
                string V = "x.x.x.x";
                try
                {
                    V = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                }
                catch
                {

                }
                // The suffix is always appended: an informational version of 1.2.0 becomes 1.2.0R,
                // and a missing attribute leaves V null, so the result is just R.
                V += "R";
                return V;
            }
        }


        #endregion
    }
}
