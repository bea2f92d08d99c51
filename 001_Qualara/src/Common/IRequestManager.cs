/*
 * Begins a request and returns an IDisposable handle for it.
 */
using System;

namespace Qualara.Common
{
    public interface IRequestManager
    {
        IDisposable BeginRequest();
    }
}
