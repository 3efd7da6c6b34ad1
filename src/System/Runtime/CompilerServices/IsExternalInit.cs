namespace System.Runtime.CompilerServices
{
    using System.ComponentModel;
    
    /// <summary>Used to allow 'init' accessors and 'record' types on down-level runtimes.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class IsExternalInit
    {
    }
}
