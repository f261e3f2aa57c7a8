using System;

namespace Shared.Core
{
    /// <summary>
    /// An object that tells its listeners when one of its values changes (see ListWithEvents).
    /// </summary>
    public interface IChangableObject
    {
        event EventHandler OnObjectChanged;
    }
}
