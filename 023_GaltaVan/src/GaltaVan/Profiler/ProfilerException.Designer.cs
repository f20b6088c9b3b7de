namespace GaltaVan.Profiler {
    
    public partial class ProfilerException : System.ApplicationException {
        
        internal ProfilerException() {
        }
        
        internal ProfilerException(string message) : 
                base(message) {
        }
        
        internal ProfilerException(string message, System.Exception innerException) : 
                base(message, innerException) {
        }
    }
}
