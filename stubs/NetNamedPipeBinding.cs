// Stand-in for WCF's NetNamedPipeBinding, whose client side does not run under Mono ("Channel type
// IDuplexSessionChannel is not supported"). It is WCF's own binary encoding over WCF's TCP
// transport under the scheme net.pipe, so net.pipe://localhost/... addresses stay as written; the
// listener is bound to the loopback address only, on the TCP transport's default port.
using System;
using System.ServiceModel.Channels;

namespace GalroNix
{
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

            public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
            {
                // Mono's TCP listener takes "localhost" as every interface: name the loopback address.
                context.ListenUriBaseAddress = new UriBuilder(context.ListenUriBaseAddress) { Host = "127.0.0.1" }.Uri;
                return base.BuildChannelListener<TChannel>(context);
            }
        }
    }
}

namespace SysaVex
{
    public class NetNamedPipeBinding : GalroNix.NetNamedPipeBinding
    {
    }
}
