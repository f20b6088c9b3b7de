/*
 * Exception type that offers only a parameterless constructor.
 */
using System;
namespace GaltaVan.Threading
{
    public class OperationInterruptedException : Exception
    {
        public OperationInterruptedException() 
            : base()
        {
        }
    }
}
