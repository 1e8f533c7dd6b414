// Stand-in for the remote application server, not that server: it hosts IAppServerService over
// net.tcp under Mono so that AppServerProxy has something real to talk to. Each operation computes
// its answer from its input and one in-memory SQLite database.
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.Threading;
    using System.Xml;
    using KactusBridge.ServiceReference;

    /// <summary>
    /// Starts the service at net.tcp://localhost:PORT/KBpMzrceWCF and runs until it is stopped.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string direccion = "net.tcp://localhost:" + args[0] + "/KBpMzrceWCF";
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), direccion);
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConArreglos(operacion));
            }
            host.Description.Behaviors.Add(new ManejadorDeFallas());
            host.Open();
            Console.WriteLine("Escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// Mono ignores ServiceKnownType on synchronous operations, so object[] is given here as a
    /// known type of every serializer.
    /// </summary>
    class SerializadorConArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorConArreglos(OperationDescription operacion) : base(operacion)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }).ToList());
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }).ToList());
        }
    }

    /// <summary>
    /// Builds every fault itself, since a fault from Mono's own path never reaches a .NET client.
    /// </summary>
    class ManejadorDeFallas : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            OperationContext contexto = OperationContext.Current;
            if (contexto == null)
                return;
            MessageFault falla = MessageFault.CreateFault(new FaultCode("Sender", "http://www.w3.org/2003/05/soap-envelope"), error.Message);
            fault = Message.CreateMessage(version, falla, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = contexto.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher despachador in serviceHostBase.ChannelDispatchers)
                despachador.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
