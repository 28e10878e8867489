using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using PioLibraryCore;
using vPOSRetailLibrary.CoreLibrary;
using Xunit;

namespace vPOSRetailLibrary.Tests
{
	[CollectionDefinition("CloudServer")]
	public class CloudServerCollection : ICollectionFixture<CloudServerFixture>
	{
	}

	/// <summary>
	/// The company server stand-in on a loopback port, and cores started against it the way a POS
	/// screen starts one: registered, linked through the portal step, synced.
	/// </summary>
	public sealed class CloudServerFixture : IAsyncLifetime
	{
		public const string CmpyId = "6f1c2a9e-4b7d-4e0a-9c1b-2d3e4f5a6b7c";
		public string CompanyFile { get; } = Path.GetFullPath("test-company.json");
		public string BaseUrl { get; private set; } = "";
		public IServiceProvider Provider { get; private set; } = null!;
		public List<string> LinkNumbers { get; } = new();
		private WebApplication server = null!;
		private readonly HttpClient portal = new();

		public async Task InitializeAsync()
		{
			server = CloudServerApp.Create(["--urls", "http://127.0.0.1:0", "--CompanyFile", CompanyFile, "--DevicesFile", "test-devices.json"]);
			await server.StartAsync();
			BaseUrl = server.Urls.First() + "/api/vPOSRetail/";
		}

		public async Task DisposeAsync() => await server.DisposeAsync();

		/// <summary>
		/// A new core; Fresh starts from no local files and the shipped company data, otherwise it
		/// is a restart on what the last core left.
		/// </summary>
		public async Task<vPosRetailCore> StartCore(bool Fresh = true, Action<vPosRetailCore>? Setup = null)
		{
			if (Fresh)
			{
				SqliteConnection.ClearAllPools();
				foreach (var f in Directory.GetFiles(".").Where(f => Path.GetFileName(f).StartsWith(vPosRetailCore.BasicPath)))
				{
					File.Delete(f);
				}
				File.Copy(Path.Combine(AppContext.BaseDirectory, "company.json"), CompanyFile, true);
				LinkNumbers.Clear();
			}
			var services = new ServiceCollection().AddvPOSRetailLibrary();
			services.AddHttpClient("CloudSyncClient", c => c.BaseAddress = new Uri(BaseUrl));
			Provider = services.BuildServiceProvider();
			var core = Provider.GetRequiredService<vPosRetailCore>();
			core.CoreUIDelegates.DisplayCmpylink = Link;
			Setup?.Invoke(core);
			await core.Initialization();
			return core;
		}

		public IDataBase DataBase => Provider.GetRequiredService<IDataBase>();

		/// <summary>
		/// The person at the company portal entering the link number the POS shows.
		/// </summary>
		public async Task Link(string LinkNumber)
		{
			LinkNumbers.Add(LinkNumber);
			(await portal.PostAsync($"{BaseUrl}Link/{LinkNumber}/{CmpyId}", null)).EnsureSuccessStatusCode();
		}

		public void ChangeCompanyItem(string ItemId, double Price, DateTime Updated)
		{
			var companies = JsonNode.Parse(File.ReadAllText(CompanyFile))!;
			var item = companies[0]!["cItem"]!.AsArray().First(i => (string?)i!["ItemId"] == ItemId)!;
			item["iPriceBase"] = Price;
			item["updated"] = Updated;
			File.WriteAllText(CompanyFile, companies.ToJsonString());
		}
	}
}
