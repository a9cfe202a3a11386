/*
 * Describes a change request awaiting action. originalRecord and newRecord are typed object, so
 * they can hold any record type before and after the change.
 */
using System;
namespace WelreRix.Data{
    class PendingRecord{
        public string type { get; set; }
        public string pendingAction { get; set; }
        public long changeRequestId { get; set; }
        public string requestedBy { get; set; }
        public DateTime requestedTime { get; set; }
        public object originalRecord { get; set; }
        public object newRecord { get; set; }
    }
}
