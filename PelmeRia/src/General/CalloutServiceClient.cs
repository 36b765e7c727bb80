/*
 * Wraps a remote callout web service for a driver app and turns its proxy replies into local
 * DriverGroup, Assignment, Vehicle and result-code values. Each public method builds a fresh proxy
 * through GetCallOutServiceReference, sends the customer code given to the constructor as the
 * first argument, and disposes the proxy after one call. Every service call runs inside a try
 * block, so failures are logged and returned as null, false or CallError rather than thrown.
 * Driver validation and push registration run on threads they start themselves and report back
 * through DriverValidationCompleted or an optional callback. Assignment readers build the same
 * Assignment shape, differing in how AcceptedDate and FinishedDate are derived, with status mapped
 * by TranslateExternalStatus; state-changing calls map reply codes through
 * TranslateAppServiceCodeToLocalCode.
 */
using System;
using System.Collections.Generic;
using CytaRix.Logging;
using PelmeRia.Data;
using PelmeRia.cytarix.webservices.calloutservice;
using System.Linq;

namespace PelmeRia.General
{
    /// <summary>
    /// The fields are set only in the constructor, so the threads started by the async methods read
    /// them but never write them; no other state is kept between calls.
    /// </summary>
    public class CalloutServiceClient
    {
        /// <summary>
        /// Gets Error entries for some non-Ok replies and Critical entries for caught exceptions;
        /// RemoveDriverOnCall is the one method that catches without logging.
        /// </summary>
        private ILogger logger;

        /// <summary>
        /// Sent as the first argument of every service call, so one instance speaks to the service
        /// for exactly one customer.
        /// </summary>
        private string strCustomerCode = null;

        /// <summary>
        /// iPlatform and strApplicationId are sent only by RegisterPushNotificationDeviceId; no
        /// other call uses them.
        /// </summary>
        private int iPlatform;
        private string strApplicationId;
        /// <summary>
        /// The full endpoint, composed once in the constructor and assigned to every proxy; it also
        /// appears in the GetOnCallVehicleForDriver failure log.
        /// </summary>
        private string strServiceUrl;

        /// <summary>
        /// bValidated is true only when the service returned a positive driver id, and
        /// connectionFailed is true only when the call threw, so (false, false) means the service
        /// answered without validating. driverInfo is the request object with DriverId filled in:
        /// the service's id after an Ok reply, -1 after a non-Ok reply, 0 after an exception.
        /// </summary>
        public delegate void DriverValidationCompletedHandler(bool bValidated, bool connectionFailed, DriverInfo driverInfo);
        /// <summary>
        /// Raised on the thread started by ValidateDriverAsync, not on the caller's thread, so
        /// handlers that touch UI or shared state have to marshal or lock themselves. With no
        /// subscriber the result is dropped.
        /// </summary>
        public event DriverValidationCompletedHandler DriverValidationCompleted;


        /// <summary>
        /// strServiceBaseUrl is concatenated with no separator added, so it has to end with one: a
        /// base of X/ gives X/CalloutService.svc/basic, while X gives XCalloutService.svc/basic.
        /// </summary>
        public CalloutServiceClient(string strCustomerCode, string strApplicationId, int iPlatform, string strServiceBaseUrl, ILogger logger)
        {
            this.logger = logger;
            this.iPlatform = iPlatform;
            this.strApplicationId = strApplicationId;
            this.strServiceUrl = strServiceBaseUrl + "CalloutService.svc/basic";
            this.strCustomerCode = strCustomerCode;
        }



        #region Private


        /// <summary>
        /// A new proxy per call means the validation and registration threads never share an
        /// instance with the caller's thread; the caller owns the proxy and disposes it through
        /// using. The 20000 timeout and the stored URL apply to every call.
        /// </summary>
        private CalloutService GetCallOutServiceReference()
        {
            var callOutService = new CalloutService();
            callOutService.Timeout = 20000;
            callOutService.Url = strServiceUrl;
            return callOutService;
        }



        #endregion // Private





        #region Public



        /// <summary>
        /// Three outcomes: the mapped list on an Ok reply, an empty list (logged) when the service
        /// answers with another code, and null when the call throws. Callers can tell a refusal
        /// from a failed call by empty versus null. An Ok reply whose DriverGroups is null makes
        /// Select throw, which is caught and also yields null.
        /// </summary>
        public List<DriverGroup> GetDriverGroups()
        {
            // Here the proxy is created before the try, so only exceptions raised by the call and
            // the mapping turn into the null result.
            using (CalloutService calloutService = GetCallOutServiceReference())
            {
                try
                {
                    var response = calloutService.GetDriverGroups(strCustomerCode);

                    if (response.Status.Code == ServiceResponseCode.Ok)
                    {
                        // Only Name and Id are copied; these DriverGroup objects are what
                        // ValidateDriverAsync later receives, and its thread sends just
                        // DriverGroup.Id.
                        return response.DriverGroups.Select(dg => new DriverGroup() { Name = dg.Name, Id = dg.Id }).ToList();
                    }
                    else
                    {
                        logger.LogMessage(LogSeverity.Error, "Could not get driver groups from service. Response code from service: " + response.Status.Code);
                        return new List<DriverGroup>();
                    }
                }
                catch (Exception e)
                {
                    logger.LogException(LogSeverity.Critical, "Could not get driver groups from service", e);
                    return null;
                }
            }
        }


        /// <summary>
        /// Returns at once; the result arrives later through DriverValidationCompleted. Each call
        /// starts its own thread and completions are not ordered, so two calls may report in either
        /// order; the DriverInfo handed to the handler identifies which request finished.
        /// </summary>
        public void ValidateDriverAsync(string strDriverName, string strMobilePhoneNo, DriverGroup driverGroup)
        {
            // Each call passes its own request to its thread, so a second call before the first
            // thread runs leaves the first driver's request alone. DriverId starts at -1, so the
            // validated flag stays false unless the service returns a positive id.
            DriverInfo driverInfoValidated = new DriverInfo()
            {
                DriverName = strDriverName,
                MobilePhoneNo = strMobilePhoneNo,
                DriverGroup = driverGroup,
                DriverId = -1
            };

            // A new Thread is a foreground thread by default, so a pending validation keeps the
            // process running until the service call returns or times out.
            System.Threading.Thread thread = new System.Threading.Thread(() => ValidateDriverThread(driverInfoValidated));
            thread.Start();
        }

        /// <summary>
        /// Runs on the thread started by ValidateDriverAsync and raises the event once per
        /// completed service attempt; a null argument returns without raising anything.
        /// </summary>
        private void ValidateDriverThread(DriverInfo driverInfoValidated)
        {
            if (driverInfoValidated != null)
            {
                using (CalloutService calloutService = GetCallOutServiceReference())
                {
                    ValidateDriverResponse response;
                    // DriverGroup.Id is read inside the try, so a null group throws here and is
                    // reported the same way as a connection failure: DriverId 0 and
                    // connectionFailed true.
                    try
                    {
                        // The true after the group id and the last true mark the group id and
                        // bUpdateName as specified, so the generated proxy serializes them; the
                        // true between them is bUpdateName itself. Without them the service would
                        // not receive the group id or the flag.
                        response = calloutService.ValidateDriver(strCustomerCode, driverInfoValidated.DriverName, driverInfoValidated.MobilePhoneNo, driverInfoValidated.DriverGroup.Id, true, true, true);
                    }
                    catch (Exception e)
                    {
                        logger.LogException(LogSeverity.Critical, "Could not validate driver at service", e);
                        response = null;
                        // 0 rather than the initial -1 records that the call failed instead of
                        // being answered; both are non-positive, so bValidated is false either way
                        // and the handler tells them apart by connectionFailed or by this id.
                        driverInfoValidated.DriverId = 0;
                    }

                    // A non-Ok reply leaves DriverId at -1. On Ok the service's id is copied
                    // unchanged, so an Ok reply carrying 0 or a negative id still counts as not
                    // validated.
                    if (response != null && response.Status.Code == ServiceResponseCode.Ok)
                    {
                        driverInfoValidated.DriverId = response.DriverId;
                    }

                    // Example: an Ok reply with id 42 gives (true, false, DriverId 42); a thrown
                    // call gives (false, true, DriverId 0). The ?. reads the delegate once, so a
                    // handler removed at the same moment does not cause a null invocation.
                    this.DriverValidationCompleted?.Invoke(driverInfoValidated.DriverId > 0, (response == null), driverInfoValidated);
                }
            }
        }


        /// <summary>
        /// Returns at once; onRegistered, if given, runs on the new thread with the service's code,
        /// or with null when the call threw. Without a callback the outcome survives only in the
        /// log.
        /// </summary>
        public void RegisterPushNotificationDeviceIdAsync(int iDriverId, string strDeviceId, Action<ServiceResponseCode?> onRegistered = null)
        {
            System.Threading.Thread thread = new System.Threading.Thread(() => { var res = RegisterPushNotificationDeviceId(iDriverId, strDeviceId); onRegistered?.Invoke(res); });
            thread.Start();
        }


        /// <summary>
        /// The service's code is returned even when it is not Ok, after its message is logged, so
        /// callers see Denied, NotFound and the rest directly; null means the call itself failed.
        /// </summary>
        public ServiceResponseCode? RegisterPushNotificationDeviceId(int iDriverId, string strDeviceId)
        {
            using (CalloutService calloutService = GetCallOutServiceReference())
            {
                try
                {
                    // Each int argument is followed by true, the same specified-flag pattern
                    // described at ValidateDriver, here for the driver id and the platform.
                    var response = calloutService.RegisterPushNotificationDeviceId(strCustomerCode, iDriverId, true, strDeviceId, strApplicationId, iPlatform, true);

                    if (response.Code != ServiceResponseCode.Ok)
                    {
                        logger.LogMessage(LogSeverity.Error, "Could not register push notification device id at service: " + response.Message);
                    }

                    return response.Code;
                }
                catch (Exception e)
                {
                    logger.LogException(LogSeverity.Critical, "Could not register push notification device id at service", e);

                    return null;
                }
            }
        }




        /// <summary>
        /// True only on an Ok reply. A non-Ok reply returns false without logging while an
        /// exception is logged first, so the log separates the two but the return value does not.
        /// </summary>
        public bool UpdateUserSoundPreference(int iDriverId, string strSoundFile)
        {
            using (CalloutService calloutService = GetCallOutServiceReference())
            {
                try
                {
                    var response = calloutService.UpdateUserSoundPreference(strCustomerCode, iDriverId, true, strSoundFile);
                    return response.Code == ServiceResponseCode.Ok;
                }
                catch (Exception e)
                {
                    logger.LogException(LogSeverity.Critical, "Could not update sound preference at service", e);
                    return false;
                }
            }
        }



        /// <summary>
        /// Returns null both when the reply is not Ok and when it carries no assignment, logging
        /// neither; only a thrown call is logged. strResponseCode is passed through unchanged.
        /// </summary>
        public Assignment GetAssignment(int iAssignmentId, string strResponseCode)
        {
            try
            {
                using (CalloutService calloutService = GetCallOutServiceReference() )
                {
                    var response = calloutService.GetAssignment(strCustomerCode, iAssignmentId, true, strResponseCode);
                    if (response.Status.Code == ServiceResponseCode.Ok && response.Assignment != null)
                    {
                        // Fields the service does not supply get local defaults: InternalId -1,
                        // IsSimulation and IsActive false, AcceptedDate null. FinishedDate is set
                        // only for Done: Done updated at T gives FinishedDate T and Status
                        // Finished, while Aborted gives a null FinishedDate and AbortedByServer.
                        // NumMaintenanceObjects falls back to 0 when the id list is missing.
                        return new Assignment()
                        {
                            AssignmentId = response.Assignment.AssignmentId,
                            ResponseCode = response.Assignment.ResponseCode,
                            RouteName = response.Assignment.RouteName,
                            ScenarioName = response.Assignment.ScenarioName,
                            Action = response.Assignment.Action,
                            Note = response.Assignment.Note,
                            AssignedDate = response.Assignment.AssignedTime,
                            AcceptedDate = null,
                            FinishedDate = (response.Assignment.Status == CallOutAssignmentAssignmentStatus.Done ? response.Assignment.StatusUpdateTime : null),
                            Status = TranslateExternalStatus(response.Assignment.Status),
                            InternalId = -1,
                            IsSimulation = false,
                            IsActive = false,
                            NumMaintenanceObjects = (response.Assignment.MaintenanceObjectIds?.Count() ?? 0)
                        };
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception exception)
            {
                logger.LogException(LogSeverity.Critical, "Could not get assignment from service", exception);
                return null;
            }
        }



        /// <summary>
        /// With both flags false it returns null without contacting the service; otherwise it asks
        /// for the driver's assignment in whichever of the two states was requested.
        /// </summary>
        public Assignment GetCalledOutOrAbortedAssignment(int driverId, bool includeCalledOut, bool includeAborted)
        {
            if (includeCalledOut == false && includeAborted == false)
            {
                return null;
            }

            try
            {
                using (CalloutService calloutService = GetCallOutServiceReference())
                {
                    // Each bool is followed by true marking it as specified, so a false
                    // includeCalledOut is sent as false rather than left out.
                    var response = calloutService.GetCalledOutOrAbortedAssignmentForDriver(strCustomerCode, driverId, true, includeCalledOut, true, includeAborted, true);
                    if (response.Status.Code == ServiceResponseCode.Ok && response.Assignment != null)
                    {
                        // Unlike GetAssignment, FinishedDate is filled for CouldNotAssign as well
                        // as Done, so an assignment the server could not place carries its end
                        // time.
                        return new Assignment()
                        {
                            AssignmentId = response.Assignment.AssignmentId,
                            ResponseCode = response.Assignment.ResponseCode,
                            RouteName = response.Assignment.RouteName,
                            ScenarioName = response.Assignment.ScenarioName,
                            Action = response.Assignment.Action,
                            Note = response.Assignment.Note,
                            AssignedDate = response.Assignment.AssignedTime,
                            AcceptedDate = null,
                            FinishedDate = (response.Assignment.Status == CallOutAssignmentAssignmentStatus.CouldNotAssign || response.Assignment.Status == CallOutAssignmentAssignmentStatus.Done ? response.Assignment.StatusUpdateTime : null),
                            Status = TranslateExternalStatus(response.Assignment.Status),
                            InternalId = -1,
                            IsSimulation = false,
                            IsActive = false,
                            NumMaintenanceObjects = (response.Assignment.MaintenanceObjectIds?.Count() ?? 0)
                        };
                    }
                    else
                    {
                        // Logged at Info rather than Error, and also reached on an Ok reply with
                        // no assignment, in which case the assignment id prints empty.
                        logger.LogMessage(LogSeverity.Info, $"Could not poll assignment update from service, response status code: {response.Status.Code}, response assignment id: {response?.Assignment?.AssignmentId}");
                        return null;
                    }
                }
            }
            catch (Exception exception)
            {
                logger.LogException(LogSeverity.Critical, "Could not poll assignment update from service", exception);
                return null;
            }
        }



        /// <summary>
        /// Same mapping as GetCalledOutOrAbortedAssignment except that AcceptedDate takes
        /// StatusUpdateTime; for a Done or CouldNotAssign assignment, AcceptedDate and FinishedDate
        /// therefore hold the same value, because the reply carries only one update time.
        /// </summary>
        public Assignment GetActiveAssignment(int driverId)
        {
            try
            {
                using (CalloutService calloutService = GetCallOutServiceReference())
                {
                    var response = calloutService.GetActiveAssignmentForDriver(strCustomerCode, driverId, true);
                    if (response.Status.Code == ServiceResponseCode.Ok && response.Assignment != null)
                    {
                        return new Assignment()
                        {
                            AssignmentId = response.Assignment.AssignmentId,
                            ResponseCode = response.Assignment.ResponseCode,
                            RouteName = response.Assignment.RouteName,
                            ScenarioName = response.Assignment.ScenarioName,
                            Action = response.Assignment.Action,
                            Note = response.Assignment.Note,
                            AssignedDate = response.Assignment.AssignedTime,
                            AcceptedDate = response.Assignment.StatusUpdateTime,
                            FinishedDate = (response.Assignment.Status == CallOutAssignmentAssignmentStatus.CouldNotAssign || response.Assignment.Status == CallOutAssignmentAssignmentStatus.Done ? response.Assignment.StatusUpdateTime : null),
                            Status = TranslateExternalStatus(response.Assignment.Status),
                            InternalId = -1,
                            IsSimulation = false,
                            IsActive = false,
                            NumMaintenanceObjects = (response.Assignment.MaintenanceObjectIds?.Count() ?? 0)
                        };
                    }
                    else
                    {
                        logger.LogMessage(LogSeverity.Info, $"Could not active assignment from service, response status code: {response.Status.Code}, response assignment id: {response?.Assignment?.AssignmentId}");
                        return null;
                    }
                }
            }
            catch (Exception exception)
            {
                logger.LogException(LogSeverity.Critical, "Could not get active assignment from service", exception);
                return null;
            }
        }



        /// <summary>
        /// 5 is sent after the driver id with its own specified flag, and the list keeps the order
        /// the service returns. Null means a non-Ok reply, a missing list or a thrown call; an
        /// empty list means the service found none.
        /// </summary>
        public List<Assignment> GetHistoricalAssignmentsForDriver(int iDriverId)
        {
            try
            {
                using (CalloutService calloutService = GetCallOutServiceReference())
                {
                    var response = calloutService.GetHistoricalAssignmentsForDriver(strCustomerCode, iDriverId, true, 5, true);
                    if (response.Status.Code == ServiceResponseCode.Ok && response.Assignments != null)
                    {
                        // FinishedDate here also covers Aborted, the widest set of end states
                        // among the readers: an Aborted entry updated at T gets FinishedDate T and
                        // Status AbortedByServer.
                        return response.Assignments.Select(a => new Assignment()
                        {
                            AssignmentId = a.AssignmentId,
                            ResponseCode = a.ResponseCode,
                            RouteName = a.RouteName,
                            ScenarioName = a.ScenarioName,
                            Action = a.Action,
                            Note = a.Note,
                            AssignedDate = a.AssignedTime,
                            AcceptedDate = null,
                            FinishedDate = (a.Status == CallOutAssignmentAssignmentStatus.CouldNotAssign || a.Status == CallOutAssignmentAssignmentStatus.Done || a.Status == CallOutAssignmentAssignmentStatus.Aborted ? a.StatusUpdateTime : null),
                            Status = TranslateExternalStatus(a.Status),
                            InternalId = -1,
                            IsSimulation = false,
                            IsActive = false,
                            NumMaintenanceObjects = (a.MaintenanceObjectIds?.Count() ?? 0)
                        }).ToList();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception exception)
            {
                logger.LogException(LogSeverity.Critical, "Could not poll assignment history from service", exception);
                return null;
            }
        }



        /// <summary>
        /// The only reader that copies SelfCallout. AcceptedDate takes StatusUpdateTime and
        /// FinishedDate is set only for CouldNotAssign, so a Done assignment returned here keeps
        /// FinishedDate null.
        /// </summary>
        public Assignment GetAcceptedAssignmentForDriver(int iDriverId)
        {
            try
            {
                using (CalloutService calloutService = GetCallOutServiceReference())
                {
                    var response = calloutService.GetAcceptedAssignmentForDriver(strCustomerCode, iDriverId, true);
                    if (response.Status.Code == ServiceResponseCode.Ok && response.Assignment != null)
                    {
                        return new Assignment()
                        {
                            AssignmentId = response.Assignment.AssignmentId,
                            ResponseCode = response.Assignment.ResponseCode,
                            RouteName = response.Assignment.RouteName,
                            ScenarioName = response.Assignment.ScenarioName,
                            Action = response.Assignment.Action,
                            Note = response.Assignment.Note,
                            AssignedDate = response.Assignment.AssignedTime,
                            AcceptedDate = response.Assignment.StatusUpdateTime,
                            FinishedDate = (response.Assignment.Status == CallOutAssignmentAssignmentStatus.CouldNotAssign ? response.Assignment.StatusUpdateTime : null),
                            Status = TranslateExternalStatus(response.Assignment.Status),
                            InternalId = -1,
                            IsSimulation = false,
                            IsActive = false,
                            SelfCallout = response.Assignment.SelfCallOut,
                            NumMaintenanceObjects = (response.Assignment.MaintenanceObjectIds?.Count() ?? 0)
                        };
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception exception)
            {
                logger.LogException(LogSeverity.Critical, "Could not get active assignment for driver", exception);
                return null;
            }
        }


        /// <summary>
        /// Returns null on a non-Ok reply, a missing list or a thrown call, and only the last of
        /// these is logged.
        /// </summary>
        public List<Assignment> GetQueuedAssignmentsForDriver(int iDriverId)
        {
            try
            {
                using (CalloutService calloutService = GetCallOutServiceReference())
                {
                    var response = calloutService.GetQueuedAssignmentsForDriver(strCustomerCode, iDriverId, true);
                    if (response.Status.Code == ServiceResponseCode.Ok && response.Assignments != null)
                    {
                        // AcceptedDate falls back to AssignedTime when the service gives no
                        // StatusUpdateTime, so every queued entry has an accepted date: assigned
                        // at A with no update gives AcceptedDate A.
                        return response.Assignments.Select(a => new Assignment()
                        {
                            AssignmentId = a.AssignmentId,
                            ResponseCode = a.ResponseCode,
                            RouteName = a.RouteName,
                            ScenarioName = a.ScenarioName,
                            Action = a.Action,
                            Note = a.Note,
                            AssignedDate = a.AssignedTime,
                            AcceptedDate = (a.StatusUpdateTime ?? a.AssignedTime),
                            FinishedDate = (a.Status == CallOutAssignmentAssignmentStatus.CouldNotAssign ? a.StatusUpdateTime : null),
                            Status = TranslateExternalStatus(a.Status),
                            InternalId = -1,
                            IsSimulation = false,
                            IsActive = false,
                            NumMaintenanceObjects = (a.MaintenanceObjectIds?.Count() ?? 0)
                        }).ToList();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception exception)
            {
                logger.LogException(LogSeverity.Critical, "Could not poll assignment queue from service", exception);
                return null;
            }
        }



        /// <summary>
        /// Ok maps to Ok, an internal service error to ServiceError and any other reply code to
        /// InvalidRequest, while CallError comes only from the catch, so it is the one result
        /// produced by an exception rather than by a reply.
        /// </summary>
        public ServiceCallResultCode AcceptAssignment(int iDriverId, int iAssignmentId, string strResponseCode)
        {
            try
            {
                using (CalloutService calloutService = GetCallOutServiceReference())
                {
                    var response = calloutService.AcceptAssignment(strCustomerCode, iDriverId, true, iAssignmentId, true, strResponseCode);
                    return TranslateAppServiceCodeToLocalCode(response.Code);
                }
            }
            catch (Exception exception)
            {
                logger.LogException(LogSeverity.Critical, "Could not accept assignment at service", exception);
                return ServiceCallResultCode.CallError;
            }
        }


        /// <summary>
        /// Same shape as AcceptAssignment against a different service operation; its failure log
        /// text is identical to AcceptAssignment's, so the log alone does not show which of the two
        /// failed.
        /// </summary>
        public ServiceCallResultCode AcceptAndEnqueueAssignment(int iDriverId, int iAssignmentId, string strResponseCode)
        {
            try
            {
                using (CalloutService calloutService = GetCallOutServiceReference())
                {
                    var response = calloutService.AcceptAndEnqueueAssignment(strCustomerCode, iDriverId, true, iAssignmentId, true, strResponseCode);
                    return TranslateAppServiceCodeToLocalCode(response.Code);
                }
            }
            catch (Exception exception)
            {
                logger.LogException(LogSeverity.Critical, "Could not accept assignment at service", exception);
                return ServiceCallResultCode.CallError;
            }
        }



        /// <summary>
        /// Follows the AcceptAssignment pattern: driver id and assignment id each followed by true,
        /// strResponseCode sent unchanged, and the reply code translated the same way.
        /// </summary>
        public ServiceCallResultCode RejectAssignment(int iDriverId, int iAssignmentId, string strResponseCode)
        {
            try
            {
                using (CalloutService calloutService = GetCallOutServiceReference())
                {
                    var response = calloutService.RejectAssignment(strCustomerCode, iDriverId, true, iAssignmentId, true, strResponseCode);
                    return TranslateAppServiceCodeToLocalCode(response.Code);
                }
            }
            catch (Exception exception)
            {
                logger.LogException(LogSeverity.Critical, "Could not reject assignment at service", exception);
                return ServiceCallResultCode.CallError;
            }
        }



        /// <summary>
        /// Same request shape and result mapping as AcceptAssignment, with an exception giving
        /// CallError.
        /// </summary>
        public ServiceCallResultCode StartAssignment(int iDriverId, int iAssignmentId, string strResponseCode)
        {
            try
            {
                using (CalloutService calloutService = GetCallOutServiceReference())
                {
                    var response = calloutService.StartAssignment(strCustomerCode, iDriverId, true, iAssignmentId, true, strResponseCode);
                    return TranslateAppServiceCodeToLocalCode(response.Code);
                }
            }
            catch (Exception exception)
            {
                logger.LogException(LogSeverity.Critical, "Could not start assignment at service", exception);
                return ServiceCallResultCode.CallError;
            }
        }


        /// <summary>
        /// Its failure log text matches StartAssignment's, so the log alone does not show which
        /// start operation failed.
        /// </summary>
        public ServiceCallResultCode StartQueuedAssignment(int iDriverId, int iAssignmentId, string strResponseCode)
        {
            try
            {
                using (CalloutService calloutService = GetCallOutServiceReference())
                {
                    var response = calloutService.StartQueuedAssignment(strCustomerCode, iDriverId, true, iAssignmentId, true, strResponseCode);
                    return TranslateAppServiceCodeToLocalCode(response.Code);
                }
            }
            catch (Exception exception)
            {
                logger.LogException(LogSeverity.Critical, "Could not start assignment at service", exception);
                return ServiceCallResultCode.CallError;
            }
        }



        /// <summary>
        /// Same request shape and result mapping as the other assignment actions; a reply code
        /// outside Ok and InternalError reads as InvalidRequest.
        /// </summary>
        public ServiceCallResultCode FinishAssignment(int iDriverId, int iAssignmentId, string strResponseCode)
        {
            try
            {
                using (CalloutService calloutService = GetCallOutServiceReference())
                {
                    var response = calloutService.FinishAssignment(strCustomerCode, iDriverId, true, iAssignmentId, true, strResponseCode);
                    return TranslateAppServiceCodeToLocalCode(response.Code);
                }
            }
            catch (Exception exception)
            {
                logger.LogException(LogSeverity.Critical, "Could not finish assignment at service", exception);
                return ServiceCallResultCode.CallError;
            }
        }


        /// <summary>
        /// One service operation covering both accept and finish, with the same result mapping as
        /// AcceptAssignment.
        /// </summary>
        public ServiceCallResultCode AcceptAndFinishAssignment(int iDriverId, int iAssignmentId, string strResponseCode)
        {
            try
            {
                using (CalloutService calloutService = GetCallOutServiceReference())
                {
                    var response = calloutService.AcceptAndFinishAssignment(strCustomerCode, iDriverId, true, iAssignmentId, true, strResponseCode);
                    return TranslateAppServiceCodeToLocalCode(response.Code);
                }
            }
            catch (Exception exception)
            {
                logger.LogException(LogSeverity.Critical, "Could not accept and finish assignment at service", exception);
                return ServiceCallResultCode.CallError;
            }
        }



        /// <summary>
        /// vehicle is assigned on every return path, as an out parameter must be. Unlike the
        /// assignment actions, Denied is reported as Denied here rather than folded into
        /// InvalidRequest, and any other non-Ok code becomes ServiceError.
        /// </summary>
        public ServiceCallResultCode PutDriverOnCall(int iDriverId, string strVehicleRegNr, out Vehicle vehicle, bool forceTakeOverAssignment = false)
        {
            try
            {
                using (CalloutService calloutService = GetCallOutServiceReference())
                {
                    // The true after the driver id and the trailing true mark the driver id and
                    // forceTakeOverAssignment as specified for serialization.
                    var response = calloutService.PutDriverOnCall(strCustomerCode, iDriverId, true, strVehicleRegNr, forceTakeOverAssignment, true);
                    if (response.Status.Code == ServiceResponseCode.Ok)
                    {
                        // An Ok reply without a Vehicle throws here and is caught, giving
                        // CallError with vehicle null instead of Ok.
                        vehicle = new Vehicle()
                        {
                            Id = response.Vehicle.iVehicleId,
                            Number = response.Vehicle.strVehicleNumber,
                            Name = response.Vehicle.strVehicleName,
                            RegNr = response.Vehicle.strVehicleRegistrationNr
                        };

                        return ServiceCallResultCode.Ok;
                    }
                    else if (response.Status.Code == ServiceResponseCode.Denied)
                    {
                        vehicle = null;
                        return ServiceCallResultCode.Denied;
                    }
                    else
                    {
                        vehicle = null;
                        return ServiceCallResultCode.ServiceError;
                    }
                }
            }
            catch (Exception exception)
            {
                logger.LogException(LogSeverity.Critical, "Could not put driver OnCall.", exception);
                vehicle = null;
                return ServiceCallResultCode.CallError;
            }
        }


        /// <summary>
        /// True only on Ok. Exceptions are caught without logging, so a failed call and a refusal
        /// both read as false and leave no log entry.
        /// </summary>
        public bool RemoveDriverOnCall(int iDriverId, int iVehicleId)
        {
            try
            {

                using (CalloutService calloutService = GetCallOutServiceReference())
                {
                    var response = calloutService.RemoveDriverOnCall(strCustomerCode, iDriverId, true, iVehicleId, true);
                    if (response.Code == ServiceResponseCode.Ok)
                    {
                        return true;
                    }

                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }



        /// <summary>
        /// callFailed separates the two null results: false means the service answered with a
        /// non-Ok code or no vehicle, true means the call threw.
        /// </summary>
        public Vehicle GetOnCallVehicleForDriver(int iDriverId, out bool callFailed)
        {
            try
            {
                // Assigned before anything can throw so the out parameter has a value on every
                // path; only the catch sets it to true.
                callFailed = false;

                using (CalloutService calloutService = GetCallOutServiceReference())
                {
                    var response = calloutService.GetOnCallVehicleForDriver(strCustomerCode, iDriverId, true);
                    if (response.Status.Code == ServiceResponseCode.Ok && response.Vehicle != null)
                    {
                        return new Vehicle()
                        {
                            Id = response.Vehicle.iVehicleId,
                            Number = response.Vehicle.strVehicleNumber,
                            Name = response.Vehicle.strVehicleName,
                            RegNr = response.Vehicle.strVehicleRegistrationNr
                        };
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception exception)
            {
                // Unlike the other failure logs, this one records the driver id and the endpoint.
                logger.LogException(LogSeverity.Critical, $"Could not get OnCall vehicle for driver. id = {iDriverId}, url = {strServiceUrl}", exception);
                callFailed = true;
                return null;
            }
        }


        /// <summary>
        /// iDriverId is sent alongside the registration number; a non-Ok reply and an unknown
        /// number both return null without logging.
        /// </summary>
        public Vehicle GetVehicleByRegNr(string strRegNr, int iDriverId)
        {
            try
            {
                using (CalloutService calloutService = GetCallOutServiceReference())
                {
                    var response = calloutService.GetVehicleByRegistrationNr(strCustomerCode, iDriverId, true, strRegNr);
                    if (response.Status.Code == ServiceResponseCode.Ok && response.Vehicle != null)
                    {
                        return new Vehicle()
                        {
                            Id = response.Vehicle.iVehicleId,
                            Number = response.Vehicle.strVehicleNumber,
                            Name = response.Vehicle.strVehicleName,
                            RegNr = response.Vehicle.strVehicleRegistrationNr
                        };
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception exception)
            {
                logger.LogException(LogSeverity.Critical, "Could not get vehicle by registration nr.", exception);
                return null;
            }
        }
        #endregion



        /// <summary>
        /// Never yields Denied or CallError: those come only from PutDriverOnCall's own check and
        /// from the catch blocks.
        /// </summary>
        private ServiceCallResultCode TranslateAppServiceCodeToLocalCode(ServiceResponseCode code)
        {
            switch (code)
            {
                case ServiceResponseCode.Ok:
                    return ServiceCallResultCode.Ok;
                case ServiceResponseCode.InternalError:
                    return ServiceCallResultCode.ServiceError;
                case ServiceResponseCode.Denied:
                case ServiceResponseCode.Unauthorized:
                case ServiceResponseCode.InvalidRequest:
                case ServiceResponseCode.NotFound:
                    return ServiceCallResultCode.InvalidRequest;
            }

            // Codes without a case end here, so every value except Ok and InternalError returns
            // InvalidRequest.
            return ServiceCallResultCode.InvalidRequest;
        }


        /// <summary>
        /// Collapses the service's finer states: Unknown, New, Ready, Calling, Called,
        /// CallingFailed, Timeout, Expired and any unlisted value all become Unknown, and
        /// CouldNotAssign and Aborted both become AbortedByServer, so the local status cannot tell
        /// those two apart. The readers' FinishedDate rules still test the service status directly.
        /// </summary>
        private Assignment.AssignmentStatus TranslateExternalStatus(CallOutAssignmentAssignmentStatus status)
        {
            switch (status)
            {
                case CallOutAssignmentAssignmentStatus.Unknown:
                    return Assignment.AssignmentStatus.Unknown;

                case CallOutAssignmentAssignmentStatus.Ready:
                    return Assignment.AssignmentStatus.Unknown;

                case CallOutAssignmentAssignmentStatus.Calling:
                    return Assignment.AssignmentStatus.Unknown;

                case CallOutAssignmentAssignmentStatus.Called:
                    return Assignment.AssignmentStatus.Unknown;

                case CallOutAssignmentAssignmentStatus.CallingFailed:
                    return Assignment.AssignmentStatus.Unknown;

                case CallOutAssignmentAssignmentStatus.Accepted:
                    return Assignment.AssignmentStatus.Accepted;

                case CallOutAssignmentAssignmentStatus.AcceptedQueued:
                    return Assignment.AssignmentStatus.AcceptedEnqueued;

                case CallOutAssignmentAssignmentStatus.Denied:
                    return Assignment.AssignmentStatus.Denied;

                case CallOutAssignmentAssignmentStatus.Timeout:
                    return Assignment.AssignmentStatus.Unknown;

                case CallOutAssignmentAssignmentStatus.Started:
                    return Assignment.AssignmentStatus.Started;

                case CallOutAssignmentAssignmentStatus.Expired:
                    return Assignment.AssignmentStatus.Unknown;

                case CallOutAssignmentAssignmentStatus.Done:
                    return Assignment.AssignmentStatus.Finished;

                case CallOutAssignmentAssignmentStatus.CouldNotAssign:
                    return Assignment.AssignmentStatus.AbortedByServer;

                case CallOutAssignmentAssignmentStatus.Aborted:
                    return Assignment.AssignmentStatus.AbortedByServer;

                case CallOutAssignmentAssignmentStatus.New:
                    return Assignment.AssignmentStatus.Unknown;

                default:
                    return Assignment.AssignmentStatus.Unknown;
            }
        }
    }





}
