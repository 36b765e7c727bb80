/*
 * Runs ElrappRestServiceClient against the StandInServer that StandInTest starts, with the vehicle
 * number choosing which contracts, forms and inspections the server answers with. Vehicle "X9" is
 * unknown to the server, and the Elrapp calls then return null and log the reason instead of a
 * response with a code. Each test gets its own server, so state such as sent forms or started
 * inspections only builds up within one test, in the order its calls run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FenreTor.AppService.RestServices;
using FenreTor.AppService.RestServices.Clients;
using FenreTor.AppService.RestServices.Elrapp;
using FenreTor.AppService.RestServices.Inspections;
using Xunit;

public class ElrappClientTests : StandInTest
{
    /// <summary>
    /// Defaults to vehicle P1, and every call builds a new client, so no client state carries over
    /// between calls.
    /// </summary>
    ElrappRestServiceClient Elrapp(string vehicle = "P1") => Client(new ElrappRestServiceClient(Logger), vehicle);

    [Fact]
    public async Task NearbyFormsAreListedByDistance()
    {
        var near = await Elrapp().GetBasicRSchemaForms(59.9135, 10.7405, 1000);
        // Same point with a wider radius: form 2 is added after form 1, ordered by distance.
        var wide = await Elrapp().GetBasicRSchemaForms(59.9135, 10.7405, 20000);

        var form = Assert.Single(near.BasicModels);
        Assert.Equal(1, form.Id);
        Assert.Equal("R2", form.Type);
        Assert.Equal(501, form.ActionPointId);
        Assert.InRange(form.Distance, 30, 40);
        Assert.Equal(new[] { 1, 2 }, wide.BasicModels.Select(f => f.Id));
        // For an unknown vehicle the search gives null, not an empty list.
        Assert.Null(await Elrapp("X9").GetBasicRSchemaForms(59.9135, 10.7405, 1000));
    }

    [Fact]
    public async Task OneFormComesInItsTypesModel()
    {
        var form = await Elrapp().GetRSchemaForm(1);
        // An unknown form id gives a response with code NotFound, not null.
        var missing = await Elrapp().GetRSchemaForm(77);

        Assert.Equal("Pothole in lane", form.R2Model.Subject);
        Assert.Equal(RSchemaType.R2, form.R2Model.RSchemaType);
        Assert.Equal(2, form.R2Model.CauseId);
        // Only the model that matches the form's type is filled; R5Model stays null for an R2
        // form.
        Assert.Null(form.R5Model);
        Assert.Equal(AppServiceCode.NotFound, missing.Code);
    }

    [Fact]
    public async Task MetadataAndContractsAreThoseOfTheVehiclesContracts()
    {
        // Metadata and contracts depend on the vehicle: P2 sees R2 metadata under key 1, S1 sees
        // R5 metadata under key 2, and Q1 has no contracts.
        var metadata = await Elrapp("P2").GetElrappMetadata();
        var contracts = await Elrapp().GetElrappContracts();

        Assert.Equal(new[] { 1 }, metadata.R2MetaDatas.Keys);
        Assert.Equal("12 Cracks", metadata.R2MetaDatas[1].Processes[0].ToString());
        Assert.Equal(R5AttachmentCategory.Improvement, (R5AttachmentCategory)metadata.R5MetaDatas[1].AttachmentCategories[1].Id);
        Assert.Equal("Rock fall", metadata.R11Metadatas[1].LandSlideTypes[0].ToString());
        Assert.Equal(new[] { 2 }, (await Elrapp("S1").GetElrappMetadata()).R5MetaDatas.Keys);
        Assert.Equal(new[] { "0301 Oslo 2021-2026", "0302 Baerum 2022-2027" }, contracts.ElrappContracts.Select(c => c.ToString()));
        Assert.Empty((await Elrapp("Q1").GetElrappContracts()).ElrappContracts);
        Assert.Null(await Elrapp("X9").GetElrappContracts());
    }

    [Fact]
    public async Task SentFormKeepsItsAttachments()
    {
        // S1 can send R5 forms, but the R2 form it sends at the end is Denied.
        var client = Elrapp("S1");
        var form = new R5FormModel(2, "Anna Berg", "Broken sign") { NS = 59.9301, EW = 10.7702, DamageDescription = "Sign knocked down" };
        var photo = new byte[] { 0xFF, 0xD8, 13, 10, 45, 45, 0, 0xFF };

        // The id returned for the new form is used for every later upload and read.
        var sent = await client.SendElrapp(new AddOrUpdateElrappRequest { R5Model = form, SendToElrapp = true });
        var first = await client.UploadElrappAttachment(sent.ElrappRSchemaId, "sign.jpg", photo, (int)R5AttachmentCategory.Damage, "image/jpeg");
        // The text attachment is sent with a null category.
        await client.UploadElrappAttachment(sent.ElrappRSchemaId, "note.txt", Encoding.UTF8.GetBytes("Ålesund"), null, "text/plain");
        var saved = (await client.GetRSchemaForm(sent.ElrappRSchemaId)).R5Model;
        // ForEdit marks the saved form as an update, and AttachmentsToRemove lists the Files
        // indexes to drop, here the photo.
        saved.ForEdit = true;
        saved.AttachmentsToRemove.Add(saved.Files[0].Index);
        await client.SendElrapp(new AddOrUpdateElrappRequest { R5Model = saved });
        var edited = (await client.GetRSchemaForm(sent.ElrappRSchemaId)).R5Model;

        Assert.Equal(3, sent.ElrappRSchemaId);
        Assert.Equal(502, sent.CreatedActionPointId);
        Assert.Equal(AppServiceCode.Ok, first.Code);
        Assert.Equal(photo, saved.Files[0].FileData);
        Assert.Equal(48, saved.Files[0].AttachmentCategoryId);
        Assert.NotNull(saved.ExternalId);
        Assert.Equal("note.txt", Assert.Single(edited.Files).Name);
        Assert.Equal("Ålesund", Encoding.UTF8.GetString(edited.Files[0].FileData));
        Assert.Equal(saved.ExternalId, edited.ExternalId);
        Assert.Equal(AppServiceCode.Denied, (await client.SendElrapp(new AddOrUpdateElrappRequest { R2Model = new R2FormModel(1, "Anna Berg") })).Code);
        // A request with no model gives null instead of a code.
        Assert.Null(await client.SendElrapp(new AddOrUpdateElrappRequest()));
        Assert.Equal(AppServiceCode.NotFound, (await client.UploadElrappAttachment(77, "a.jpg", photo, null, "image/jpeg")).Code);
    }

    [Fact]
    public async Task ClosestRoadReferenceReachesEventAndCallback()
    {
        var client = Elrapp();
        var received = new List<VSRDataModel>();
        VSRDataModel called = null;
        // The event receives every result, null included, as received[1] shows; after both calls
        // the callback has left called null.
        client.ClosestVSRDataReceived += received.Add;

        var onRoad = await client.GetClosestVSRData(59.9131, 10.7350, d => called = d);
        var farAway = await client.GetClosestVSRData(60.5, 11.0, d => called = d);

        Assert.Equal("E", onRoad.Category);
        Assert.Equal(18, onRoad.Number);
        Assert.Equal(Direction.Forward, onRoad.MeterDirection);
        Assert.InRange(onRoad.Meter.Value, 582, 1150);
        Assert.InRange(onRoad.MeterTo, 1150, 1800);
        Assert.InRange(onRoad.NS, 59.9129, 59.9133);
        Assert.Same(onRoad, received[0]);
        Assert.Null(farAway);
        Assert.Null(received[1]);
        Assert.Null(called);
        // GetClosestRoadReference reports the same miss as a NotFound code, where
        // GetClosestVSRData returned null.
        Assert.Equal(AppServiceCode.NotFound, (await client.GetClosestRoadReference(60.5, 11.0)).Code);
    }

    [Fact]
    public async Task InspectionStartsMergesAndFinishes()
    {
        var client = Elrapp();
        var uid = Guid.NewGuid();
        var start = new DateTime(2024, 5, 3, 8, 0, 0, DateTimeKind.Utc);

        var started = await client.SendInspection_Start(new StartInspectionRequest { VehicleId = 101, StartTime = start, UId = uid.ToString() });
        // A second start five minutes later with a new UId is merged into the active inspection:
        // the response carries the first UId and sets MergeActiveInspection.
        var merged = await client.SendInspection_Start(new StartInspectionRequest { VehicleId = 101, StartTime = start.AddMinutes(5), UId = Guid.NewGuid().ToString() });
        var running = await client.GetStartedInspection();
        // StartSent true finishes the inspection opened above; process 999 is unknown, so this
        // first finish gets InvalidRequest and the inspection stays open for the second finish.
        var finish = new FinishInspectionRequest { StartSent = true, VehicleId = 101, StartTime = start, EndTime = start.AddHours(1), UId = uid.ToString(), ProcessIds = new List<int> { 999 }, Condition = new InspectionConditionsModel { RoadCondition = 3, Comment = "Icy bridge" } };
        var unknownProcess = await client.SendInspection_Finish(finish);
        finish.ProcessIds = new List<int> { 101, 201 };
        var finished = await client.SendInspection_Finish(finish);

        Assert.False(started.MergeActiveInspection);
        Assert.Equal(uid, started.UId);
        // StartTime is compared after ToUniversalTime, so the check does not depend on the
        // DateTimeKind that comes back.
        Assert.Equal(start, started.StartTime.Value.ToUniversalTime());
        Assert.True(merged.MergeActiveInspection);
        Assert.Equal(uid, merged.UId);
        Assert.Equal(uid, running.UId);
        Assert.Equal(AppServiceCode.InvalidRequest, unknownProcess.Code);
        Assert.Equal(AppServiceCode.Ok, finished.Code);
        // Finishing the same inspection again is Denied, and afterwards no started inspection
        // remains.
        Assert.Equal(AppServiceCode.Denied, (await client.SendInspection_Finish(finish)).Code);
        Assert.Equal(AppServiceCode.NotFound, (await client.GetStartedInspection()).Code);
        // A UId that is not a GUID, sent without a VehicleId, gives null.
        Assert.Null(await client.SendInspection_Start(new StartInspectionRequest { StartTime = start, UId = "not-a-guid" }));
    }

    [Fact]
    public async Task CancelledAndFinishedInspectionsAreSafeToDelete()
    {
        var client = Elrapp();
        string finished = Guid.NewGuid().ToString(), cancelled = Guid.NewGuid().ToString(), running = Guid.NewGuid().ToString();
        // StartSent false sends a finish with no start before it, and this still leaves a finished
        // inspection behind.
        await client.SendInspection_Finish(new FinishInspectionRequest { StartSent = false, StartTime = DateTime.UtcNow.AddHours(-1), EndTime = DateTime.UtcNow, UId = finished });
        await client.SendInspection_Start(new StartInspectionRequest { StartTime = DateTime.UtcNow, UId = cancelled });

        var cancel = await client.SendInspectionAsCancelled(cancelled);
        await client.SendInspection_Start(new StartInspectionRequest { StartTime = DateTime.UtcNow, UId = running });
        // Only the finished and cancelled uids come back, in request order; the running one and
        // the unknown GUID are left out.
        var status = await client.GetInspectionDeletionStatus(new InspectionDeletionStatusRequest { VehicleId = 101, Uids = new List<string> { finished, cancelled, running, Guid.NewGuid().ToString() } });

        Assert.Equal(AppServiceCode.Ok, cancel.Code);
        Assert.Equal(new[] { finished, cancelled }, status.UIdsSafeToDelete);
        Assert.Equal(AppServiceCode.Denied, (await client.SendInspectionAsCancelled(finished)).Code);
        Assert.Equal(AppServiceCode.NotFound, (await client.SendInspectionAsCancelled(Guid.NewGuid().ToString())).Code);
        Assert.Null(await Elrapp("X9").SendInspectionAsCancelled(running));
        // The null result for X9 is explained only by the line the client logs.
        Assert.Contains(Logged, l => l.StartsWith("Could not set inspection as cancelled: Unauthorized"));
    }

    [Fact]
    public async Task ProcessListsComeWithTheirProcesses()
    {
        var lists = (await Elrapp().GetInspectionProcessLists()).ProcessLists;

        // Lists come in the server's order, each with its processes inside.
        Assert.Equal(new[] { "Winter inspection", "Summer inspection" }, lists.Select(l => l.Name));
        Assert.Equal("Slippery surface", lists[0].Processes[1].Description);
        Assert.Null(await Elrapp("X9").GetInspectionProcessLists());
    }

    [Fact]
    public async Task SelectableConditionsFollowTheUiCulture()
    {
        // The UI culture is saved here and restored in finally, so a failing assert cannot leave
        // nb-NO on the thread for later tests.
        var culture = Thread.CurrentThread.CurrentUICulture;
        try
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("nb-NO");
            var norwegian = await Elrapp().GetSelectableConditions();
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            // Under the invariant culture the names fall back to English.
            var fallback = await Elrapp().GetSelectableConditions();

            Assert.Equal("Tørr", norwegian.RoadConditions[0].Name);
            Assert.Equal("Snø", norwegian.WeatherTypes[2].ToString());
            Assert.Equal("Dry", fallback.RoadConditions[0].Name);
            Assert.Equal(3, fallback.TemperatureRanges.Count);
        }
        finally
        {
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
