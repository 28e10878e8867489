// Stand-in for the company server under /api/vPOSRetail/: it registers devices, links them to a
// company when a person enters the link number (the company portal's step), and serves each company's
// rows changed after a time. Company data is read from company.json (setting CompanyFile) at each
// request; registered devices are kept in devices.json (setting DevicesFile).
using System.Globalization;
using System.Text.Json.Nodes;

CloudServerApp.Create(args).Run();

public static class CloudServerApp
{
	public static WebApplication Create(string[] args)
	{
		var app = WebApplication.CreateBuilder(args).Build();
		var companyFile = app.Configuration["CompanyFile"] ?? Path.Combine(AppContext.BaseDirectory, "company.json");
		var devicesFile = app.Configuration["DevicesFile"] ?? "devices.json";
		var devices = File.Exists(devicesFile) ? JsonNode.Parse(File.ReadAllText(devicesFile), new JsonNodeOptions { PropertyNameCaseInsensitive = true })!.AsArray() : new JsonArray();
		JsonObject? Device(string key, string value) => devices.OfType<JsonObject>().FirstOrDefault(d => (string?)d[key] == value);
		JsonObject? Company(string cmpyId) => JsonNode.Parse(File.ReadAllText(companyFile))!.AsArray().OfType<JsonObject>().FirstOrDefault(c => (string?)c["Cmpy_Id"] == cmpyId);

		var api = app.MapGroup("/api/vPOSRetail");
		api.MapPost("Register", (JsonObject device) =>
		{
			lock (devices)
			{
				string secret;
				do { secret = Random.Shared.Next(100000, 1000000).ToString(); } while (Device("dSecret", secret) is not null);
				device["DeviceID"] = Guid.NewGuid().ToString();
				device["Cmpy_Id"] = "";
				device["dSecret"] = secret;
				devices.Add(device);
				File.WriteAllText(devicesFile, devices.ToJsonString());
				return Results.Ok(device);
			}
		});
		api.MapGet("CmpyLinkNumber/{deviceId}", (string deviceId) =>
		{
			lock (devices)
			{
				var device = Device("DeviceID", deviceId);
				return device is null ? Results.NotFound() : Results.Ok(device);
			}
		});
		api.MapPost("Link/{linkNumber}/{cmpyId}", (string linkNumber, string cmpyId) =>
		{
			lock (devices)
			{
				var device = Device("dSecret", linkNumber);
				if (device is null || Company(cmpyId) is null) { return Results.NotFound(); }
				device["Cmpy_Id"] = cmpyId;
				File.WriteAllText(devicesFile, devices.ToJsonString());
				return Results.Ok(device);
			}
		});
		foreach (var (route, table) in new[] { ("SyncItem", "cItem"), ("SyncUnit", "cUnit"), ("SyncUnitMember", "cUnitMember"), ("SyncOffers", "cOffers") })
		{
			api.MapGet(route + "/{cmpyId}/{since}", (string cmpyId, string since) =>
			{
				var company = Company(cmpyId);
				if (company is null) { return Results.NotFound(); }
				var after = DateTime.Parse(since, CultureInfo.InvariantCulture);
				return Results.Ok(company[table]!.AsArray().Where(r => r!["updated"]!.GetValue<DateTime>() > after));
			});
		}
		return app;
	}
}
