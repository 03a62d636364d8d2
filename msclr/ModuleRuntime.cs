// The C++ runtime's implementation-detail types that the start-up glue of NativeModule uses.
using System;
using System.Collections.Generic;

namespace CrtImplementationDetails
{
    internal static class Progress
    {
        internal enum State
        {
            NotStarted,
            Started,
            Finished
        }
    }

    /// <summary>Native holder of the gcroot with the current failure message.</summary>
    internal struct LanguageSupport { }

    /// <summary>Any class of this module: its Module names the module.</summary>
    internal class ThisModule { }

    /// <summary>The module could not be loaded.</summary>
    [Serializable]
    public class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message) : base(message) { }

        public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>Loading failed, and cleaning up after that failure failed as well.</summary>
    [Serializable]
    public class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {
            NestedException = nestedException;
        }

        public Exception NestedException { get; }
    }

    /// <summary>
    /// Runs the module's uninitialize handlers, the last added first, once, when the application
    /// domain unloads or the process exits.
    /// </summary>
    internal sealed class ModuleUninitializer
    {
        internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        private readonly Stack<EventHandler> _handlers = new Stack<EventHandler>();

        private ModuleUninitializer()
        {
            AppDomain.CurrentDomain.DomainUnload += Uninitialize;
            AppDomain.CurrentDomain.ProcessExit += Uninitialize;
        }

        internal void AddHandler(EventHandler handler)
        {
            lock (_handlers)
                _handlers.Push(handler);
        }

        private void Uninitialize(object source, EventArgs arguments)
        {
            while (true)
            {
                EventHandler handler;
                lock (_handlers)
                {
                    if (_handlers.Count == 0)
                        return;
                    handler = _handlers.Pop();
                }
                handler(source, arguments);
            }
        }
    }
}
