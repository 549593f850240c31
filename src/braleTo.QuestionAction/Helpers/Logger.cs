/*
 * Wraps the analytics tracker in static helpers for exceptions, events and screen views. Each call
 * catches and discards any exception, so tracking failures never reach the caller.
 */
using System;
using GoogleAnalytics;


namespace braleTo.QuestionAction.Helpers
{
    public class Logger
    {
        public static void SendException(string description, bool isFatal)
        {
            try
            {
                EasyTracker.GetTracker().SendException(description, isFatal);
            }
            catch (Exception)
            {
            }
        }

        public static void SendException(Exception ex, bool isFatal)
        {
            try
            {
                // A null exception makes ToString throw, which is caught, so nothing is sent.
                EasyTracker.GetTracker().SendException(ex.ToString(), isFatal);
            }
            catch (Exception)
            {
            }
        }

        public static void SendEvent(string category, string action, string label, int value)
        {
            try
            {
                EasyTracker.GetTracker().SendEvent(category, action, label, value);
            }
            catch (Exception)
            {
            }
        }

        public static void SendView(string viewName)
        {
            try
            {
                EasyTracker.GetTracker().SendView(viewName);
            }
            catch (Exception)
            {
            }
        }
    }
}
