/*
 * Implementers report setup problems by returning resolve exceptions rather than throwing them.
 */
using System.Collections.Generic;

namespace Zenject
{
    public interface IValidatable
    {
        IEnumerable<ZenjectResolveException> Validate();
    }
}
