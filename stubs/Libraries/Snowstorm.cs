// Stand-in for the snowstorm rpc, template and communication libraries. The driver hands each
// request to the server that connected itself to it (here, the stand-in game server in
// stubs/GameServer), as a copy, the way it would cross the wire.
using System;
using System.Collections.Generic;
using allalor.common.patterns;
using allalor.common.typeregistry;
using com.garrarel.snowstorm.communication.messaging.amf;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.communication.task;
using Snowstorm.Serialization.Amf;

namespace com.garrarel.snowstorm.rpc
{
    public static class RpcAssembly
    {
        public static void Initialize()
        {
            TypeRegistry.RegisterAssembly(typeof(RpcAssembly).Assembly);
        }
    }
}

namespace com.garrarel.snowstorm.template
{
    public static class TemplateAssembly
    {
        public static void Initialize()
        {
            TypeRegistry.RegisterAssembly(typeof(TemplateAssembly).Assembly);
        }
    }

    public class TemplateManager : Singleton<TemplateManager>
    {
        private readonly TemplateCache templateCache = new TemplateCache();

        private TemplateManager()
        {
        }

        public TemplateCache TemplateCache
        {
            get { return templateCache; }
        }
    }

    /// <summary>
    /// The templates, by id.
    /// </summary>
    public class TemplateCache
    {
        public readonly Dictionary<string, object> Cache = new Dictionary<string, object>();
    }
}

namespace com.garrarel.snowstorm.template.attribute
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class TemplateComponentAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public sealed class TemplateComponentPartAttribute : Attribute
    {
    }
}

namespace com.garrarel.snowstorm.communication.messaging.amf
{
    public abstract class AbstractRequest
    {
    }

    public abstract class AbstractResponse
    {
        public Exception exception;
    }
}

namespace com.garrarel.snowstorm.communication.messaging.exceptions
{
    /// <summary>
    /// A failure that the server reported for a request.
    /// </summary>
    public class ServerException : Exception
    {
        public ServerException(string message, Exception innerException) : base(message, innerException) { }
    }
}

namespace com.garrarel.snowstorm.communication
{
    public static class Communication
    {
        public const string MainChannel = "main";

        public static readonly Driver MainDriver = new Driver();

        public static event Action OnConnectionSuccess;

        internal static void RaiseConnectionSuccess()
        {
            Action handlers = OnConnectionSuccess;
            if (handlers != null) handlers();
        }
    }

    public class Driver
    {
        private Func<AbstractRequest, AbstractResponse> server;

        /// <summary>
        /// Connects the server that answers the requests, and raises the connection-success event.
        /// </summary>
        public void Connect(Func<AbstractRequest, AbstractResponse> server)
        {
            if (server == null) throw new ArgumentNullException("server");
            this.server = server;
            Communication.RaiseConnectionSuccess();
        }

        public void Disconnect()
        {
            server = null;
        }

        public MessageTask<TRequest, TResponse> SendMessage<TRequest, TResponse>(TRequest request, string channel)
            where TRequest : AbstractRequest
            where TResponse : AbstractResponse
        {
            if (request == null) throw new ArgumentNullException("request");
            var task = new MessageTask<TRequest, TResponse>(request);
            if (server == null)
            {
                task.FailOnClient(new InvalidOperationException(String.Format("No server is connected on channel '{0}'.", channel)));
                return task;
            }

            AbstractResponse response;
            try
            {
                response = server(Cloner.Clone(request));
            }
            catch (Exception e)
            {
                task.FailOnServer(new ServerException(e.Message, e));
                return task;
            }
            task.Complete((TResponse)Cloner.Clone(response));
            return task;
        }
    }
}

namespace com.garrarel.snowstorm.communication.task
{
    /// <summary>
    /// The outcome of one request, known when the driver hands the task out: each handler added
    /// runs at once if its outcome is the one that came.
    /// </summary>
    public class MessageTask<TRequest, TResponse>
    {
        private TResponse response;
        private Exception clientException;
        private ServerException serverException;

        public MessageTask(TRequest request)
        {
            Request = request;
        }

        public TRequest Request { get; private set; }

        public void AddResponseHandler(Action<TResponse> handler)
        {
            if (response != null) handler(response);
        }

        public void AddClientExceptionHandler(Action<Exception> handler)
        {
            if (clientException != null) handler(clientException);
        }

        public void AddServerExceptionHandler(Action<ServerException> handler)
        {
            if (serverException != null) handler(serverException);
        }

        public string BuildExceptionErrorMessage(Exception exception)
        {
            return String.Format("{0} failed: {1}", typeof(TRequest).Name, exception.Message);
        }

        internal void Complete(TResponse response)
        {
            this.response = response;
        }

        internal void FailOnClient(Exception exception)
        {
            clientException = exception;
        }

        internal void FailOnServer(ServerException exception)
        {
            serverException = exception;
        }
    }
}
