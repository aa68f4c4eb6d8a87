/*
 * Decodes one 129-byte card insertion and withdrawal record. It hands sub-blocks to
 * CardHolderName, FullCardNumber and PreviousVehicleInfo and reads the remaining fields from fixed
 * offsets. Each nested element gets the whole record array plus its own offset. Write emits the
 * parts in layout order under a VuCardIWRecord element. The two Dt properties convert the stored
 * time strings through StrToTime on each read.
 */
using System;
using System.Xml;

namespace drv2
{
    public class VuCardIwRecord : TachoChildElement
    {
        public FullCardNumber CardNumber { get; }
        public CardHolderName HolderName { get; }
        public string CardExpiryDate { get; }
        public string CardInsertionTime { get; }
        public uint VehicleOdometerValueAtInsertion { get; }
        public byte CardSlotNumber { get; }
        public string CardWithdrawalTime { get; }
        public uint VehicleOdometerValueAtWithdrawal { get; }
        public PreviousVehicleInfo VehicleInfo { get; }
        public byte ManualInputFlag { get; }

        public DateTime DtCardInsertionTime
        {
            get { return StrToTime(CardInsertionTime); }
        }

        public DateTime DtCardWithdrawalTime
        {
            get { return StrToTime(CardWithdrawalTime); }
        }


        public VuCardIwRecord(byte[] data, TachoBlockType blockType)
            : base(data, blockType)
        {
            // The offsets give 72 bytes to the holder name, 18 to the card number, 4 to each time,
            // 3 to each odometer value and 19 to the previous vehicle info. The flag at 128 ends
            // the record, making it exactly the 129 bytes VuCardIwData slices out.
            HolderName = new CardHolderName(data, 0, blockType);
            // The three-argument constructor is used, so this card number is written under the
            // default FullCardNumber element name.
            CardNumber = new FullCardNumber(data, 72, blockType);
            CardExpiryDate = DddParser.GetStringTime(data, 90);
            CardInsertionTime = DddParser.GetStringTime(data, 94);
            VehicleOdometerValueAtInsertion = DddParser.GetOdometerValue(data, 98);
            CardSlotNumber = data[101];
            CardWithdrawalTime = DddParser.GetStringTime(data, 102);
            VehicleOdometerValueAtWithdrawal = DddParser.GetOdometerValue(data, 106);
            VehicleInfo = new PreviousVehicleInfo(data, 109, blockType);
            ManualInputFlag = data[128];
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement("VuCardIWRecord");
            HolderName.Write(writer);
            CardNumber.Write(writer);
            writer.WriteElementString("cardExpiryDate", CardExpiryDate);
            writer.WriteElementString("cardInsertionTime", CardInsertionTime);
            writer.WriteElementString("vehicleOdometerValueAtInsertion", VehicleOdometerValueAtInsertion.ToString());
            writer.WriteElementString("cardSlotNumber", CardSlotNumber.ToString());
            writer.WriteElementString("cardWithdrawalTime", CardWithdrawalTime);
            writer.WriteElementString("vehicleOdometerValueAtWithdrawal", VehicleOdometerValueAtWithdrawal.ToString());
            VehicleInfo.Write(writer);
            writer.WriteElementString("manualInputFlag", ManualInputFlag.ToString());
            writer.WriteEndElement();
        }
    }
}
