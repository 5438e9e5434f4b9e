/*
 * Factories describe themselves by the type they construct and an array of provided types.
 */
using System;
using Zenject;

namespace Zenject
{
    public interface IValidatableFactory
    {
        Type ConstructedType { get; }

        Type[] ProvidedTypes { get; }
    }
}
