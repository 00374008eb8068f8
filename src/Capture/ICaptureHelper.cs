using ManagedInterfaces;
using System;

namespace Capture
{
    /// <summary>
    /// Object which helps to implement part of work of capture manager.
    /// </summary>
    public interface ICaptureHelper
    {
        /// <summary>
        /// Returns managed representation of site component hint. 
        /// Native/managed versions of site component choice.
        /// </summary>
        /// <param name="siteHint"></param>
        /// <returns></returns>
        CriticalOperationType GetManagedCOTypeDueToTheSiteHint(String siteHint);
    }
}
