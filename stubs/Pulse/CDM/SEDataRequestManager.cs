// Stands in for the physiology engine's data request manager (Pulse.CDM.SEDataRequestManager); a
// plain stand-in written from this program's callers: the ordered list of requests whose values
// the engine reports.
using System.Collections.Generic;

namespace Pulse.CDM
{
    public class SEDataRequestManager
    {
        readonly List<SEDataRequest> _dataRequests;

        public SEDataRequestManager() : this(null) { }
        public SEDataRequestManager(List<SEDataRequest> dataRequests)
        {
            _dataRequests = dataRequests != null ? new List<SEDataRequest>(dataRequests) : new List<SEDataRequest>();
        }

        public List<SEDataRequest> GetDataRequests() => _dataRequests;
        public void Add(SEDataRequest request) => _dataRequests.Add(request);
    }
}
