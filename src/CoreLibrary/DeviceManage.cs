/*
 * Registers or refreshes this POS device with the cloud service and keeps its identity in the
 * saved app configuration. Init loads the config, POSTs a fresh DeviceStatus to "Register" when no
 * device id is stored, or GETs by device id otherwise. It saves the config and reports whether a
 * usable company id is present. DeviceStatus captures host name, OS description, library version
 * and the IPv4 addresses at construction.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace vPOSRetailLibrary.CoreLibrary
{
	internal class DeviceManage : IDeviceManage
	{
		DeviceStatus device;
		ICloudSyncManage CloudSync;
		public DeviceManage(ICloudSyncManage CloudSync)
		{
			this.CloudSync = CloudSync;
		}
		/// <summary>
		/// Returns true only when Cmpy_Id is non-null, non-empty and not the all-zero Guid string,
		/// i.e. the device is linked to a company.
		/// </summary>
		public async Task< bool> Init()
		{
			var appconfig = AppConfig.Load();
			DeviceStatus? ds = null;
			//-------------------
			if(appconfig.device==null) { appconfig.device = new DeviceStatus(); }

			if (appconfig.device == null ||appconfig.device.DeviceID=="")
			{
				ds = await CloudSync.HttpClientPost<DeviceStatus>("Register", appconfig.device);
			}
			else
			{
				ds = await CloudSync.GetDataAsync<DeviceStatus>($"CmpyLinkNumber/{appconfig.device.DeviceID}");
			}
			//-------------------
			if (ds != null)
			{
				// A server response replaces both the saved config device and the in-memory
				// device; a null response keeps the previous config values.
				appconfig.device = this.device = ds;
			}
			//-------------------
			AppConfig.Save(appconfig);

			//-------------------
			if(device == null) { device = appconfig.device; }
			//-------------------
			return device != null && device.Cmpy_Id != null && device.Cmpy_Id != ""&& device.Cmpy_Id !=Guid.Empty.ToString();
		}
		/// <summary>
		/// These properties dereference device, so Init must complete first or they throw
		/// NullReferenceException.
		/// </summary>
		public string LinkNumber { get { return device.dSecret; } }
		public string DeviceID { get { return device.DeviceID; } }
		public string CmpyId { get { return device.Cmpy_Id; } }
		public string dName { get { return device.dName; } }

	}

	public class DeviceStatus
	{
		public string DeviceID { get; set; } = "";
		public string Cmpy_Id { get; set; } = "";
		public string dPosVer { get; set; } = vPosRetailCore.LibraryVersion;
		public string dName { get; set; } = Dns.GetHostName();
		public string dOS { get; set; } = RuntimeInformation.OSDescription;
		public string lanIP { get; set; } = "";
		public string dSecret { get; set; } = "";
		public DeviceStatus()
		{
			// Collects only IPv4 addresses, each followed by a comma, so two addresses give "a,b,"
			// with a trailing comma and none gives "".
			IPAddress[] localAddresses = Dns.GetHostAddresses(dName);
			lanIP = "";
			foreach (IPAddress address in localAddresses)
			{
				if (address.AddressFamily ==
					AddressFamily.InterNetwork)
				{
					lanIP += $"{address}" + ",";
				}
			}
		}
	}
}
