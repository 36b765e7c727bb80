/*
 * Runs the vehicle clients for app info, sessions, extra data, projects, road graph and action
 * points against the StandInServer, with Client choosing the vehicle number for each. Operator
 * commands read back the server's stored data ("rest show P1") or change its state ("rest down",
 * "rest up", "rest session expire P1"), so a test can check what reached the server and how the
 * clients react. Failed calls are checked both through what the client returns, null or a code,
 * and through the lines it writes to Logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FenreTor.AppService.RestServices;
using FenreTor.AppService.RestServices.ActionPoints;
using FenreTor.AppService.RestServices.Clients;
using FenreTor.AppService.RestServices.VehicleAppInfo;
using FenreTor.AppService.RestServices.VehicleExtraData;
using FenreTor.AppService.RestServices.VehicleProjects;
using FenreTor.AppService.RestServices.VehicleSessions;
using Xunit;

public class VehicleClientsTests : StandInTest
{
    /// <summary>
    /// Builds a filled-in request for the given version; a null version is what the server rejects
    /// as invalid.
    /// </summary>
    static AddAppVersionRequest Version(string version) => new AddAppVersionRequest { MobileApp = 1, MobilePlatform = 2, Version = version, Hardware = "Pixel 7", OSVersion = "14" };

    [Fact]
    public async Task AppVersionIsRegisteredForTheVehicle()
    {
        var response = await Client(new VehicleAppInfoServiceClient(Logger)).AddAppVersion(Version("2.4.1"));

        Assert.Equal(AppServiceCode.Ok, response.Code);
        // Checks the request the server stored, not only the response.
        Assert.Contains("\"Version\":\"2.4.1\"", Operator("rest show P1"));
    }

    [Fact]
    public async Task QueryValuesReachTheServerWhole()
    {
        // The vehicle number holds characters that have meaning in a URL; the server echoing the
        // number unchanged shows each one arrived escaped.
        var response = await Client(new VehicleAppInfoServiceClient(Logger), "P+1&2=3#4%").AddAppVersion(Version("2.4.1"));

        Assert.Equal("Unknown vehicle number 'P+1&2=3#4%'", response.Message);
    }

    [Fact]
    public async Task HandleResponseTurns401And400And500IntoCodesAndOtherStatusesIntoNull()
    {
        var unknown = await Client(new VehicleAppInfoServiceClient(Logger), "X9").AddAppVersion(Version("2.4.1"));
        var invalid = await Client(new VehicleAppInfoServiceClient(Logger)).AddAppVersion(Version(null));
        // "rest down" makes the next call come back as InternalError, and "rest up" restores the
        // server before the last call.
        Operator("rest down");
        var down = await Client(new VehicleAppInfoServiceClient(Logger)).AddAppVersion(Version("2.4.1"));
        Operator("rest up");
        var client = new VehicleAppInfoServiceClient(Logger) { CurrentVehicleNumber = "P1" };
        // Built without Client so the URL can get an extra "nowhere/" segment; the call to that
        // URL gives null.
        client.SetServiceUrl(Server.BaseUrl + "nowhere/");

        Assert.Equal(AppServiceCode.Unauthorized, unknown.Code);
        Assert.Contains("X9", unknown.Message);
        Assert.Equal(AppServiceCode.InvalidRequest, invalid.Code);
        Assert.Equal("Version is required", invalid.Message);
        Assert.Equal(AppServiceCode.InternalError, down.Code);
        Assert.Null(await client.AddAppVersion(Version("2.4.1")));
        // All four failing calls log a line, including the three that still return a response.
        Assert.Equal(4, Logged.Count(l => l.StartsWith("Could not send appversion")));
    }

    [Fact]
    public async Task ActiveAndAutomaticallyFinishedSessions()
    {
        var p1 = Client(new VehicleSessionServiceClient(Logger));

        var active = (await p1.GetActiveVehicleSession()).VehicleSession;
        var p2Previous = await Client(new VehicleSessionServiceClient(Logger), "P2").GetPreviousAutomaticallyFinishedVehicleSession();
        var s1Previous = await Client(new VehicleSessionServiceClient(Logger), "S1").GetPreviousAutomaticallyFinishedVehicleSession();
        // Expiring P1's session turns it into an automatically finished one, which the last
        // asserts read back.
        Operator("rest session expire P1");

        Assert.Equal(1, active.Id);
        // Times are compared in UTC, so the check does not depend on the DateTimeKind the client
        // returns.
        Assert.Equal(new DateTime(2024, 5, 2, 5, 30, 0, DateTimeKind.Utc), active.StartTime.ToUniversalTime());
        Assert.Null(active.EndTime);
        Assert.Equal(2, p2Previous.VehicleSession.Id);
        Assert.Equal(new DateTime(2024, 5, 1, 17, 0, 0, DateTimeKind.Utc), p2Previous.VehicleSession.EndTime.Value.ToUniversalTime());
        Assert.Null(s1Previous.VehicleSession);
        Assert.Null((await p1.GetActiveVehicleSession()).VehicleSession);
        Assert.Equal(1, (await p1.GetPreviousAutomaticallyFinishedVehicleSession()).VehicleSession.Id);
        Assert.Null(await Client(new VehicleSessionServiceClient(Logger), "X9").GetActiveVehicleSession());
    }

    [Fact]
    public async Task SessionOptionsFillTheFinishForm()
    {
        var client = Client(new VehicleSessionServiceClient(Logger));

        var options = await client.GetVehicleSessionOptions();
        var materials = await client.GetSprinklerMaterials();
        var weather = await client.GetWeatherOptions();

        Assert.Equal(AppServiceCode.Ok, options.Code);
        Assert.Equal("Snow", options.WeatherOptions[3]);
        Assert.Equal("Ice", options.RoadConditions.Last());
        Assert.Equal(5, options.Temperatures.Count);
        Assert.Equal(new[] { "Salt", "Sand", "Grit 4-8 mm" }, materials.Materials.Select(m => m.ToString()));
        Assert.Equal(2, options.SolutionMaterials[1].Id);
        // The weather list from GetWeatherOptions matches the one inside the session options.
        Assert.Equal(options.WeatherOptions, weather.WeatherOptions);
    }

    [Fact]
    public async Task FinishSessionEndsTheActiveSessionOnce()
    {
        var client = Client(new VehicleSessionServiceClient(Logger));
        // Material 99 is unknown to the server, so the first finish is rejected and the session
        // stays active.
        var request = new FinishVehicleSessionRequest { TimeStamp = DateTime.UtcNow, Comment = "Done", Weather = "Snow", Distance = 42.5, Material = 99, MaterialAmount = 1.5 };

        var unknownMaterial = await client.FinishVehicleSession(request);
        request.Material = 1;
        var finished = await client.FinishVehicleSession(request);
        var again = await client.FinishVehicleSession(request);

        Assert.Equal(AppServiceCode.InvalidRequest, unknownMaterial.Code);
        Assert.Equal(AppServiceCode.Ok, finished.Code);
        Assert.Null((await client.GetActiveVehicleSession()).VehicleSession);
        // A session finished through the client is not reported as automatically finished.
        Assert.Null((await client.GetPreviousAutomaticallyFinishedVehicleSession()).VehicleSession);
        // Once the session is finished there is no active session, so the same request again gives
        // NotFound.
        Assert.Equal(AppServiceCode.NotFound, again.Code);
        Assert.Equal(AppServiceCode.Denied, (await client.FinishVehicleSession(new FinishVehicleSessionRequest { VehicleSessionId = 1 })).Code);
        // A null request sends no body: the server answers Bad Request, and the client returns
        // null and logs the reason.
        Assert.Null(await client.FinishVehicleSession(null));
        Assert.Contains(Logged, l => l.StartsWith("Could not finish vehicle session: Bad Request. The request has no body"));
    }

    [Fact]
    public async Task AccelerometerAndMicrophoneReadingsAreStored()
    {
        var client = Client(new VehicleExtraDataServiceClient(Logger));

        var accelerometer = await client.AddAccelerometerData(new List<AddAccelerometerDataRequest>
        {
            new AddAccelerometerDataRequest { TimeStamp = DateTime.UtcNow, Data = new AccelerometerDataModel { X = 0.1, Y = -9.8, Z = 0.3 } },
            new AddAccelerometerDataRequest { TimeStamp = DateTime.UtcNow, Data = new AccelerometerDataModel { X = 0.2, Y = -9.7, Z = 0.1 } }
        });
        var microphone = await client.AddMicrophoneData(new List<AddMicrophoneDataRequest> { new AddMicrophoneDataRequest { TimeStamp = DateTime.UtcNow, Data = new MicrophoneDataModel { Decibel = 71.5 } } });
        // A reading with no TimeStamp and no Data makes the call return null and log the server's
        // message; it is not counted in "rest show".
        var withoutData = await client.AddMicrophoneData(new List<AddMicrophoneDataRequest> { new AddMicrophoneDataRequest() });

        Assert.Equal("2 readings stored", accelerometer.Message);
        Assert.Equal(AppServiceCode.Ok, microphone.Code);
        Assert.Null(withoutData);
        Assert.Contains("accelerometer readings: 2, microphone readings: 1", Operator("rest show P1"));
        Assert.Contains(Logged, l => l.StartsWith("Could not add microphone data: Expected a list of readings"));
    }

    [Fact]
    public async Task VehicleProjectsAreCachedInAFileAndActiveProjectsChangeTheCurrentOne()
    {
        var client = Client(new VehicleProjectServiceClient(Logger));
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        Func<int, bool, DateTime, AddVehicleActiveProjectsRequest> change = (id, off, time) =>
            new AddVehicleActiveProjectsRequest { Data = new VehicleProjectActivationModel { VehicleId = 101, ProjectId = id, Deactivation = off, ChangeTime = time } };

        var projects = await client.GetVehicleProjects();
        VehicleProjectModel.SaveListToFile(projects.Data, file);
        var cached = VehicleProjectModel.VehicleProjectsFromFile(file);
        File.Delete(file);
        // Project 13 comes first in the list but has the later ChangeTime, and it becomes current,
        // so list order does not decide.
        var activated = await client.AddVehicleActiveProjects(new List<AddVehicleActiveProjectsRequest> { change(13, false, DateTime.UtcNow.AddMinutes(1)), change(12, false, DateTime.UtcNow) });
        var current = (await client.GetVehicleProjects()).CurrentProjectForVehicle;
        // Deactivating 13 leaves 12, the other activated project, as current.
        await client.AddVehicleActiveProjects(new List<AddVehicleActiveProjectsRequest> { change(13, true, DateTime.UtcNow) });

        Assert.Equal(11, projects.CurrentProjectForVehicle);
        // ToString joins Number and the name with " - ", and gives Number alone when no name is
        // set.
        Assert.Equal(new[] { "W-100 - Ploughing", "W-200 - Salting", "S-100 - Sweeping" }, cached.Select(p => p.ToString()));
        Assert.Equal("Winter", cached[1].ProjectGroupName);
        Assert.Equal("W-300", new VehicleProjectModel { Number = "W-300" }.ToString());
        // With the file deleted, reading it gives null instead of throwing.
        Assert.Null(VehicleProjectModel.VehicleProjectsFromFile(file));
        Assert.Equal(AppServiceCode.Ok, activated.Code);
        Assert.Equal(13, current);
        Assert.Equal(12, (await client.GetVehicleProjects()).CurrentProjectForVehicle);
        // P2 gets NotFound when activating project 13.
        Assert.Equal(AppServiceCode.NotFound, (await Client(new VehicleProjectServiceClient(Logger), "P2").AddVehicleActiveProjects(new List<AddVehicleActiveProjectsRequest> { change(13, false, DateTime.UtcNow) })).Code);
        Assert.Null(await Client(new VehicleProjectServiceClient(Logger), "X9").GetVehicleProjects());
    }

    class Fractions : IProgress<double>
    {
        public readonly List<double> Reported = new List<double>();
        /// <summary>
        /// Adds take a lock, so reports that arrive concurrently don't interleave in the list.
        /// </summary>
        public void Report(double value) { lock (Reported) Reported.Add(value); }
    }

    [Fact]
    public async Task RoadGraphAreaDownloadsWithProgress()
    {
        var progress = new Fractions();
        var area = new MemoryStream();

        // The area is written as JSON into the given stream, and the returned count equals the
        // bytes written.
        long length = await Client(new RoadGraphServiceClient(Logger)).DownloadRoadGraphArea(progress, 59.9135, 10.74, 500, area);
        var unknown = await Client(new RoadGraphServiceClient(Logger), "X9").DownloadRoadGraphArea(progress, 59.9135, 10.74, 500, new MemoryStream());

        var json = Encoding.UTF8.GetString(area.ToArray());
        Assert.Equal(area.Length, length);
        Assert.Contains("E18 Oslo centre", json);
        // The 500 radius around the point keeps Rv4 out of the area.
        Assert.DoesNotContain("Rv4", json);
        // Progress is reported as a fraction from 0 to 1 and reaches 1.0.
        Assert.Contains(1.0, progress.Reported);
        Assert.All(progress.Reported, p => Assert.InRange(p, 0.0, 1.0));
        // For an unknown vehicle the download returns 0 bytes and logs a line, instead of
        // returning null.
        Assert.Equal(0, unknown);
        Assert.Contains(Logged, l => l.StartsWith("Could not download road data: Unauthorized"));
    }

    [Fact]
    public async Task ActionPointImageIsUploadedToItsActionPoint()
    {
        var client = Client(new ActionPointsServiceClient(Logger));
        var request = new AddActionPointImageRequest { ActionPointId = 501, ImageType = ActionPointImageType.After, Uid = Guid.NewGuid() };

        var uploaded = await client.UploadActionPointImage(request, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 13, 10, 0 });
        request.ActionPointId = 999;
        var unknown = await client.UploadActionPointImage(request, new byte[] { 1 });

        Assert.Equal(AppServiceCode.Ok, uploaded.Code);
        // "rest show" counts one image stored for action point 501.
        Assert.Contains("action-point images: 501: 1", Operator("rest show P1"));
        Assert.Equal(AppServiceCode.NotFound, unknown.Code);
        // For X9 the upload gives null rather than a code.
        Assert.Null(await Client(new ActionPointsServiceClient(Logger), "X9").UploadActionPointImage(request, new byte[] { 1 }));
    }
}
