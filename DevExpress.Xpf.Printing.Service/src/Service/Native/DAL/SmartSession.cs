using DevExpress.Xpo;
namespace DevExpress.Xpf.Printing.Service.Native.DAL {
    /// <summary>
    /// SessionUtilityService builds a data layer for every session; these sessions dispose that
    /// layer together with themselves.
    /// </summary>
    public class SmartSession : Session {
        public SmartSession(IDataLayer dataLayer) : base(dataLayer) { }
        protected override void Dispose(bool disposing) {
            var dataLayer = DataLayer;
            base.Dispose(disposing);
            if(disposing && dataLayer != null)
                dataLayer.Dispose();
        }
    }
    public class SmartUnitOfWork : UnitOfWork {
        public SmartUnitOfWork(IDataLayer dataLayer) : base(dataLayer) { }
        protected override void Dispose(bool disposing) {
            var dataLayer = DataLayer;
            base.Dispose(disposing);
            if(disposing && dataLayer != null)
                dataLayer.Dispose();
        }
    }
}
