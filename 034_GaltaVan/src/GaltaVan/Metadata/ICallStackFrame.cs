namespace GaltaVan.Metadata
{
    /// <summary>
    /// One frame of a call stack: the function called and the source line reached in it
    /// (zero when the line is not known).
    /// </summary>
    public interface ICallStackFrame
    {
        FunctionBase Function { get; }

        int LineNumber { get; }
    }
}
