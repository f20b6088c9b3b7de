namespace MemProfilerStandalone {
    
    internal class ProfilerException : System.ApplicationException {
        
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
