// Stand-in for the callout service (CalloutService.svc/basic under the portal's ServiceUrl): every SOAP operation
// of the app's calloutservice/Reference.cs, over the customers' driver groups, drivers and vehicles in the
// "callout" part of data.json, with the assignments' state machine and the operator commands that call out,
// abort and change drivers; callouts, aborts and driver changes go to the driver's device through the PushRelay.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Servers
{
	/// <summary>
	/// All state lives in memory. The customers are converted once from the server's data when the
	/// service is built. The assignment list grows only through operator callouts. Handle answers
	/// SOAP posts against both, Command takes operator lines, and pushes reach a driver only
	/// through the server's PushRelay. Apart from a renamed driver, nothing in this class writes
	/// back to the data it was loaded from.
	/// </summary>
	public class CalloutService : IService
	{
		/// <summary>
		/// A callout starts in Called when the vehicle has a driver on call and in CouldNotAssign
		/// when it has none. The driver's answers and the operator's abort then move it on, as the
		/// Answers table and Abort allow.
		/// </summary>
		public enum State { Called, Accepted, AcceptedQueued, Denied, Started, Done, Aborted, CouldNotAssign }

		public class Group { public int Id; public string Name; }
		public class Driver { public int Id; public string Name; public string Phone; public int GroupId; public string DeviceId; public string SoundFile; }
		public class Vehicle { public int Id; public string Number; public string Name; public string RegNr; public int DriverId; }
		public class Customer { public string Key; public List<Group> DriverGroups = new List<Group>(); public List<Driver> Drivers = new List<Driver>(); public List<Vehicle> Vehicles = new List<Vehicle>(); }

		/// <summary>
		/// An assignment is addressed by its Id and ResponseCode together. The answer operations
		/// and GetAssignment match both fields, plus the customer, so a wrong code gives NotFound
		/// just as a wrong id does.
		/// </summary>
		public class Assignment
		{
			public int Id;
			public string ResponseCode;
			public string CustomerKey;
			public int VehicleId;
			public int DriverId;
			public string Route;
			public string Action;
			public string Note;
			public DateTime AssignedTime;
			public DateTime? StatusUpdateTime;
			public State State;
			/// <summary>An abort is reported once by GetCalledOutOrAbortedAssignmentForDriver.</summary>
			public bool AbortReported;
		}

		/// <summary>
		/// The member's name is sent as the text of the Code element, through ToString in Answer,
		/// so renaming a member changes what the app receives.
		/// </summary>
		enum Code { Ok, Denied, Unauthorized, InvalidRequest, NotFound, InternalError }

		const string ServicePath = "/CalloutService.svc/basic";
		static readonly XNamespace Svc = "http://schemas.datacontract.org/2004/07/QAAppService";
		static readonly XNamespace Ef = "http://schemas.datacontract.org/2004/07/FenreTor.EFDataModel";
		/// <summary>
		/// Open holds the states that Abort accepts and that PutOnCall hands to a new driver. Ended
		/// holds the states that GetHistoricalAssignmentsForDriver lists. Together they cover every
		/// State.
		/// </summary>
		static readonly State[] Open = { State.Called, State.Accepted, State.AcceptedQueued, State.Started };
		static readonly State[] Ended = { State.Denied, State.Done, State.Aborted, State.CouldNotAssign };

		/// <summary>The driver's answers: the states each may leave, and the state it leads to.</summary>
		static readonly Dictionary<string, (State[] From, State To)> Answers = new Dictionary<string, (State[], State)>
		{
			// For example, StartAssignment on a Called assignment gives InvalidRequest, because
			// only Accepted may start. AcceptAssignment also takes an AcceptedQueued assignment to
			// Accepted.
			["AcceptAssignment"] = (new[] { State.Called, State.AcceptedQueued }, State.Accepted),
			["AcceptAndEnqueueAssignment"] = (new[] { State.Called }, State.AcceptedQueued),
			["RejectAssignment"] = (new[] { State.Called }, State.Denied),
			["StartAssignment"] = (new[] { State.Accepted }, State.Started),
			["StartQueuedAssignment"] = (new[] { State.AcceptedQueued }, State.Started),
			["FinishAssignment"] = (new[] { State.Started }, State.Done),
			["AcceptAndFinishAssignment"] = (new[] { State.Called, State.Accepted }, State.Done),
		};

		/// <summary>The operations that answer a bare status rather than a response holding one.</summary>
		static readonly HashSet<string> StatusOnly = new HashSet<string>(Answers.Keys) { "RegisterPushNotificationDeviceId", "UpdateUserSoundPreference", "RemoveDriverOnCall" };

		readonly StandInServer server;
		readonly Dictionary<string, Customer> customers;
		/// <summary>
		/// Ids are Count + 1 at the time of adding, and nothing is ever removed. The ids are
		/// therefore unique and the list is in creation order, which the newest-first list in
		/// Handle relies on.
		/// </summary>
		readonly List<Assignment> assignments = new List<Assignment>();
		/// <summary>
		/// Gives each assignment a six-digit response code, from 100000 to 999999. Codes may repeat
		/// between assignments, since lookups always pair the code with the id.
		/// </summary>
		readonly Random random = new Random();

		public CalloutService(StandInServer server)
		{
			this.server = server;
			// The JSON does not hold the customer key, so each customer takes its key from the
			// dictionary key, which is the strCustomerCode the app sends.
			customers = server.Data["callout"]["customers"].ToObject<Dictionary<string, Customer>>();
			foreach (var customer in customers)
				customer.Value.Key = customer.Key;
		}

		public bool Handle(HttpListenerContext context)
		{
			// Any other path or method is left unanswered here, with false returned, and no reply
			// is written.
			if (context.Request.Url.AbsolutePath != ServicePath || context.Request.HttpMethod != "POST")
				return false;
			var request = new SoapRequest(context.Request);
			string op = request.Operation;
			// A missing customer code becomes the empty string. It finds no customer unless the
			// data has that key, so the request is answered Unauthorized.
			string customerKey = request.Text("strCustomerCode") ?? "";
			customers.TryGetValue(customerKey, out var customer);
			var driver = customer?.Drivers.Find(d => d.Id == request.Int("iDriverId"));
			// These are the driver's assignments, newest first, because the creation order is
			// reversed. Each Find below therefore gives the latest match. With no driver, the
			// comparison with a null id fails for every assignment, so the list is empty.
			var mine = assignments.Where(a => a.CustomerKey == customerKey && a.DriverId == driver?.Id).Reverse().ToList();

			// Status-only operations answer just Code and Message. The others answer their fields
			// followed by a Status element that wraps those two. Message is null on Ok and
			// otherwise reads as the operation and the code, such as "RejectAssignment: NotFound".
			object[] Answer(Code code, params XElement[] fields)
			{
				var status = new[] { new XElement(Svc + "Code", code.ToString()), SoapRequest.Element(Svc + "Message", code == Code.Ok ? null : op + ": " + code) };
				return StatusOnly.Contains(op) ? status : fields.Concat(new[] { new XElement(Svc + "Status", status) }).ToArray();
			}

			object[] result;
			// Only GetDriverGroups, ValidateDriver and GetAssignment are allowed without a known
			// driver. An unknown customer gives Unauthorized for every operation.
			if (customer == null || (driver == null && op != "GetDriverGroups" && op != "ValidateDriver" && op != "GetAssignment"))
				result = Answer(Code.Unauthorized);
			else if (Answers.TryGetValue(op, out var answer))
			{
				var assignment = assignments.Find(a => a.CustomerKey == customerKey && a.Id == request.Int("iAssignmentId") && a.ResponseCode == request.Text("strResponseCode"));
				// The checks run in a fixed order: no matching assignment gives NotFound, another
				// driver's assignment gives Unauthorized, and a state outside From gives
				// InvalidRequest. Only after all three pass does the state change.
				if (assignment == null)
					result = Answer(Code.NotFound);
				else if (assignment.DriverId != driver.Id)
					result = Answer(Code.Unauthorized);
				else if (!answer.From.Contains(assignment.State))
					result = Answer(Code.InvalidRequest);
				else
				{
					// Change also stamps StatusUpdateTime, which orders the history list.
					Change(assignment, answer.To);
					result = Answer(Code.Ok);
				}
			}
			else
			{
				switch (op)
				{
					case "GetDriverGroups":
						result = Answer(Code.Ok, new XElement(Svc + "DriverGroups", customer.DriverGroups.Select(g =>
							new XElement(Svc + "CallOutDriverGroup", new XElement(Svc + "Id", g.Id), new XElement(Svc + "Name", g.Name)))));
						break;
					case "ValidateDriver":
						// A driver of the group is known by the phone number; bUpdateName lets the name given replace the one on record.
						string name = request.Text("strDriverName");
						// A blank name never matches. Otherwise the driver must match both the
						// group and the phone number. The name must be equal too, unless
						// bUpdateName is set. For example, with "Ann" on record, a request naming
						// "Anna" is Unauthorized without bUpdateName, and with it the record is
						// renamed to "Anna".
						var known = string.IsNullOrWhiteSpace(name) ? null : customer.Drivers.Find(d => d.GroupId == request.Int("iDriverGroupId") && d.Phone == request.Text("strMobilePhoneNo")
							&& (d.Name == name || request.Bool("bUpdateName")));
						if (known != null)
							known.Name = name;
						result = known == null ? Answer(Code.Unauthorized) : Answer(Code.Ok, new XElement(Svc + "DriverId", known.Id));
						break;
					case "RegisterPushNotificationDeviceId":
						// Push reads this id. Until it is set, every callout, abort or
						// driver-change message for this driver is dropped.
						driver.DeviceId = request.Text("strDeviceId");
						result = Answer(Code.Ok);
						break;
					case "UpdateUserSoundPreference":
						driver.SoundFile = request.Text("strSoundFile");
						result = Answer(Code.Ok);
						break;
					case "GetAssignment":
						var found = assignments.Find(a => a.CustomerKey == customerKey && a.Id == request.Int("iAssignmentId") && a.ResponseCode == request.Text("strResponseCode"));
						result = found == null ? Answer(Code.NotFound) : Answer(Code.Ok, AssignmentXml(Svc + "Assignment", found));
						break;
					case "GetCalledOutOrAbortedAssignmentForDriver":
						// A Called assignment, the newest one, takes precedence over aborts. An
						// abort is found only if no Called assignment is returned. Marking it
						// reported means a second request with only bIncludeAborted gets the empty
						// Assignment element.
						var update = request.Bool("bIncludeCalledOut") ? mine.Find(a => a.State == State.Called) : null;
						if (update == null && request.Bool("bIncludeAborted") && (update = mine.Find(a => a.State == State.Aborted && !a.AbortReported)) != null)
							update.AbortReported = true;
						result = Answer(Code.Ok, AssignmentXml(Svc + "Assignment", update));
						break;
					case "GetActiveAssignmentForDriver":
						// A Started assignment is preferred to an Accepted one, and in each case
						// the newest is taken.
						result = Answer(Code.Ok, AssignmentXml(Svc + "Assignment", mine.Find(a => a.State == State.Started) ?? mine.Find(a => a.State == State.Accepted)));
						break;
					case "GetAcceptedAssignmentForDriver":
						result = Answer(Code.Ok, AssignmentXml(Svc + "Assignment", mine.Find(a => a.State == State.Accepted)));
						break;
					case "GetHistoricalAssignmentsForDriver":
						// Ended assignments are sorted by latest status change first and cut to
						// iCount. A count of zero or less gives an empty list.
						result = Answer(Code.Ok, new XElement(Svc + "Assignments", mine.Where(a => Ended.Contains(a.State)).OrderByDescending(a => a.StatusUpdateTime)
							.Take(request.Int("iCount")).Select(a => AssignmentXml(Ef + "CallOutAssignment", a))));
						break;
					case "GetQueuedAssignmentsForDriver":
						// Reversing the newest-first list again lists the queued assignments
						// oldest first.
						result = Answer(Code.Ok, new XElement(Svc + "Assignments", mine.Where(a => a.State == State.AcceptedQueued).Reverse().Select(a => AssignmentXml(Ef + "CallOutAssignment", a))));
						break;
					case "PutDriverOnCall":
						var vehicle = FindVehicle(customer, request.Text("strVehicleRegNr"));
						// The vehicle is found by registration number, ignoring case. An unknown
						// number gives NotFound, and another driver's open work without
						// bForceTakeOverAssignment gives Denied. The vehicle is returned only on
						// Ok.
						var code = vehicle == null ? Code.NotFound : PutOnCall(customer, driver, vehicle, request.Bool("bForceTakeOverAssignment"));
						result = Answer(code, VehicleXml(code == Code.Ok ? vehicle : null));
						break;
					case "RemoveDriverOnCall":
						var onCall = customer.Vehicles.Find(v => v.Id == request.Int("iVehicleId"));
						// Only the driver on call may leave the vehicle. For anyone else the
						// answer is Denied and the vehicle keeps its driver.
						result = Answer(onCall == null ? Code.NotFound : onCall.DriverId != driver.Id ? Code.Denied : Code.Ok);
						if (onCall?.DriverId == driver.Id)
							onCall.DriverId = 0;
						break;
					case "GetOnCallVehicleForDriver":
						// If the data lists the driver on several vehicles, this takes the first.
						// PutOnCall itself leaves a driver on one vehicle only.
						result = Answer(Code.Ok, VehicleXml(customer.Vehicles.Find(v => v.DriverId == driver.Id)));
						break;
					case "GetVehicleByRegistrationNr":
						var byRegNr = FindVehicle(customer, request.Text("strVehicleRegNr"));
						result = Answer(byRegNr == null ? Code.NotFound : Code.Ok, VehicleXml(byRegNr));
						break;
					default:
						// An unknown operation gets no reply here, and false is returned.
						return false;
				}
			}
			request.Reply(context, result);
			return true;
		}

		/// <summary>
		/// Operator commands: "callout REGNR ROUTE|ACTION|NOTE" calls out the driver on call of the vehicle,
		/// "abort ID" aborts an assignment, "changedriver REGNR DRIVERID" puts another driver on the vehicle.
		/// </summary>
		public bool Command(string[] words, TextWriter output)
		{
			if (words[0] == "callout" && words.Length > 2)
			{
				// For example, "callout ABC12 North|Pick up|Gate 2" gives the route "North", the
				// action "Pick up" and the note "Gate 2". Missing parts become null. Since the
				// split stops at three parts, any further '|' stays in the note.
				var fields = string.Join(" ", words.Skip(2)).Split(new[] { '|' }, 3);
				output.WriteLine(CallOut(words[1], fields[0], fields.ElementAtOrDefault(1), fields.ElementAtOrDefault(2)));
			}
			else if (words[0] == "abort" && words.Length == 2 && int.TryParse(words[1], out int id))
				output.WriteLine(Abort(id));
			else if (words[0] == "changedriver" && words.Length == 3 && int.TryParse(words[2], out int driverId))
				output.WriteLine(ChangeDriver(words[1], driverId));
			else
				return false;
			return true;
		}

		string CallOut(string regNr, string route, string action, string note)
		{
			// The first customer holding a vehicle with this registration number wins.
			var customer = customers.Values.FirstOrDefault(c => FindVehicle(c, regNr) != null);
			if (customer == null)
				return "no vehicle " + regNr;
			var vehicle = FindVehicle(customer, regNr);
			// With no driver on call, or a driver id the customer lacks, the assignment is
			// CouldNotAssign. It then keeps the vehicle's driver id as it stands.
			var driver = customer.Drivers.Find(d => d.Id == vehicle.DriverId);
			var assignment = new Assignment
			{
				Id = assignments.Count + 1,
				ResponseCode = random.Next(100000, 1000000).ToString(),
				CustomerKey = customer.Key,
				VehicleId = vehicle.Id,
				DriverId = vehicle.DriverId,
				Route = route,
				Action = action,
				Note = note,
				AssignedTime = DateTime.Now,
				State = driver == null ? State.CouldNotAssign : State.Called,
			};
			// A CouldNotAssign assignment is ended from the start, so it gets a status time at
			// once and is sorted into the driver's history.
			if (driver == null)
				assignment.StatusUpdateTime = assignment.AssignedTime;
			assignments.Add(assignment);
			// With no driver, Push sends nothing. The message is "N|" followed by the id and the
			// response code.
			Push(driver, "AssignmentUpdateData", "N|" + assignment.Id + "|" + assignment.ResponseCode);
			return $"assignment {assignment.Id} {assignment.ResponseCode} {assignment.State}" + (driver == null ? ": no driver on call for " + regNr : ": driver " + driver.Id + " on " + regNr);
		}

		string Abort(int id)
		{
			var assignment = assignments.Find(a => a.Id == id);
			// Only Open states can be aborted. An ended assignment is reported with its state and
			// stays unchanged.
			if (assignment == null || !Open.Contains(assignment.State))
				return assignment == null ? "no assignment " + id : $"assignment {id} is {assignment.State}: it cannot be aborted";
			Change(assignment, State.Aborted);
			// AbortReported stays false here, so GetCalledOutOrAbortedAssignmentForDriver reports
			// this abort once.
			Push(customers[assignment.CustomerKey].Drivers.Find(d => d.Id == assignment.DriverId), "AssignmentUpdateData", "A|" + assignment.Id + "|" + assignment.ResponseCode);
			return $"assignment {id} {assignment.ResponseCode} {assignment.State}";
		}

		string ChangeDriver(string regNr, int driverId)
		{
			var customer = customers.Values.FirstOrDefault(c => FindVehicle(c, regNr) != null);
			var driver = customer?.Drivers.Find(d => d.Id == driverId);
			if (driver == null)
				return customer == null ? "no vehicle " + regNr : "no driver " + driverId + " for " + regNr;
			// This always forces the change, so any other driver's open work on the vehicle passes
			// to the new driver.
			PutOnCall(customer, driver, FindVehicle(customer, regNr), true);
			return $"vehicle {regNr}: driver {driverId} on call";
		}

		/// <summary>
		/// Puts the driver on call of the vehicle, off any other. The vehicle's open assignments of another driver
		/// deny it, unless forced: then the driver takes them over. A driver who loses the vehicle is told so.
		/// </summary>
		Code PutOnCall(Customer customer, Driver driver, Vehicle vehicle, bool force)
		{
			// These are the vehicle's open assignments held by some other driver, of this customer
			// only.
			var others = assignments.Where(a => a.CustomerKey == customer.Key && a.VehicleId == vehicle.Id && a.DriverId != driver.Id && Open.Contains(a.State)).ToList();
			if (others.Count > 0 && !force)
				return Code.Denied;
			// This line is reached only when there are no such assignments or when forced. In
			// either case, whatever is left passes to this driver.
			others.ForEach(a => a.DriverId = driver.Id);
			// This must run before the vehicle's DriverId is overwritten below, since it finds the
			// driver losing the vehicle. The message is the vehicle id, a '|', and the new
			// driver's name. A vehicle with no known driver sends nothing.
			if (vehicle.DriverId != driver.Id)
				Push(customer.Drivers.Find(d => d.Id == vehicle.DriverId), "OnCallDriverChange", vehicle.Id + "|" + driver.Name);
			// Clearing the driver from every vehicle of the customer, this one included, and then
			// setting this vehicle leaves the driver on call on exactly one vehicle.
			customer.Vehicles.ForEach(v => v.DriverId = v.DriverId == driver.Id ? 0 : v.DriverId);
			vehicle.DriverId = driver.Id;
			return Code.Ok;
		}

		void Change(Assignment assignment, State state)
		{
			assignment.State = state;
			assignment.StatusUpdateTime = DateTime.Now;
		}

		/// <summary>Queues a data message for the driver's registered device, if there is one.</summary>
		void Push(Driver driver, string key, string value)
		{
			// A driver without a device id gets nothing, and the message is not kept for later.
			if (!string.IsNullOrEmpty(driver?.DeviceId))
				server.Get<PushRelay>().Queue(driver.DeviceId, new Dictionary<string, string> { [key] = value });
		}

		static Vehicle FindVehicle(Customer customer, string regNr)
			=> customer.Vehicles.Find(v => string.Equals(v.RegNr, regNr, StringComparison.OrdinalIgnoreCase));

		static XElement VehicleXml(Vehicle vehicle) => vehicle == null ? SoapRequest.Element(Svc + "Vehicle", null) : new XElement(Svc + "Vehicle",
			new XElement(Svc + "iVehicleId", vehicle.Id),
			SoapRequest.Element(Svc + "strVehicleName", vehicle.Name),
			SoapRequest.Element(Svc + "strVehicleNumber", vehicle.Number),
			SoapRequest.Element(Svc + "strVehicleRegistrationNr", vehicle.RegNr));

		/// <summary>
		/// The wrapper name comes from the caller: an Svc Assignment for a single result, and an Ef
		/// CallOutAssignment inside lists. MaintenanceObjectIds is always empty, ScenarioName is
		/// null and SelfCallOut is false.
		/// </summary>
		static XElement AssignmentXml(XName name, Assignment assignment) => assignment == null ? SoapRequest.Element(name, null) : new XElement(name,
			SoapRequest.Element(Ef + "Action", assignment.Action),
			new XElement(Ef + "AssignedTime", assignment.AssignedTime),
			new XElement(Ef + "AssignmentId", assignment.Id),
			new XElement(Ef + "MaintenanceObjectIds"),
			SoapRequest.Element(Ef + "Note", assignment.Note),
			new XElement(Ef + "ResponseCode", assignment.ResponseCode),
			SoapRequest.Element(Ef + "RouteName", assignment.Route),
			SoapRequest.Element(Ef + "ScenarioName", null),
			new XElement(Ef + "SelfCallOut", false),
			new XElement(Ef + "Status", assignment.State.ToString()),
			SoapRequest.Element(Ef + "StatusUpdateTime", assignment.StatusUpdateTime));
	}
}
