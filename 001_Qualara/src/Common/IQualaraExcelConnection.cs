/*
 * Disposable handle that exposes an IDataReader over loaded spreadsheet data.
 */
using System;
using System.Data;

namespace Qualara.Common
{
    public interface IQualaraExcelConnection : IDisposable
    {
        IDataReader Reader { get; }
    }
}
