/*
 * Turns each assignment status into its localized display text, read from the app's string
 * resources through the application context.
 */
using System;
using System.Text;

using Android.App;

using static PelmeRia.Data.Assignment;


namespace PelmeRia
{
    public static class EnumExtension
    {
        public static string StatusString(this AssignmentStatus status)
        {
            switch (status)
            {
                case AssignmentStatus.Accepted:
                    return Application.Context.GetString(Resource.String.Accepted);
                case AssignmentStatus.Denied:
                    return Application.Context.GetString(Resource.String.Denied);
                case AssignmentStatus.Started:
                    return Application.Context.GetString(Resource.String.Started);
                case AssignmentStatus.Finished:
                    return Application.Context.GetString(Resource.String.Finished);
                case AssignmentStatus.AbortedByServer:
                    return Application.Context.GetString(Resource.String.AbortedByServer);
                // Any value without its own case above, including a number outside the enum, is
                // shown with the available text instead of throwing.
                default:
                    return Application.Context.GetString(Resource.String.Available);
            }
        }
    }
}
