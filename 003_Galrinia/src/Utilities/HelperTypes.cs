/*
 * Declares shared utility types: record file origins, error categories and levels, callbacks for
 * timeouts and time-out windows, and interfaces for pages that track foreground state or handle
 * exceptions.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;

namespace Galrinia.Utilities
{
    public enum RecordFileType
    {
        LOCAL,
        NET
    }

    public delegate void PopTimeOutWindowHandler(double value);

    public enum ErrorCategory { Unspecified, Network, Storage, Security, DataValidation, RequestOutOfRange, UserAction }

    public enum ErrorLevel { Succeeded, Canceled, Busy, Failed }

    public interface IForegroundPage
    {
        bool IsForegroundPage
        {
            get;
            set;
        }
    }

    public interface IExceptionHandlePage
    {
        bool HandleException(Exception e);
    }

    public delegate void TimeoutCaller(object userdata); 
}
