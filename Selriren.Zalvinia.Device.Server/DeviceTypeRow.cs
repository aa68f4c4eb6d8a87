using System.Runtime.Serialization;
using Selriren.Base.Server;

namespace Selriren.Zalvinia.Device.Server
{
    /// <summary>
    /// Represents a datarow in DeviceType table.
    /// </summary>
    [DataContract]
    public class DeviceTypeRow : Row
    {
        /// <summary>
        /// The given id becomes the row id in the base Row class.
        /// </summary>
        public DeviceTypeRow(int id, string name, string description) : base(id)
        {
            Name = name;
            Description = description;
        }

        /// <summary>
        /// Gets and sets the devicetype name.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets and sets the devicetype description.
        /// </summary>
        [DataMember]
        public string Description { get; set; }
    }
}
