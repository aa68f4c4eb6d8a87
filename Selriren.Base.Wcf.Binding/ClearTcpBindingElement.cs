/*
 * Lets configuration declare ClearTcpBinding instances: BindingElementType names the binding to
 * create, and OnApplyConfiguration copies the string maxReceivedMessageSize attribute into it as a
 * long.
 */
using System;
using System.Configuration;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace Selriren.Base.Wcf.Binding
{
    public class ClearTcpBindingElement : StandardBindingElement
    {
        private ConfigurationPropertyCollection _properties;

        /// <summary>
        /// Convert.ToInt64 throws on non-numeric text, and an absent attribute yields the default
        /// "6553600" (6.25 MiB), which replaces the binding's much larger built-in limit.
        /// </summary>
        protected override void OnApplyConfiguration(System.ServiceModel.Channels.Binding binding)
        {
            ((ClearTcpBinding) binding).SetMaxReceivedMessageSize(Convert.ToInt64(MaxReceivedMessageSize));
        }

        protected override Type BindingElementType => typeof (ClearTcpBinding);

        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                // Built once and cached, so the extra property is added to the base collection
                // only on first access.
                if (_properties == null)
                {
                    var properties = base.Properties;

                    properties.Add(new ConfigurationProperty("maxReceivedMessageSize", typeof (string), "6553600"));

                    _properties = properties;
                }
                return _properties;
            }
        }

        public string MaxReceivedMessageSize
        {
            get
            {
                return (string) base["maxReceivedMessageSize"];
            }
            set
            {
                base["maxReceivedMessageSize"] = value;
            }
        }
    }
}
