// Stand-in for the REST app service (FenreTor.AppService) that the clients of
// FenreTor.AppService.RestServices.Clients call under {base}api/{Controller}/{Operation}?vehicleNumber=...:
// vehicle app versions, vehicle sessions, extra sensor data, projects, road graph areas, action-point
// images, Elrapp forms with their attachments, and inspections. It keeps all of it in memory, starting
// from the "rest" section of data.json, and answers JSON in the shapes of the 008 models with Code and
// Message as AppServiceResponse has them. An unknown vehicle number gets 401, a request it cannot read
// gets 400, and while the operator has the service down every call gets 500.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
	public class RestAppService : IService
	{
		/// <summary>The numbers of AppServiceCode, as the clients read them.</summary>
		enum Code { Ok, Denied, Unauthorized, InvalidRequest, NotFound, InternalError, Duplicate, ChangePasswordRequired }

		static readonly string[] SchemaTypes = { "Unknown", "R11", "R2", "R5" };
		const double MetresPerDegree = 6371000 * Math.PI / 180;

		class BadRequest : Exception
		{
			public BadRequest(string message) : base(message) { }
		}

		class Vehicle
		{
			public string Number;
			public int Id;
			public List<int> Contracts, Projects, ActiveProjects;
			public JObject AppVersion;
			public List<JToken> Accelerometer = new List<JToken>(), Microphone = new List<JToken>();
		}

		class Session
		{
			public int Id;
			public string Vehicle;
			public DateTime StartTime;
			public DateTime? EndTime;
			public bool AutomaticallyFinished;
			public JObject Finish;
		}

		class Form
		{
			public int Id;
			public int Type;
			public DateTime CreatedTime;
			public JObject Model;
			public int NextAttachment = 1;
		}

		class Inspection
		{
			public string Vehicle;
			public Guid? UId;
			public DateTime StartTime;
			public DateTime? EndTime;
			public string State = "Started";
			public JToken Condition, ProcessIds;
		}

		class Call
		{
			public HttpListenerContext Context;
			public Vehicle Vehicle;

			public string Query(string name) => Context.Request.QueryString[name];

			public double Number(string name)
			{
				double value;
				if (!double.TryParse(Query(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
					throw new BadRequest(name + " is not a number: " + Query(name));
				return value;
			}

			public JToken Body()
			{
				JToken body;
				try { body = JToken.Parse(StandInServer.ReadBody(Context.Request)); }
				catch (JsonException e) { throw new BadRequest("The request body is not JSON: " + e.Message); }
				if (body.Type == JTokenType.Null)
					throw new BadRequest("The request has no body");
				return body;
			}

			/// <summary>The file of a multipart/form-data request in the part of that name.</summary>
			public byte[] File(string part)
			{
				var latin1 = Encoding.GetEncoding("iso-8859-1");
				var match = Regex.Match(Context.Request.ContentType ?? "", "boundary=\"?([^\";]+)\"?");
				if (!match.Success)
					throw new BadRequest("The request is not multipart/form-data");
				string body;
				using (var stream = new MemoryStream())
				{
					Context.Request.InputStream.CopyTo(stream);
					body = latin1.GetString(stream.ToArray());
				}
				foreach (var section in body.Split(new[] { "--" + match.Groups[1].Value }, StringSplitOptions.None))
				{
					int headersEnd = section.IndexOf("\r\n\r\n");
					if (headersEnd < 0 || !Regex.IsMatch(section.Substring(0, headersEnd), "[;:]\\s*name=\"?" + part + "\"?(;|\\r|$)", RegexOptions.IgnoreCase))
						continue;
					var content = section.Substring(headersEnd + 4);
					return latin1.GetBytes(content.EndsWith("\r\n") ? content.Substring(0, content.Length - 2) : content);
				}
				throw new BadRequest("The request has no part " + part);
			}
		}

		readonly JObject data;
		readonly Dictionary<string, Vehicle> vehicles = new Dictionary<string, Vehicle>();
		readonly List<Session> sessions = new List<Session>();
		readonly Dictionary<int, Form> forms = new Dictionary<int, Form>();
		readonly HashSet<int> actionPoints = new HashSet<int>();
		readonly Dictionary<int, List<JObject>> actionPointImages = new Dictionary<int, List<JObject>>();
		readonly List<Inspection> inspections = new List<Inspection>();
		readonly Dictionary<string, Func<Call, object>> routes;
		int nextFormId = 1, nextActionPointId = 1;
		bool down;

		public RestAppService(StandInServer server)
		{
			data = (JObject)server.Data["rest"];
			foreach (var v in data["vehicles"])
				vehicles[(string)v["Number"]] = new Vehicle
				{
					Number = (string)v["Number"],
					Id = (int)v["Id"],
					Contracts = v["Contracts"].ToObject<List<int>>(),
					Projects = v["Projects"].ToObject<List<int>>(),
					ActiveProjects = v["ActiveProjects"].ToObject<List<int>>()
				};
			foreach (var s in data["sessions"])
				sessions.Add(new Session { Id = (int)s["Id"], Vehicle = (string)s["Vehicle"], StartTime = (DateTime)s["StartTime"], EndTime = (DateTime?)s["EndTime"], AutomaticallyFinished = (bool)s["AutomaticallyFinished"] });
			foreach (var f in data["forms"])
			{
				var form = new Form { Type = Array.IndexOf(SchemaTypes, (string)f["Type"]), CreatedTime = (DateTime)f["CreatedTime"], Model = (JObject)f["Form"].DeepClone() };
				form.Id = (int)form.Model["ElrappRSchemaId"];
				form.Model["RSchemaType"] = form.Type;
				forms[form.Id] = form;
				nextFormId = Math.Max(nextFormId, form.Id + 1);
				if (form.Model["ActionPointId"]?.Type == JTokenType.Integer)
					actionPoints.Add((int)form.Model["ActionPointId"]);
			}
			nextActionPointId = actionPoints.DefaultIfEmpty(0).Max() + 1;

			routes = new Dictionary<string, Func<Call, object>>(StringComparer.OrdinalIgnoreCase)
			{
				["VehicleAppInfoService/AddAppVersion"] = AddAppVersion,
				["VehicleSessionService/ActiveVehicleSession"] = c => Answer(new { VehicleSession = Model(sessions.LastOrDefault(s => s.Vehicle == c.Vehicle.Number && s.EndTime == null)) }),
				["VehicleSessionService/PreviousAutomaticallyFinishedVehicleSession"] = PreviousAutomaticallyFinishedVehicleSession,
				["VehicleSessionService/VehicleSessionOptions"] = c => Answer((JObject)data["sessionOptions"]),
				["VehicleSessionService/SprinklerMaterials"] = c => Answer(new { Materials = data["sessionOptions"]["Materials"], SolutionMaterials = data["sessionOptions"]["SolutionMaterials"] }),
				["VehicleSessionService/WeatherOptions"] = c => Answer(new { WeatherOptions = data["sessionOptions"]["WeatherOptions"] }),
				["VehicleSessionService/FinishVehicleSession"] = FinishVehicleSession,
				["VehicleExtraDataService/AddAccelerometerData"] = c => AddExtraData(c, c.Vehicle.Accelerometer),
				["VehicleExtraDataService/AddMicrophoneData"] = c => AddExtraData(c, c.Vehicle.Microphone),
				["VehicleProjectService/VehicleProjects"] = c => Answer(new { Data = data["projects"].Where(p => c.Vehicle.Projects.Contains((int)p["ProjectId"])), CurrentProjectForVehicle = c.Vehicle.ActiveProjects.Cast<int?>().LastOrDefault() }),
				["VehicleProjectService/AddVehicleActiveProjects"] = AddVehicleActiveProjects,
				["RoadGraphService/DownloadRoadGraphArea"] = DownloadRoadGraphArea,
				["ActionPointsService/UploadActionPointImage"] = UploadActionPointImage,
				["ElrappService/GetBasicRSchemaForms"] = GetBasicRSchemaForms,
				["ElrappService/GetRSchemaForm"] = GetRSchemaForm,
				["ElrappService/GetElrappMetadata"] = c => Answer(new { R2MetaDatas = ForContracts(c, "R2"), R5MetaDatas = ForContracts(c, "R5"), R11Metadatas = ForContracts(c, "R11") }),
				["ElrappService/GetContracts"] = c => Answer(new { ElrappContracts = data["contracts"].Where(k => c.Vehicle.Contracts.Contains((int)k["Id"])) }),
				["ElrappService/AddOrUpdateElrappSchema"] = AddOrUpdateElrappSchema,
				["ElrappService/UploadElrappAttachment"] = UploadElrappAttachment,
				["ElrappService/GetClosestRoadReference"] = GetClosestRoadReference,
				["ElrappService/StartInspection"] = StartInspection,
				["ElrappService/FinishInspection"] = FinishInspection,
				["ElrappService/GetStartedInspections"] = GetStartedInspections,
				["ElrappService/SetInspectionAsCancelled"] = SetInspectionAsCancelled,
				["ElrappService/GetInspectionDeletionStatus"] = GetInspectionDeletionStatus,
				["ElrappService/GetInspectionProcessLists"] = c => Answer(new { ProcessLists = data["processLists"] }),
				["ElrappService/GetInspectionSelectableConditions"] = GetInspectionSelectableConditions,
			};
		}

		public bool Handle(HttpListenerContext context)
		{
			var path = context.Request.Url.AbsolutePath.Split('/');
			Func<Call, object> route;
			if (path.Length != 4 || path[1] != "api" || !routes.TryGetValue(path[2] + "/" + path[3], out route))
				return false;
			if (down)
			{
				StandInServer.Reply(context, 500, "text/plain", "The app service database is not available");
				return true;
			}
			Vehicle vehicle;
			var number = context.Request.QueryString["vehicleNumber"] ?? "";
			if (!vehicles.TryGetValue(number, out vehicle))
			{
				StandInServer.Reply(context, 401, "text/plain", "Unknown vehicle number '" + number + "'");
				return true;
			}
			object answer;
			try { answer = route(new Call { Context = context, Vehicle = vehicle }); }
			catch (BadRequest e)
			{
				StandInServer.Reply(context, 400, "text/plain", e.Message);
				return true;
			}
			if (answer is byte[])
				StandInServer.Reply(context, 200, "application/octet-stream", (byte[])answer);
			else
				StandInServer.Reply(context, 200, "application/json; charset=utf-8", JsonConvert.SerializeObject(answer));
			return true;
		}

		/// <summary>A successful answer: Code Ok with the fields of the given object.</summary>
		static JObject Answer(object fields)
		{
			var answer = JObject.FromObject(fields);
			answer["Code"] = (int)Code.Ok;
			answer["Message"] = null;
			return answer;
		}

		static object Fail(Code code, string message) => new { Code = code, Message = message };

		static object Model(Session s) => s == null ? null : new { s.Id, s.StartTime, s.EndTime };

		object AddAppVersion(Call c)
		{
			var request = (JObject)c.Body();
			if (string.IsNullOrEmpty((string)request["Version"]))
				throw new BadRequest("Version is required");
			c.Vehicle.AppVersion = request;
			return Fail(Code.Ok, null);
		}

		object PreviousAutomaticallyFinishedVehicleSession(Call c)
		{
			var last = sessions.Where(s => s.Vehicle == c.Vehicle.Number && s.EndTime != null).OrderBy(s => s.EndTime).LastOrDefault();
			return Answer(new { VehicleSession = last != null && last.AutomaticallyFinished ? Model(last) : null });
		}

		object FinishVehicleSession(Call c)
		{
			var request = (JObject)c.Body();
			var id = (int?)request["VehicleSessionId"];
			var session = sessions.LastOrDefault(s => s.Vehicle == c.Vehicle.Number && (id == null ? s.EndTime == null : s.Id == id));
			if (session == null)
				return Fail(Code.NotFound, id == null ? "The vehicle has no active session" : "The vehicle has no session " + id);
			if (session.EndTime != null)
				return Fail(Code.Denied, "Session " + session.Id + " is already finished");
			foreach (var list in new[] { "Material", "SolutionMaterial" })
				if (request[list]?.Type == JTokenType.Integer && !data["sessionOptions"][list + "s"].Any(m => (int)m["Id"] == (int)request[list]))
					return Fail(Code.InvalidRequest, "Unknown " + list + " " + request[list]);
			session.EndTime = DateTime.UtcNow;
			session.Finish = request;
			return Fail(Code.Ok, null);
		}

		object AddExtraData(Call c, List<JToken> store)
		{
			var readings = c.Body() as JArray;
			if (readings == null || readings.Any(r => r.Type != JTokenType.Object || r["Data"] == null || r["Data"].Type != JTokenType.Object))
				throw new BadRequest("Expected a list of readings, each with its Data");
			store.AddRange(readings);
			return Fail(Code.Ok, readings.Count + " readings stored");
		}

		object AddVehicleActiveProjects(Call c)
		{
			var changes = c.Body() as JArray;
			if (changes == null || changes.Any(r => r.Type != JTokenType.Object || r["Data"] == null || r["Data"].Type != JTokenType.Object))
				throw new BadRequest("Expected a list of project changes, each with its Data");
			var unknown = changes.Select(r => (int)r["Data"]["ProjectId"]).FirstOrDefault(p => !c.Vehicle.Projects.Contains(p));
			if (unknown != 0)
				return Fail(Code.NotFound, "Project " + unknown + " is not a project of vehicle " + c.Vehicle.Number);
			foreach (var change in changes.Select(r => r["Data"]).OrderBy(d => (DateTime)d["ChangeTime"]))
			{
				c.Vehicle.ActiveProjects.Remove((int)change["ProjectId"]);
				if (!(bool)change["Deactivation"])
					c.Vehicle.ActiveProjects.Add((int)change["ProjectId"]);
			}
			return Fail(Code.Ok, null);
		}

		/// <summary>The roads of data.json that pass within radius metres, as a JSON list.</summary>
		object DownloadRoadGraphArea(Call c)
		{
			double ns = c.Number("ns"), ew = c.Number("ew"), radius = c.Number("radius"), along, pns, pew;
			var area = new JArray(data["roads"].Where(r => Nearest(r, ns, ew, out along, out pns, out pew) <= radius));
			return Encoding.UTF8.GetBytes(area.ToString(Formatting.None));
		}

		object UploadActionPointImage(Call c)
		{
			int actionPointId, imageType;
			if (!int.TryParse(c.Query("actionPointId"), out actionPointId) || !int.TryParse(c.Query("imageType"), out imageType) || imageType < 0 || imageType > 1)
				throw new BadRequest("actionPointId and imageType (0 before, 1 after) are required");
			var image = c.File("apimage");
			if (!actionPoints.Contains(actionPointId))
				return Fail(Code.NotFound, "Unknown action point " + actionPointId);
			List<JObject> images;
			if (!actionPointImages.TryGetValue(actionPointId, out images))
				actionPointImages[actionPointId] = images = new List<JObject>();
			images.RemoveAll(i => !string.IsNullOrEmpty(c.Query("guid")) && (string)i["Uid"] == c.Query("guid"));
			images.Add(new JObject { ["Uid"] = c.Query("guid"), ["ImageType"] = imageType, ["Size"] = image.Length });
			return Fail(Code.Ok, null);
		}

		object GetBasicRSchemaForms(Call c)
		{
			double ns = c.Number("ns"), ew = c.Number("ew"), distance = c.Number("distance");
			var near = from f in forms.Values
					   where IsNumber(f.Model["NS"]) && IsNumber(f.Model["EW"])
					   let metres = Distance(ns, ew, (double)f.Model["NS"], (double)f.Model["EW"])
					   where metres <= distance
					   orderby metres
					   select new { f.Id, Type = SchemaTypes[f.Type], Subject = (string)f.Model["Subject"], CreatedTime = (DateTime?)f.CreatedTime, EW = (double?)f.Model["EW"], NS = (double?)f.Model["NS"], Distance = metres, ActionPointId = (int?)f.Model["ActionPointId"] ?? 0 };
			return Answer(new { BasicModels = near.ToList() });
		}

		object GetRSchemaForm(Call c)
		{
			int id;
			Form form;
			if (!int.TryParse(c.Query("elrappRSchemaId"), out id))
				throw new BadRequest("elrappRSchemaId is required");
			if (!forms.TryGetValue(id, out form))
				return Fail(Code.NotFound, "Unknown form " + id);
			var answer = Answer(new { });
			answer[SchemaTypes[form.Type] + "Model"] = form.Model.DeepClone();
			return answer;
		}

		JObject ForContracts(Call c, string type)
		{
			return new JObject(((JObject)data["metadata"][type]).Properties().Where(p => c.Vehicle.Contracts.Contains(int.Parse(p.Name))));
		}

		object AddOrUpdateElrappSchema(Call c)
		{
			var request = (JObject)c.Body();
			var slots = new[] { 1, 2, 3 }.Where(t => request[SchemaTypes[t] + "Model"]?.Type == JTokenType.Object).ToList();
			if (slots.Count != 1)
				throw new BadRequest("Exactly one of R2Model, R5Model and R11Model is required");
			int type = slots[0];
			var model = (JObject)request[SchemaTypes[type] + "Model"];
			if (!c.Vehicle.Contracts.Contains((int?)model["ContractId"] ?? 0))
				return Fail(Code.Denied, "Contract " + model["ContractId"] + " is not a contract of vehicle " + c.Vehicle.Number);
			Form form;
			int? createdActionPointId = null;
			if ((bool?)model["ForEdit"] == true)
			{
				if (!forms.TryGetValue((int?)model["ElrappRSchemaId"] ?? 0, out form) || form.Type != type)
					return Fail(Code.NotFound, "Unknown " + SchemaTypes[type] + " form " + model["ElrappRSchemaId"]);
				var removed = (model["AttachmentsToRemove"] as JArray ?? new JArray()).Select(r => (int)r).ToList();
				model["Files"] = new JArray(form.Model["Files"].Where(f => !removed.Contains((int)f["Index"])));
				model["ActionPointId"] = form.Model["ActionPointId"];
				model["ExternalId"] = form.Model["ExternalId"];
			}
			else
			{
				form = new Form { Id = nextFormId++, Type = type, CreatedTime = DateTime.UtcNow };
				forms[form.Id] = form;
				model["Files"] = new JArray();
				if (model["ActionPointId"]?.Type != JTokenType.Integer && IsNumber(model["NS"]) && IsNumber(model["EW"]))
				{
					createdActionPointId = nextActionPointId++;
					actionPoints.Add(createdActionPointId.Value);
					model["ActionPointId"] = createdActionPointId;
				}
			}
			model["ElrappRSchemaId"] = form.Id;
			model["RSchemaType"] = type;
			model["ForEdit"] = false;
			model["AttachmentsToRemove"] = new JArray();
			if ((bool?)request["SendToElrapp"] == true && model["ExternalId"]?.Type != JTokenType.Integer)
				model["ExternalId"] = 90000 + form.Id;
			form.Model = model;
			return Answer(new { ElrappRSchemaId = form.Id, CreatedActionPointId = createdActionPointId });
		}

		object UploadElrappAttachment(Call c)
		{
			int id, category;
			Form form;
			if (!int.TryParse(c.Query("elrappRSchemaId"), out id) || string.IsNullOrEmpty(c.Query("fileName")))
				throw new BadRequest("elrappRSchemaId and fileName are required");
			var file = c.File("elrappattachment");
			if (!forms.TryGetValue(id, out form))
				return Fail(Code.NotFound, "Unknown form " + id);
			((JArray)form.Model["Files"]).Add(new JObject
			{
				["Index"] = form.NextAttachment++,
				["Name"] = c.Query("fileName"),
				["Size"] = file.Length,
				["Extension"] = Path.GetExtension(c.Query("fileName")),
				["Mimetype"] = c.Query("mimeType"),
				["FileData"] = file,
				["New"] = false,
				["AttachmentCategoryId"] = int.TryParse(c.Query("attachmentCategoryId"), out category) ? (int?)category : null
			});
			return Fail(Code.Ok, null);
		}

		/// <summary>The road reference of the nearest point on the roads of data.json, within roadSearchMeters.</summary>
		object GetClosestRoadReference(Call c)
		{
			double ns = c.Number("ns"), ew = c.Number("ew"), best = double.MaxValue, along = 0, pns = 0, pew = 0;
			JToken road = null;
			foreach (var r in data["roads"])
			{
				double a, n, e, metres = Nearest(r, ns, ew, out a, out n, out e);
				if (metres < best)
				{
					best = metres; road = r; along = a; pns = n; pew = e;
				}
			}
			if (road == null || best > (double)data["roadSearchMeters"])
				return Fail(Code.NotFound, "No road within " + data["roadSearchMeters"] + " m");
			double meterFrom = (double)road["MeterFrom"], length, x, y;
			Nearest(road, (double)road["Points"].Last[0], (double)road["Points"].Last[1], out length, out x, out y);
			return Answer(new
			{
				VSRData = new
				{
					Category = (string)road["Category"], Number = (int)road["Number"], Section = (int)road["Section"], SectionPart = (int)road["SectionPart"],
					Meter = Math.Round(meterFrom + along), MeterFrom = meterFrom, MeterTo = Math.Round(meterFrom + length), MeterDirection = 1,
					MetersFromStart = (int)Math.Round(along), NS = pns, EW = pew
				}
			});
		}

		object StartInspection(Call c)
		{
			var request = (JObject)c.Body();
			var active = inspections.LastOrDefault(i => i.Vehicle == c.Vehicle.Number && i.State == "Started");
			if (active != null && (bool?)request["ForceNewInspection"] != true)
				return Answer(new { MergeActiveInspection = true, active.UId, StartTime = (DateTime?)active.StartTime });
			var inspection = new Inspection { Vehicle = c.Vehicle.Number, UId = ParseUId(request["UId"]), StartTime = (DateTime)request["StartTime"] };
			inspections.Add(inspection);
			return Answer(new { MergeActiveInspection = false, inspection.UId, StartTime = (DateTime?)inspection.StartTime });
		}

		object FinishInspection(Call c)
		{
			var request = (JObject)c.Body();
			var uid = ParseUId(request["UId"]);
			var ids = request["ProcessIds"]?.Type == JTokenType.Array ? request["ProcessIds"].Select(p => (int)p) : Enumerable.Empty<int>();
			var unknown = ids.Where(p => !data["processLists"].SelectMany(l => l["Processes"]).Any(q => (int)q["Id"] == p)).ToList();
			if (unknown.Count > 0)
				return Fail(Code.InvalidRequest, "Unknown process " + string.Join(", ", unknown));
			var inspection = uid == null ? null : inspections.LastOrDefault(i => i.Vehicle == c.Vehicle.Number && i.UId == uid);
			bool merge = false;
			if (inspection == null && (bool?)request["ForceNewInspection"] != true)
			{
				inspection = inspections.LastOrDefault(i => i.Vehicle == c.Vehicle.Number && i.State == "Started");
				merge = inspection != null;
			}
			if (inspection == null)
				inspections.Add(inspection = new Inspection { Vehicle = c.Vehicle.Number, UId = uid, StartTime = (DateTime)request["StartTime"] });
			else if (inspection.State != "Started")
				return Fail(Code.Denied, "Inspection " + uid + " is already " + inspection.State.ToLowerInvariant());
			inspection.State = "Finished";
			inspection.EndTime = (DateTime)request["EndTime"];
			inspection.Condition = request["Condition"];
			inspection.ProcessIds = request["ProcessIds"];
			return Answer(new { MergeActiveInspection = merge, inspection.UId });
		}

		object GetStartedInspections(Call c)
		{
			var active = inspections.LastOrDefault(i => i.Vehicle == c.Vehicle.Number && i.State == "Started");
			if (active == null)
				return Fail(Code.NotFound, "The vehicle has no started inspection");
			return Answer(new { active.StartTime, UId = active.UId ?? Guid.Empty });
		}

		object SetInspectionAsCancelled(Call c)
		{
			var uid = ParseUId(c.Query("uId"));
			var inspection = inspections.LastOrDefault(i => i.Vehicle == c.Vehicle.Number && i.UId == uid && uid != null);
			if (inspection == null)
				return Fail(Code.NotFound, "Unknown inspection " + c.Query("uId"));
			if (inspection.State == "Finished")
				return Fail(Code.Denied, "Inspection " + uid + " is already finished");
			inspection.State = "Cancelled";
			return Fail(Code.Ok, null);
		}

		/// <summary>The inspections the server holds finished or cancelled may go from the device.</summary>
		object GetInspectionDeletionStatus(Call c)
		{
			var request = (JObject)c.Body();
			var uids = request["Uids"]?.Type == JTokenType.Array ? request["Uids"].Select(u => (string)u) : Enumerable.Empty<string>();
			return Answer(new { UIdsSafeToDelete = uids.Where(u => inspections.Any(i => i.Vehicle == c.Vehicle.Number && i.UId == ParseUId(u) && i.State != "Started")).ToList() });
		}

		/// <summary>The conditions in the asked culture, else its language, else English.</summary>
		object GetInspectionSelectableConditions(Call c)
		{
			var culture = c.Query("culture") ?? "";
			var conditions = data["conditions"][culture] ?? data["conditions"][culture.Split('-')[0]] ?? data["conditions"]["en"];
			return Answer(conditions);
		}

		static bool IsNumber(JToken token) => token != null && (token.Type == JTokenType.Float || token.Type == JTokenType.Integer);

		static Guid? ParseUId(JToken token)
		{
			var text = (string)token;
			Guid uid;
			if (string.IsNullOrEmpty(text))
				return null;
			if (!Guid.TryParse(text, out uid))
				throw new BadRequest("UId is not a guid: " + text);
			return uid;
		}

		/// <summary>Great-circle distance in metres.</summary>
		static double Distance(double ns1, double ew1, double ns2, double ew2)
		{
			double rad = Math.PI / 180, dns = (ns2 - ns1) * rad, dew = (ew2 - ew1) * rad;
			double a = Math.Sin(dns / 2) * Math.Sin(dns / 2) + Math.Cos(ns1 * rad) * Math.Cos(ns2 * rad) * Math.Sin(dew / 2) * Math.Sin(dew / 2);
			return 2 * 6371000 * Math.Asin(Math.Sqrt(a));
		}

		/// <summary>
		/// Metres from (ns, ew) to the nearest point of a road's polyline, in a flat projection around
		/// (ns, ew); gives that point and the metres along the road to it.
		/// </summary>
		static double Nearest(JToken road, double ns, double ew, out double along, out double pns, out double pew)
		{
			double cos = Math.Cos(ns * Math.PI / 180), best = double.MaxValue, walked = 0;
			along = pns = pew = 0;
			var points = road["Points"].Select(p => new[] { ((double)p[1] - ew) * MetresPerDegree * cos, ((double)p[0] - ns) * MetresPerDegree }).ToList();
			for (int i = 0; i + 1 < points.Count; i++)
			{
				double[] a = points[i], b = points[i + 1];
				double dx = b[0] - a[0], dy = b[1] - a[1], length = Math.Sqrt(dx * dx + dy * dy);
				double t = length == 0 ? 0 : Math.Max(0, Math.Min(1, -(a[0] * dx + a[1] * dy) / (length * length)));
				double x = a[0] + t * dx, y = a[1] + t * dy, metres = Math.Sqrt(x * x + y * y);
				if (metres < best)
				{
					best = metres;
					along = walked + t * length;
					pns = ns + y / MetresPerDegree;
					pew = ew + x / (MetresPerDegree * cos);
				}
				walked += length;
			}
			return best;
		}

		public bool Command(string[] words, TextWriter output)
		{
			if (words[0] != "rest")
				return false;
			Vehicle vehicle = null;
			if (words.Length == 2 && (words[1] == "down" || words[1] == "up"))
			{
				down = words[1] == "down";
				output.WriteLine("REST app service " + (down ? "down: every call gets 500" : "up"));
			}
			else if (words.Length == 4 && words[1] == "session" && (words[2] == "start" || words[2] == "expire") && vehicles.TryGetValue(words[3], out vehicle))
			{
				var active = sessions.LastOrDefault(s => s.Vehicle == vehicle.Number && s.EndTime == null);
				if (words[2] == "start" && active == null)
				{
					sessions.Add(active = new Session { Id = sessions.Select(s => s.Id).DefaultIfEmpty(0).Max() + 1, Vehicle = vehicle.Number, StartTime = DateTime.UtcNow });
					output.WriteLine("Session " + active.Id + " started for vehicle " + vehicle.Number);
				}
				else if (words[2] == "expire" && active != null)
				{
					active.EndTime = DateTime.UtcNow;
					active.AutomaticallyFinished = true;
					output.WriteLine("Session " + active.Id + " of vehicle " + vehicle.Number + " finished automatically");
				}
				else
					output.WriteLine(active == null ? "Vehicle " + vehicle.Number + " has no active session" : "Vehicle " + vehicle.Number + " already has session " + active.Id);
			}
			else if (words.Length == 3 && words[1] == "show" && vehicles.TryGetValue(words[2], out vehicle))
			{
				output.WriteLine("Vehicle " + vehicle.Number + " (id " + vehicle.Id + "): app version " + (vehicle.AppVersion?.ToString(Formatting.None) ?? "none"));
				output.WriteLine("  sessions: " + string.Join(", ", sessions.Where(s => s.Vehicle == vehicle.Number).Select(s => s.Id + (s.EndTime == null ? " active" : s.AutomaticallyFinished ? " finished automatically" : " finished"))));
				output.WriteLine("  accelerometer readings: " + vehicle.Accelerometer.Count + ", microphone readings: " + vehicle.Microphone.Count);
				output.WriteLine("  active projects: " + string.Join(", ", vehicle.ActiveProjects));
				output.WriteLine("  inspections: " + string.Join(", ", inspections.Where(i => i.Vehicle == vehicle.Number).Select(i => i.UId + " " + i.State.ToLowerInvariant())));
				output.WriteLine("  forms: " + string.Join(", ", forms.Values.Select(f => f.Id + " " + SchemaTypes[f.Type] + " \"" + f.Model["Subject"] + "\" (" + f.Model["Files"]?.Count() + " attachments)")));
				output.WriteLine("  action-point images: " + string.Join(", ", actionPointImages.Select(a => a.Key + ": " + a.Value.Count)));
			}
			else
				output.WriteLine("rest commands: rest down | rest up | rest session start|expire <vehicle number> | rest show <vehicle number>");
			return true;
		}
	}
}
