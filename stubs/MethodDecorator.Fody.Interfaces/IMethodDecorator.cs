// MethodDecorator.Fody'nin arayüzü yerine geçen tanım (NuGet burada sunmuyor); stubs/MethodDecorator.Fody dokuyucusu bunu arar.
using System;
using System.Reflection;

namespace MethodDecorator.Fody.Interfaces
{
    public interface IMethodDecorator
    {
        void Init(object instance, MethodBase method, object[] args);
        void OnEntry();
        void OnExit();
        void OnException(Exception exception);
    }
}
