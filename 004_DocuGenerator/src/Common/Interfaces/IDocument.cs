using System;

namespace Docu_Generator.Common.Interfaces
{
    /// <summary>
    /// A Word or HTML document template that the scenario is written into.
    /// Seam: its members come with the document writers in the next issue (17).
    /// </summary>
    public interface IDocument : IDisposable
    {
    }
}
