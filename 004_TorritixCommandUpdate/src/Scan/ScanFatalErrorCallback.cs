/*
 * Callback type receiving the exception from a fatal scan error.
 */
using System;

namespace Torritix.CommandUpdate.Scan
{
    public delegate void ScanFatalErrorCallback(Exception scanException);
}
