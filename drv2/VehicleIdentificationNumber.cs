/*
 * Reads a 17-character vehicle identification number followed by a 15-byte registration
 * identification, 32 bytes in all. Write emits both as sibling XML elements with no wrapper.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;

namespace drv2
{
    [DataContract]
    public class VehicleIdentificationNumber : TachoChildElement
    {
        [DataMember] public VehicleRegistrationIdentification RegistrationIdentification { get; private set; }

        public VehicleIdentificationNumber(byte[] data, TachoBlockType blockType)
            : base(data, blockType)
        {
            IdentificationNumber = DddParser.GetString(data, 0, 17);
            RegistrationIdentification = new VehicleRegistrationIdentification(data, 17, blockType);
        }

        /// <summary>
        /// Copies the 32 bytes starting at index into a new array and parses that copy, so the
        /// nested registration receives only this slice. Fewer than 32 bytes after index makes
        /// Array.Copy throw.
        /// </summary>
        public VehicleIdentificationNumber(byte[] data, int index, TachoBlockType blockType)
            : base(data, blockType)
        {
            var tmpData = new byte[32];
            Array.Copy(data, index, tmpData, 0, 32);
            IdentificationNumber = DddParser.GetString(tmpData, 0, 17);
            RegistrationIdentification = new VehicleRegistrationIdentification(tmpData, 17, blockType);
        }

        [DataMember] public string IdentificationNumber { get; private set; }

        public override void Write(XmlWriter writer)
        {
            writer.WriteElementString("vehicleIdentificationNumber", IdentificationNumber);
            RegistrationIdentification.Write(writer);
        }
    }
}
