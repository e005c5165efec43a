// Stand-in for WCF's NetNamedPipeBinding, whose client side does not run under Mono ("Channel type
// IDuplexSessionChannel is not supported"). It is WCF's own binary encoding over WCF's TCP
// transport under the scheme net.pipe, so net.pipe://localhost/... addresses stay as written; the
// listener is bound to the loopback address only, on the TCP transport's default port. Mono's TCP
// client connects as soon as a channel is created, where a pipe client connects when it is first
// used: the client channel here waits for its Open to connect.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace GalroNix
{
    /// <summary>
    /// Unlike WCF's NetNamedPipeBinding, which derives from Binding, has transport security on by
    /// default and offers settings such as Security, MaxReceivedMessageSize and TransactionFlow,
    /// this one is a CustomBinding of just these two elements, with no security element and none of
    /// those properties.
    /// </summary>
    public class NetNamedPipeBinding : CustomBinding
    {
        public NetNamedPipeBinding()
            : base(new BinaryMessageEncodingBindingElement(), new PipeTransportBindingElement())
        {
        }

        class PipeTransportBindingElement : TcpTransportBindingElement
        {
            public PipeTransportBindingElement()
            {
            }

            PipeTransportBindingElement(PipeTransportBindingElement other)
                : base(other)
            {
            }

            public override string Scheme
            {
                get { return "net.pipe"; }
            }

            public override BindingElement Clone()
            {
                return new PipeTransportBindingElement(this);
            }

            public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
            {
                if (typeof(TChannel) == typeof(IDuplexSessionChannel))
                {
                    return (IChannelFactory<TChannel>)(object)new OpenOnUseChannelFactory(base.BuildChannelFactory<IDuplexSessionChannel>(context));
                }
                return base.BuildChannelFactory<TChannel>(context);
            }

            public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
            {
                // Mono's TCP listener takes "localhost" as every interface: name the loopback address.
                context.ListenUriBaseAddress = new UriBuilder(context.ListenUriBaseAddress) { Host = "127.0.0.1" }.Uri;
                return base.BuildChannelListener<TChannel>(context);
            }
        }

        class OpenOnUseChannelFactory : ChannelFactoryBase<IDuplexSessionChannel>
        {
            private readonly IChannelFactory<IDuplexSessionChannel> inner;

            public OpenOnUseChannelFactory(IChannelFactory<IDuplexSessionChannel> inner)
            {
                this.inner = inner;
            }

            protected override IDuplexSessionChannel OnCreateChannel(EndpointAddress address, Uri via)
            {
                return new OpenOnUseChannel(this, inner, address, via);
            }

            protected override void OnOpen(TimeSpan timeout)
            {
                inner.Open(timeout);
            }

            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return inner.BeginOpen(timeout, callback, state);
            }

            protected override void OnEndOpen(IAsyncResult result)
            {
                inner.EndOpen(result);
            }

            protected override void OnClose(TimeSpan timeout)
            {
                base.OnClose(timeout);
                inner.Close(timeout);
            }

            protected override void OnAbort()
            {
                base.OnAbort();
                inner.Abort();
            }
        }

        /// <summary>Creates and opens the TCP channel on Open; every other call goes to it.</summary>
        class OpenOnUseChannel : ChannelBase, IDuplexSessionChannel
        {
            private readonly IChannelFactory<IDuplexSessionChannel> factory;
            private readonly EndpointAddress address;
            private readonly Uri via;
            private readonly Action<TimeSpan> open;
            private readonly Action<TimeSpan> close;
            private IDuplexSessionChannel channel;

            public OpenOnUseChannel(ChannelManagerBase manager, IChannelFactory<IDuplexSessionChannel> factory, EndpointAddress address, Uri via)
                : base(manager)
            {
                this.factory = factory;
                this.address = address;
                this.via = via;
                open = OnOpen;
                close = OnClose;
            }

            protected override void OnOpen(TimeSpan timeout)
            {
                channel = factory.CreateChannel(address, via);
                channel.Open(timeout);
            }

            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) { return open.BeginInvoke(timeout, callback, state); }
            protected override void OnEndOpen(IAsyncResult result) { open.EndInvoke(result); }

            protected override void OnClose(TimeSpan timeout)
            {
                if (channel != null) channel.Close(timeout);
            }

            protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) { return close.BeginInvoke(timeout, callback, state); }
            protected override void OnEndClose(IAsyncResult result) { close.EndInvoke(result); }

            protected override void OnAbort()
            {
                if (channel != null) channel.Abort();
            }

            public override T GetProperty<T>() { return channel != null ? channel.GetProperty<T>() : base.GetProperty<T>(); }
            public IDuplexSession Session { get { return channel != null ? channel.Session : null; } }
            public EndpointAddress LocalAddress { get { return channel != null ? channel.LocalAddress : null; } }
            public EndpointAddress RemoteAddress { get { return address; } }
            public Uri Via { get { return via; } }
            /// <summary>
            /// Before Open the inner channel is null, so Send, Receive and the other calls here
            /// fail with NullReferenceException, where a WCF channel that is not yet open throws
            /// InvalidOperationException.
            /// </summary>
            public void Send(Message message) { channel.Send(message); }
            public void Send(Message message, TimeSpan timeout) { channel.Send(message, timeout); }
            public IAsyncResult BeginSend(Message message, AsyncCallback callback, object state) { return channel.BeginSend(message, callback, state); }
            public IAsyncResult BeginSend(Message message, TimeSpan timeout, AsyncCallback callback, object state) { return channel.BeginSend(message, timeout, callback, state); }
            public void EndSend(IAsyncResult result) { channel.EndSend(result); }
            public Message Receive() { return channel.Receive(); }
            public Message Receive(TimeSpan timeout) { return channel.Receive(timeout); }
            public IAsyncResult BeginReceive(AsyncCallback callback, object state) { return channel.BeginReceive(callback, state); }
            public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback, object state) { return channel.BeginReceive(timeout, callback, state); }
            public Message EndReceive(IAsyncResult result) { return channel.EndReceive(result); }
            public bool TryReceive(TimeSpan timeout, out Message message) { return channel.TryReceive(timeout, out message); }
            public IAsyncResult BeginTryReceive(TimeSpan timeout, AsyncCallback callback, object state) { return channel.BeginTryReceive(timeout, callback, state); }
            public bool EndTryReceive(IAsyncResult result, out Message message) { return channel.EndTryReceive(result, out message); }
            public bool WaitForMessage(TimeSpan timeout) { return channel.WaitForMessage(timeout); }
            public IAsyncResult BeginWaitForMessage(TimeSpan timeout, AsyncCallback callback, object state) { return channel.BeginWaitForMessage(timeout, callback, state); }
            public bool EndWaitForMessage(IAsyncResult result) { return channel.EndWaitForMessage(result); }
        }
    }
}

namespace SysaVex
{
    public class NetNamedPipeBinding : GalroNix.NetNamedPipeBinding
    {
    }
}
